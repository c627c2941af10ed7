/*
 * Drives a previous/next selector that shows either a text label or a sprite between two arrow
 * renderers. The Set overloads choose which is visible and record whether each direction is
 * allowed, dimming a blocked arrow to half alpha. The private button handlers report -1 or +1 to
 * the single change action, but only when that direction is enabled and an action is set.
 */
using System;
using TMPro;
using UnityEngine;

public class OptionCycler : MonoBehaviour 
{
    public TextMesh label;
    public TextMeshPro tmpLabel;
    public SpriteRenderer pic; 

    public SpriteRenderer previousArrow;
    public SpriteRenderer nextArrow;

    private bool prevEnabled;
    private bool nextEnabled;

    private Action<int> onChangeAction;

    public void SetChangeAction(Action<int> changeAction)
    {
        // Replaces, rather than adds to, any earlier action.
        onChangeAction = changeAction;
    }

    public void Set(bool prevEnabled, bool nextEnabled)
    {
        this.nextEnabled = nextEnabled;
        Color nextColor = nextArrow.color;
        nextColor.a = (nextEnabled)? 1f : 0.5f;
        nextArrow.color = nextColor;

        this.prevEnabled = prevEnabled;
        Color previousColor = previousArrow.color;
        previousColor.a = (prevEnabled) ? 1f : 0.5f;
        previousArrow.color = previousColor;
    }

    public void SetLabelColor(Color color)
    {
        if (label)
        {
            label.color = color;
        }
        else if (tmpLabel)
        {
            tmpLabel.color = color;
        }
    }

    public void Set(string labelText, bool prevEnabled, bool nextEnabled)
    {
        // The TextMesh label takes priority, and tmpLabel is used only when label is unassigned.
        if (label)
        {
            label.text = labelText;
            label.gameObject.SetActive(true);
        }
        else if (tmpLabel)
        {
            tmpLabel.text = labelText;
            tmpLabel.gameObject.SetActive(true);
        }

        if (pic)
        {
            pic.enabled = false;
        }

        Set(prevEnabled, nextEnabled);
    }

    public void Set(Sprite sprite, bool prevEnabled, bool nextEnabled)
    {
        // Hides both text labels, unlike the text overload, which updates only one of them.
        if (label)
        {
            label.gameObject.SetActive(false);
        }

        if (tmpLabel)
        {
            tmpLabel.gameObject.SetActive(false);
        }

        if (pic)
        {
            pic.sprite = sprite;
            pic.enabled = true;
        }

        Set(prevEnabled, nextEnabled);
    }

    private void PreviousButtonPressed()
    {
        if(prevEnabled && onChangeAction != null)
        {
            onChangeAction(-1);
        }
    }

    private void NextButtonPressed()
    {
        if(nextEnabled && onChangeAction != null)
        {
            onChangeAction(1);
        }
    }	

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}

using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Pane class handles the pane stack and tracking, but basically a pane is just a
/// collection of GameObjects that can be hidden or shown.
/// Garage is an exception, because it wants to handle its own Back action,
/// thats why isBackable exists for.
/// </summary>
public class Pane : MonoBehaviour, IEscapeBackable
{
    public PaneType type;
    protected bool isInitialized;

    public float showTime;
    public float hideTime;

    public bool hasTopBar = true;
    public bool hasBackOnTopBar = true;

    public virtual void Init()
    {
        isInitialized = true;
    }

    public virtual void Refresh()
    {
    }

    protected virtual void WillShow()
    {
        // Init runs lazily on the first show only; subclasses that override Init must call
        // base.Init to set isInitialized.
        if (!isInitialized)
        {
            Init();
        }
        // Activated before any animation starts, since StartShow works on live objects.
        this.gameObject.SetActive(true);
    }

    protected virtual void StartShow()
    {
        // do animation for opening window
        // for example transitioning gui elements in and positioning stuff
    }

    protected virtual void ShowFinished()
    {
        MenuControl.instance.PaneShown(this);
    }

    protected virtual void WillHide()
    {
        MenuControl.instance.PaneWillHide(this);
    }

    protected virtual void StartHide()
    {
        // do animations for hiding pane
        // for example shifting gui elements to their original start positions.
    }

    protected virtual void HideFinished()
    {
        this.gameObject.SetActive(false);
        MenuControl.instance.PaneHidden(this);
    }

    /// <summary>
    /// Times the Fade function so it happens only when the Pane is visible.
    /// </summary>
    public virtual void Show()
    {
        WillShow();
        StartShow();
        // ShowFinished, and with it MenuControl.PaneShown, fires only after showTime seconds, so
        // the show counts as finished only once the animation should be done.
        this.Invoke(ShowFinished, showTime);
    }

    /// <summary>
    /// Times the fade out part so it happens only while the pane is visible.
    /// </summary>
    public virtual void Hide()
    {
        WillHide();
        StartHide();
        // Deactivation is delayed by hideTime so the hide animation can finish playing.
        this.Invoke(HideFinished, hideTime);
    }

    public virtual bool CanHide()
    {
        return true;
    }

    public virtual void PrepareToHide()
    {
    }
    
    public void EscapeButtonAction()
    {
        // Escape is ignored while menu input is disabled, for example during a tier demo roll.
        if (MenuControl.InputEnabled)
            Back();
    }

    protected virtual void Back()
    {
        MenuControl.instance.GoBack();
    }

    public virtual void WillChangeScene()
    {

    }

    protected virtual string GetTag()
    {
        return "[" + this.GetType() + "] ";
    }
}

using UnityEngine;

/// <summary>
/// A menu overlay that is shown by activating its object; subclasses hook Show, Hide and SetActive.
/// </summary>
public class Window : MonoBehaviour
{
    public virtual void Show()
    {
        SetActive(true);
    }

    public virtual void Hide()
    {
        SetActive(false);
    }

    public virtual void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }
}

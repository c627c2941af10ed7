using UnityEngine;

/// <summary>
/// A popup in which a character (the agent, the seller, a boss, ...) speaks.
/// </summary>
public class CharacterPopup : Popup
{
    public SpriteRenderer pic;

    public void SetPic(string picId)
    {
        pic.sprite = MenuSprites.GetBigCharacterSprite(picId);
    }
}

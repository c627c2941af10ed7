/*
 * Draws one step of the versus streak track: a checkmark when finished, a padlock when locked, and
 * the reward's picture and quantity. Currency rewards reuse the pic sprite, while a lootbox reward
 * spawns a scaled lootbox object in its place. DOTween fades the checkmark in and the padlock out.
 * The claim button forwards this item's step to VersusStreakDisplay.
 */
using DG.Tweening;
using UnityEngine;

public class VersusRewardItem : MonoBehaviour {
    private const float LootboxPicScale = 0.25f;

    private VersusStreakDisplay control;
    private int step;

    [SerializeField]
    private SpriteRenderer checkmark;
    [SerializeField]
    private SpriteRenderer padlock;
    [SerializeField]
    private TextMesh rewardDisplay;
    [SerializeField]
    private SpriteRenderer pic;
    private GameObject lootboxPic;

    /// <summary>
    /// Holds the last started fade so Set can kill it when the item is reused.
    /// </summary>
    private DG.Tweening.Tweener tweener;

    [SerializeField]
    private MenuButton button;

    [SerializeField]
    private Material spriteCutoffMat;

    public void Setup(VersusStreakDisplay control, Roller roller) {
        this.control = control;
        button.roller = roller;
    }

    public void Set(int step, bool finished, bool locked, VersusStreakReward reward) {
        this.step = step;

        checkmark.gameObject.SetActive(finished);
        if (finished) {
            // Alpha is reset because an earlier fade may have left it at 0.
            checkmark.SetSpriteAlpha(1.0f);
        }

        padlock.gameObject.SetActive(locked);
        if (locked) {
            padlock.SetSpriteAlpha(1.0f);
        }

        if (tweener != null) {
            // Killing the fade stops it from overwriting the alpha just set.
            tweener.Kill();
            tweener = null;
        }

        if (lootboxPic) {
            // The previous lootbox object is destroyed before a new one may be spawned, so reusing
            // the item never stacks them.
            Destroy(lootboxPic);
        }

        switch (reward.variant) {
            case VersusStreakReward.Variant.CurrencySoft:
                pic.sprite = MenuSprites.Instance.GetCurrencyPic(CurrencyType.Cash);
                rewardDisplay.text = reward.quantity.ToString();
                break;
            case VersusStreakReward.Variant.CurrencyHard:
                pic.sprite = MenuSprites.Instance.GetCurrencyPic(CurrencyType.Premium);
                rewardDisplay.text = reward.quantity.ToString();
                break;
            case VersusStreakReward.Variant.CurrencyVersus:
                pic.sprite = MenuSprites.Instance.GetCurrencyPic(CurrencyType.Versus);
                rewardDisplay.text = reward.quantity.ToString();
                break;
            case VersusStreakReward.Variant.Lootbox:
                // The flat sprite is cleared so it doesn't show under the spawned lootbox.
                pic.sprite = null;
                LootboxData lootbox = LootboxManager.Instance.GetLootboxData(reward.detailId);

                lootboxPic = CreationHelper.SpawnLocal(MenuSprites.Instance.GetLootboxObject(lootbox.spriteId), transform, pic.transform.localPosition);
                // Scales the lootbox to a quarter on every axis via LootboxPicScale.
                lootboxPic.transform.localScale = LootboxPicScale * Vector3.one;
                LootboxDisplay lootboxDisplay = lootboxPic.GetComponent<LootboxDisplay>();
                lootboxDisplay.SetMaskColor(FormatHelper.HexToColor(lootbox.colorHex));

                lootboxDisplay.top.material = spriteCutoffMat;
                lootboxDisplay.bottom.material = spriteCutoffMat;

                // A lootbox reward always shows a quantity of one.
                rewardDisplay.text = "1";
                break;
            default:
                // Unknown variants show the error sprite and "?" instead of failing.
                pic.sprite = MenuSprites.Instance.errorSprite;
                rewardDisplay.text = "?";
                break;
        }
    }

    public void AnimateShowCheckmark(float duration) {
        checkmark.gameObject.SetActive(true);
        checkmark.SetSpriteAlpha(0.0f);
        tweener = DOTween.To(alpha => checkmark.SetSpriteAlpha(alpha), 0.0f, 1.0f, duration);
    }

    public void AnimateHidePadlock(float duration) {
        // Fades the padlock alpha from 1 to 0 over duration, then deactivates the padlock so it no
        // longer shows.
        tweener = DOTween.To(alpha => padlock.SetSpriteAlpha(alpha), 1.0f, 0.0f, duration)
            .OnComplete(() => padlock.gameObject.SetActive(false));
    }

    public void SetClaimable(bool claimable) {
        button.SetActive(claimable);
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    #region delegates
    private void ClaimAction() {
        control.ClaimItem(step);
    }
    #endregion
}

/*
 * Creates the items on the first refresh, placed in a row itemWidth apart, then refreshes each of
 * them and shows or hides the special offer item to match the promotion.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop's lootbox page: an item for every lootbox of the game data, and the special offer
/// item while a special lootbox offer runs.
/// </summary>
public class LootboxShopPage : MonoBehaviour
{
    public ShopPane control;
    public Transform itemParent;
    public float itemWidth = 260f;
    public SpecialOfferLootboxShopItem specialOfferItem;

    private readonly List<LootboxShopItem> items = new List<LootboxShopItem>();

    public void RefreshItems()
    {
        // Items are created only once; later calls just refresh them, so a lootbox added to the
        // game data afterwards gets no item here.
        if (items.Count == 0)
        {
            LootboxData[] lootboxes = GameData.instance.lootboxes;
            for (int i = 0; i < lootboxes.Length; i++)
            {
                LootboxShopItem item = LootboxShopItem.Create(itemParent, new Vector3(i * itemWidth, 0f, 0f));
                item.Setup(control, lootboxes[i].id, false);
                items.Add(item);
            }
        }

        foreach (LootboxShopItem item in items)
        {
            item.Refresh();
        }

        PromotionManager promoManager = PromotionManager.Instance;
        bool offerActive = promoManager.IsSpecialLootboxOfferActive();
        specialOfferItem.SetActive(offerActive);
        if (offerActive)
        {
            specialOfferItem.Setup(control, promoManager.GetActiveSpecialLootboxOffer().GetData().lootboxId, true);
            specialOfferItem.Refresh();
            // Comes after Refresh, which for a special offer only writes the price; this call
            // names the item for the player's tier.
            specialOfferItem.SetLootboxNameForTier(RaceManager.Instance.ClampedUnlockedTier);
        }
    }
}

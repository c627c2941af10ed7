/*
 * Sets up one page of shop items and moves clicks and price refreshes between its ShopItem
 * children and the ShopPane. It also lights the page indicator that matches the roller's current
 * page.
 */
using UnityEngine;

public class ShopPage : MonoBehaviour
{
    public ShopPane control;

    public ShopItem.Variant variant;

    public PagedHorizontalRoller roller;

    public SpriteRenderer[] pageIndicators;

    private ShopItem[] shopItems;

    public void InitItems(ShopData.Item[] itemData)
    {
        // Inactive children are found too. The first itemData.Length children are set up in
        // hierarchy order, so there must be at least that many.
        this.shopItems = this.GetComponentsInChildren<ShopItem>(true);
        for (int i = 0; i < itemData.Length; i++)
        {
            this.shopItems[i].Setup(this, itemData[i], this.roller);
        }

        // The first indicator is lit before the roller, which is optional, is set up and moved to
        // its end.
        this.OnPageChange(1);
        if (this.roller)
        {
            this.roller.Init();
            this.roller.SetOnPageChange(this.OnPageChange);
            this.roller.MoveToEnd();
        }
    }

    public void RefreshIAPPrices()
    {
        foreach(ShopItem item in this.shopItems)
        {
            item.RefreshIAPPrices();
        }
    }

    private void OnPageChange(int currentPage)
    {
        for (int i = 0; i < this.pageIndicators.Length; i++)
        {
            // Pages count from 1, so page 1 lights indicator 0 in yellow and all the others go
            // white.
            this.pageIndicators[i].color = i == currentPage - 1 ? Color.yellow : Color.white;
        }
    }

    public void ItemClicked(ShopItem item)
    {
        this.control.ItemClicked(item);
    }
}

using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the Menu scene's file holds beyond what the engine fills in from the scripts: each pane's
/// type, the windows and the quit popup hidden until shown, the shop pages' item slots, one map tier
/// a race tier, and blank art in the menu's sprite arrays. No layout or art is invented beyond the
/// counts the scripts index.
/// </summary>
public static class MenuScene
{
    private const int ArtSlots = 8;

    public static void Setup()
    {
        MenuControl menu = MenuControl.instance;
        foreach (KeyValuePair<PaneType, Pane> pane in menu.panes)
        {
            pane.Value.type = pane.Key;
        }
        foreach (Window window in Object.FindObjectsOfType<Window>())
        {
            window.gameObject.SetActive(false);
        }
        menu.quitConfirmPopup.SetActive(false);

        ShopData shopData = GameData.instance.shopData;
        AddItems(Get<ShopPage>(menu.shopPane, "cashPage"), shopData.GetNormalItemsByType(CurrencyType.Cash).Length);
        AddItems(Get<ShopPage>(menu.shopPane, "premiumPage"), shopData.GetNormalItemsByType(CurrencyType.Premium).Length);
        AddItems(Get<ShopPage>(menu.shopPane, "versusPage"), shopData.GetNormalItemsByType(CurrencyType.Versus).Length);

        var tiers = new MapTier[GameData.instance.raceTiers.Length];
        for (int i = 0; i < tiers.Length; i++)
        {
            tiers[i] = Object.Instantiate(Resources.Load<GameObject>("Prefabs/MapTier"), menu.mapPane.list.transform).GetComponent<MapTier>();
        }
        menu.mapPane.tiers = tiers;

        GameObject sprites = Resources.Load<GameObject>("MenuSprites");
        foreach (FieldInfo field in typeof(MenuSprites).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(Sprite[]))
            {
                var art = new Sprite[ArtSlots];
                for (int i = 0; i < ArtSlots; i++)
                {
                    art[i] = new Sprite();
                }
                field.SetValue(sprites.GetComponent<MenuSprites>(), art);
            }
            else if (field.FieldType == typeof(GameObject[]))
            {
                var art = new GameObject[ArtSlots];
                for (int i = 0; i < ArtSlots; i++)
                {
                    art[i] = new GameObject(field.Name);
                    Object.DontDestroyOnLoad(art[i]);
                }
                field.SetValue(sprites.GetComponent<MenuSprites>(), art);
            }
        }
    }

    private static void AddItems(ShopPage page, int count)
    {
        for (int i = page.GetComponentsInChildren<ShopItem>(true).Length; i < count; i++)
        {
            Object.Instantiate(Resources.Load<GameObject>("ShopItem"), page.transform);
        }
    }

    private static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }
}

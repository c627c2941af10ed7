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
        // The options pane's object holds an OptionsPane (MenuControl's field is typed Pane); the
        // language label is on its button.
        Object.DestroyImmediate(menu.optionsPane.gameObject);
        OptionsPane options = Object.Instantiate(Resources.Load<GameObject>("OptionsPane"), menu.transform).GetComponent<OptionsPane>();
        options.languageLabel.transform.SetParent(options.languageButton.transform, false);
        options.gameObject.SetActive(false);
        menu.panes[PaneType.Options] = menu.optionsPane = options;
        foreach (KeyValuePair<PaneType, Pane> pane in menu.panes)
        {
            pane.Value.type = pane.Key;
        }
        foreach (Window window in menu.GetComponentsInChildren<Window>(true))
        {
            window.gameObject.SetActive(false);
        }
        menu.quitConfirmPopup.SetActive(false);
        // The delivery window's labels hold the default delivery wording (SetForBlueprintDelivery(false)'s).
        menu.deliveryWindow.labelDisplay.localizationId = "delivery_label";
        menu.deliveryWindow.descriptionDisplay.localizationId = "delivery_description";
        // The countdown and the skip's price belong to the confirmation view, not the delivered one.
        menu.deliveryWindow.descriptionDisplay.transform.SetParent(menu.deliveryWindow.confirmationGroup.transform, false);
        menu.deliveryWindow.skipPriceDisplay.transform.SetParent(menu.deliveryWindow.confirmationGroup.transform, false);

        ShopData shopData = GameData.instance.shopData;
        AddItems(Get<ShopPage>(menu.shopPane, "cashPage"), shopData.GetNormalItemsByType(CurrencyType.Cash).Length);
        AddItems(Get<ShopPage>(menu.shopPane, "premiumPage"), shopData.GetNormalItemsByType(CurrencyType.Premium).Length);
        AddItems(Get<ShopPage>(menu.shopPane, "versusPage"), shopData.GetNormalItemsByType(CurrencyType.Versus).Length);
        // Each shop page sits in its window, the promo pack window spawns its tabs from a prefab, and
        // each top bar's back button is a button.
        foreach (string page in new[] { "cash", "premium", "versus", "lootbox" })
        {
            Get<Component>(menu.shopPane, page + "Page").transform.SetParent(Get<GameObject>(menu.shopPane, page + "Window").transform, false);
        }
        // The special lootbox offer's countdown label holds its wording.
        Get<MIVEFEN.Localization.TMProLocalizedLabel>(Get<LootboxShopPage>(menu.shopPane, "lootboxPage").specialOfferItem, "timerDisplay").localizationId = "lootbox_offer_ends";
        typeof(PromoPackWindow).GetField("promoPackButtonPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu.promoPackWindow, Resources.Load<GameObject>("Prefabs/PromoPackButton"));
        Versus(menu.versusPane);
        foreach (Menu.PlayerInfo.InfoBar bar in Object.FindObjectsOfType<Menu.PlayerInfo.InfoBar>())
        {
            MenuButton back = bar.backButton.AddComponent<MenuButton>();
            back.target = bar.gameObject;
            back.methodName = "BackAction";
            back.actionName = "escape";
        }

        var tiers = new MapTier[GameData.instance.raceTiers.Length];
        for (int i = 0; i < tiers.Length; i++)
        {
            tiers[i] = Object.Instantiate(Resources.Load<GameObject>("Prefabs/MapTier"), menu.mapPane.list.transform).GetComponent<MapTier>();
            // A tier's versus spot is a button that opens the tier's versus pane.
            MenuButton versus = tiers[i].versusItem.AddComponent<MenuButton>();
            versus.target = tiers[i].gameObject;
            versus.methodName = "VersusAction";
        }
        menu.mapPane.tiers = tiers;
        // A daily race row names its day, and its busted stamp is a sprite.
        DailyListItem dailyItem = Resources.Load<GameObject>("Prefabs/DailyListItem").GetComponent<DailyListItem>();
        dailyItem.nameDisplay.localizationId = "daily_race_day";
        if (dailyItem.bustedObject.GetComponent<SpriteRenderer>() == null)
        {
            dailyItem.bustedObject.AddComponent<SpriteRenderer>();
        }

        // The mechanic pane: a button a boost, the free-fuel view hidden until chosen, each display in the group showing it.
        MechanicPane mechanic = menu.mechanicPane;
        mechanic.buttons = new MechanicButton[GameData.instance.mechanic.boosts.Length];
        for (int i = 0; i < mechanic.buttons.Length; i++)
        {
            mechanic.buttons[i] = Object.Instantiate(Resources.Load<GameObject>("Prefabs/MechanicButton"), mechanic.mechInactiveGroup.transform).GetComponent<MechanicButton>();
            mechanic.buttons[i].priceDisplay.transform.SetParent(mechanic.buttons[i].priceGroup.transform, false);
        }
        mechanic.racesLeftDisplay.transform.SetParent(mechanic.mechActiveGroup.transform, false);
        mechanic.mechActiveGroup.transform.SetParent(mechanic.mainGroup.transform, false);
        mechanic.mechInactiveGroup.transform.SetParent(mechanic.mainGroup.transform, false);
        mechanic.freeFuelGroup.SetActive(false);
        mechanic.tankUpgradePriceDisplay.transform.SetParent(mechanic.upgradeTankButton.transform, false);
        foreach (Component part in new Component[] { mechanic.upgradeTankButton.transform, mechanic.unlimitedFuelPriceDisplay, mechanic.refillCostDisplay })
        {
            part.transform.SetParent(mechanic.fuelGroup.transform, false);
        }

        // The fuel bar's main segment is a sprite, tinted for unlimited fuel.
        foreach (Menu.PlayerInfo.FuelDisplay fuel in Object.FindObjectsOfType<Menu.PlayerInfo.FuelDisplay>())
        {
            fuel.bar.mainBar.gameObject.AddComponent<SpriteRenderer>();
        }

        // The garage's car list spawns its items from a prefab; its tier filter has an item a tier.
        CompactList tierList = menu.garagePane.tierFilterList;
        menu.garagePane.carList.itemPrefab = tierList.itemPrefab = Resources.Load<GameObject>("Prefabs/CompactListItem");
        tierList.Create(System.Array.ConvertAll(GameData.instance.raceTiers, t => t.Tier.ToString()));
        tierList.items.ForEach(item => item.name = "tier" + item.itemId);
        SocialRewards(menu.socialRewardsPane);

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
        // Each lootbox model holds its display (its top and bottom halves).
        System.Array.Fill(Get<GameObject[]>(sprites.GetComponent<MenuSprites>(), "lootboxes"), Resources.Load<GameObject>("Prefabs/LootboxDisplay"));
        // The upgrade pane has a sub-part socket display for each socket of the upgrade that has the most.
        int socketCount = 0;
        foreach (CarData car in GameData.instance.cars)
        {
            foreach (UpgradeGroup group in car.upgradeGroupsRaw)
            {
                socketCount = Mathf.Max(socketCount, group.sockets.Length);
            }
        }
        var sockets = new SubPartSocketDisplay[socketCount];
        for (int i = 0; i < socketCount; i++)
        {
            sockets[i] = Object.Instantiate(Resources.Load<GameObject>("Prefabs/SubPartSocketDisplay"), menu.upgradePane.transform).GetComponent<SubPartSocketDisplay>();
            Object.DestroyImmediate(sockets[i].control.gameObject); // the prefab's own stand-in pane
            sockets[i].control = menu.upgradePane;
            sockets[i].socketIndex = i;
        }
        typeof(UpgradePane).GetField("socketDisplays", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu.upgradePane, sockets);
        // The upgrade pane's stats show the viewed stage's change (less weight is better), each change in its group.
        StatDisplayGroup stats = menu.upgradePane.statDisplay;
        foreach (string stat in new[] { "power", "weight", "grip", "gearbox" })
        {
            FieldInfo field = typeof(StatDisplayGroup).GetField(stat);
            Object.DestroyImmediate(((StatDisplay)field.GetValue(stats)).gameObject);
            var display = Object.Instantiate(Resources.Load<GameObject>("Prefabs/ChangeableStatDisplay"), stats.transform).GetComponent<ChangeableStatDisplay>();
            display.name = stat;
            display.lowerIsBetter = stat == "weight";
            display.changeDisplay.transform.SetParent(display.changeGroup.transform, false);
            field.SetValue(stats, display);
        }
        // A rating display's second number sits in its upgrade group, shown only when the rating would change.
        foreach (RatingDisplay rating in menu.GetComponentsInChildren<RatingDisplay>(true))
        {
            rating.toDisplay.transform.SetParent(rating.upgradeGroup.transform, false);
        }
        // The upgrade models (stages 0 to 5) are meshes: UpgradePane fades their Renderer.
        foreach (UpgradeType type in System.Enum.GetValues(typeof(UpgradeType)))
        {
            for (int stage = 0; stage <= 5; stage++)
            {
                GameObject model = MenuSprites.GetUpgradeGameObject(type, stage);
                if (model.GetComponent<Renderer>() == null)
                {
                    model.AddComponent<MeshRenderer>();
                }
            }
        }
    }

    /// <summary>
    /// The favour windows and their check-all marks show on a tap; each window holds its header, and
    /// each list's roller sits in the parent its boxes are read from.
    /// </summary>
    public static void SocialRewards(SocialRewardsPane pane)
    {
        foreach (GameObject hidden in new[] { pane.returnFavorWindow, pane.returnAskRequestsWindow, pane.checkAllFuel, pane.checkAllPowerBoost, pane.checkAllAskFuel, pane.checkAllAskPowerBoost })
        {
            hidden.SetActive(false);
        }
        pane.returnFavorWindowHeader.transform.SetParent(pane.returnFavorWindow.transform, false);
        pane.returnAskWindowHeader.transform.SetParent(pane.returnAskRequestsWindow.transform, false);
        pane.playerBoxRoller.transform.SetParent(pane.playerBoxesParent.transform, false);
        pane.playerBoxAskRoller.transform.SetParent(pane.playerBoxesAskParent.transform, false);
    }

    /// <summary>
    /// The versus pane's main view holds the opponents' list (in its groups) and the streak, and the
    /// connect window its label; the no-car overlay names the tier. The leaderboard has a button a
    /// timeframe, each with its background and touch area. Replay, reward and leaderboard rows are
    /// spawned from prefabs.
    /// </summary>
    public static void Versus(VersusPane pane)
    {
        string[] nesting = { "replayItemList", "replayListGroup", "noReplayGroup", "replayGroup", "replayListGroup", "replayGroup", "replayGroup", "mainGroup", "streakDisplay", "mainGroup", "fbConnectLabel", "fbWindow", "noCarLabel", "noCarOverlay" };
        for (int i = 0; i < nesting.Length; i += 2)
        {
            Place(pane, nesting[i]).SetParent(Place(pane, nesting[i + 1]), false);
        }
        Get<MIVEFEN.Localization.TMLocalizedLabel>(pane, "noCarLabel").localizationId = "versus_no_car";
        VersusStreakDisplay streak = Get<VersusStreakDisplay>(pane, "streakDisplay");
        VersusLeaderboardWindow board = Get<VersusLeaderboardWindow>(pane, "leaderboardGroup");
        var buttons = new List<VersusLeaderboardWindow.TimeframeButton>();
        foreach (VersusLeaderboardWindow.Timeframe timeframe in new[] { VersusLeaderboardWindow.Timeframe.Global, VersusLeaderboardWindow.Timeframe.CurrentWeek, VersusLeaderboardWindow.Timeframe.LastWeek })
        {
            var button = new GameObject(timeframe.ToString());
            button.transform.SetParent(board.transform, false);
            var bg = new GameObject("bg");
            bg.transform.SetParent(button.transform, false);
            buttons.Add(new VersusLeaderboardWindow.TimeframeButton { timeframe = timeframe, tf = button.transform, bg = bg.transform, collider = button.AddComponent<BoxCollider>() });
        }
        Set(board, "timeframeButtons", buttons.ToArray());
        // A replay's and a streak reward's button press their item; the bet window's buttons accept and cancel.
        Press(Get<MenuButton>(Resources.Load<GameObject>("Prefabs/VersusReplayItem").GetComponent<VersusReplayItem>(), "button"), "PressedAction");
        Press(Get<MenuButton>(Resources.Load<GameObject>("Prefabs/VersusRewardItem").GetComponent<VersusRewardItem>(), "button"), "ClaimAction");
        Press(Get<MenuButton>(Get<VersusBetWindow>(pane, "betChooseGroup"), "acceptBetButton"), "AcceptBetAction");
        Press(Get<MenuButton>(Get<VersusBetWindow>(pane, "betChooseGroup"), "cancelButton"), "CancelBetAction");
        Set(pane, "replayItemPrefab", Resources.Load<GameObject>("Prefabs/VersusReplayItem"));
        Set(streak, "rewardItemPrefab", Resources.Load<GameObject>("Prefabs/VersusRewardItem"));
        Set(board, "leaderboardItemPrefab", Resources.Load<GameObject>("Prefabs/VersusLeaderboardItem"));
    }

    private static void Press(MenuButton button, string method)
    {
        button.target = button.transform.parent.gameObject;
        button.methodName = method;
    }

    private static Transform Place(object owner, string field)
    {
        object value = Get<object>(owner, field);
        return value is GameObject gameObject ? gameObject.transform : ((Component)value).transform;
    }

    private static void Set(object owner, string field, object value)
    {
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, value);
    }

    private static void AddItems(ShopPage page, int count)
    {
        for (int i = page.GetComponentsInChildren<ShopItem>(true).Length; i < count; i++)
        {
            // Its bonus label sits in the bonus group and holds the bonus wording ("+amount currency").
            ShopItem item = Object.Instantiate(Resources.Load<GameObject>("ShopItem"), page.transform).GetComponent<ShopItem>();
            item.freeDisplay.transform.SetParent(item.freeGroup.transform, false);
            item.freeDisplay.localizationId = "shop_item_bonus";
        }
    }

    private static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }
}

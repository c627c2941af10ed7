/*
 * Starts the race test game, then overwrites GameData tables with one or two entries each, and
 * only after that resets the player and finishes the tutorial, so the player's starting state
 * comes from these tables.
 */
using UnityEngine;

/// <summary>
/// A fresh engine and save, with a player past the tutorial and the plainest data for the daily,
/// lootbox, fuel and versus rules.
/// </summary>
static class FreshGame
{
    public static void Start(int cash = 0, int premium = 0, int versus = 0)
    {
        RaceTestData.StartGame();
        GameData data = GameData.instance;
        foreach (CarData car in data.cars)
        {
            car.buyable = true;
        }
        data.carColors = new[] { new CarColorPreset() };
        data.opponentNames = new OpponentNames { names = new[] { "Blaze" } };
        data.startingCurrency = new StartingCurrencyData { cashAmount = cash, premiumAmount = premium, versusAmount = versus };
        // The free fuel tests count in steps of these 600 seconds.
        data.fuelRefillSeconds = 600;
        data.dailyRewards = new[]
        {
            new DailyRewardData { reward = new Reward { Cash = 100 } },
            new DailyRewardData { reward = new Reward { Cash = 200 }, itemId = "sp_1_1_1", itemQuantity = 1 }
        };
        data.lootboxes = new[]
        {
            new LootboxData
            {
                // Box 1 costs 500 cash and drops two common sp_1_1_1; box 0 is free again once
                // 3600 s have passed.
                id = "1", reqCurrencyType = LootboxPurchaseCurrency.CurrencySoft, costs = new[] { 500 }, dropCount = 2,
                drops = new[] { new LootboxData.Drop { type = LootboxDropType.SubPart, itemId = "sp_1_1_1", rarity = LootboxDropRarity.Common } }
            },
            new LootboxData { id = "0", reqCurrencyType = LootboxPurchaseCurrency.Time, costs = new[] { 3600 }, drops = new[] { new LootboxData.Drop { amount = 50 } } }
        };
        data.versusStreakData = new[]
        {
            new VersusStreakData
            {
                tier = 1,
                rewards = new[]
                {
                    new VersusStreakReward { variant = VersusStreakReward.Variant.CurrencySoft, quantity = 100 },
                    new VersusStreakReward { variant = VersusStreakReward.Variant.CurrencyHard, quantity = 5 }
                }
            }
        };
        // Reset comes after the tables are set, so the starting currency given here is what the
        // player holds.
        PlayerData.Reset();
        TutorialManager.Instance.DebugSetStep(TutorialStep.TutorialFinished);
    }
}

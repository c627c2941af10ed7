using System.Collections.Generic;
using System.Linq;
using Data.Utils;
using MIVEFEN.GoogleDriveAccess;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the sheet loaders through the debug buttons and pins the parsing rules of DataLoaderUtils
/// cell by cell.
/// </summary>
public class RawDataTests
{
    /// <summary>
    /// The debug buttons are immediate-mode GUI, so they only exist while some component's OnGUI
    /// draws them.
    /// </summary>
    private class RawPanel : MonoBehaviour
    {
        private void OnGUI()
        {
            RawManager.DrawDebugButtons(0, 0);
        }
    }

    [Fact]
    public void EachRawButtonRefillsItsPartOfGameDataFromItsSheet()
    {
        // GameData.Init(true) needs a fresh engine, and the finally block repeats both calls so
        // later tests never see sheet-loaded data.
        Engine.Reset();
        GameData.Init(true);
        GameData data = GameData.instance;
        try
        {
            new GameObject("Raw").AddComponent<RawPanel>();
            Engine.Frame();
            string[] buttons = Engine.DrawGUI();
            // The first button clears; the other 17 each refill one part, so a new loader adds one
            // to this count.
            Assert.Equal(18, buttons.Length);
            Assert.Equal("Clear races", buttons[0]);

            // Clearing first proves that the race counts checked below came from the sheets and
            // not from the data Init built.
            Engine.DrawGUI("Clear races");
            Assert.All(data.raceTiers, t => Assert.Empty(t.bossRaceGroup.races));
            foreach (string button in buttons.Skip(1))
            {
                Engine.DrawGUI(button);
            }

            RaceTier tier = data.raceTiers[0];
            Assert.Equal(new[] { 3, 3, 9, 3, 2, 2, 2 }, new[] { tier.influenceRaceGroup.races.Length, tier.zoneRaceGroup.races.Length, tier.bossRaceGroup.races.Length,
                tier.dailyRaceGroup.races.Length, tier.modifiedGroup.races.Length, tier.limitedRaceGroup.races.Length, tier.masterRaceGroup.races.Length });
            Assert.Empty(data.raceTiers[1].influenceRaceGroup.races);
            tier.Setup(1);
            Assert.Equal("boss_1_4", tier.bossRaceGroup.bossPicIds[3]);
            Assert.Equal(3, tier.bossRaceGroup.races[3].opponent.carParams.upgradeLevels.gearbox);
            Assert.Equal(RaceDistance.Half, tier.masterRaceGroup.races[0].distance);
            Assert.Equal(1800, tier.limitedRaceGroup.races[0].winReward.Cash);
            Assert.Equal(new Vector2(-200, -50), tier.dailyRaceGroup.mapPosition);

            Assert.Equal(new[] { "11", "13", "71" }, data.cars.Select(c => c.id));
            Assert.Equal(1, data.cars[0].GetUpgrade(UpgradeType.Nitro, 2).statChange.nitroTime);
            Assert.Equal(4, data.cars[0].upgradeGroups[UpgradeType.Engine].sockets[0].matchingSubParts.Length);
            Assert.Equal(8000, data.cars[0].GetEngineProfile(0).gearData[5].maxRPM);

            Assert.Equal("special_pack_cash", data.shopData.GetSpecialItem(1, 1000, 0).id);
            Assert.Equal(30, data.shopData.GetStarterPack("starterpack_1").currency2.GetAmount(false));
            Assert.Equal(5, data.levels.Length);
            Assert.Equal("Haruto", data.opponentNames.jpNames[0]);
            Assert.Equal(2, data.difficultyThresholds.Length);
            Assert.Equal("Design\nProgramming\nArt\nSound\nThanks for playing!", data.creditsJoined);
            Assert.Equal(25, data.startingCurrency.premiumAmount);
            Assert.Equal(200, data.versusBetData[1].betRange.max);
            Assert.Equal(3, data.versusStreakData[1].rewards.Length);
            Assert.Equal("sp_1_1_2", data.dailyRewards[6].itemId);
        }
        finally
        {
            // GameData.instance is shared, so it is rebuilt even when an assertion fails.
            Engine.Reset();
            GameData.Init(true);
        }
    }

    /// <summary>
    /// The operator is whatever prefix GetBoolOpStringFrom returns and the value is the rest. For
    /// example, "&gt;=5000" splits into "&gt;=" and 5000, while a bare number or an empty cell has
    /// no prefix and gives Ignored.
    /// </summary>
    [Theory]
    [InlineData(">=5000", BoolOpType.GreaterEqual, 5000)]
    [InlineData(">5", BoolOpType.Greater, 5)]
    [InlineData("<10", BoolOpType.Lesser, 10)]
    [InlineData("!=0", BoolOpType.NotEqual, 0)]
    [InlineData("5000", BoolOpType.Ignored, 5000)]
    [InlineData("", BoolOpType.Ignored, 0)]
    public void AConditionCellSplitsIntoItsLeadingOperatorAndValue(string cell, BoolOpType op, int value)
    {
        string opString = DataLoaderUtils.GetBoolOpStringFrom(cell);
        Assert.Equal(op, opString.ToBoolOp());
        Assert.Equal(value, cell.Substring(opString.Length).ToInt());
    }

    /// <summary>
    /// A part that does not parse becomes 0, parts after the second are dropped, and a single
    /// number is the min with max 0.
    /// </summary>
    [Theory]
    [InlineData("10;100", 10, 100)]
    [InlineData("5", 5, 0)]
    [InlineData("", 0, 0)]
    [InlineData("x;7;9", 0, 7)]
    public void ARangeIsMinSemicolonMax(string cell, int min, int max)
    {
        IntRange range = cell.ToIntRange();
        Assert.Equal((min, max), (range.min, range.max));
    }

    [Fact]
    public void ListsAreSeparatedOrOneDigitAChar()
    {
        // An empty field between separators gives 0. Without a separator, each character is one
        // digit and a non-digit gives 0. Empty input gives an empty array, not one zero.
        Assert.Equal(new[] { 0, 9, 0, -26 }, "0;9;;-26".ToIntArray(';'));
        Assert.Equal(new[] { 3, 0, 1, 2 }, "3a12".ToIntArray());
        Assert.Empty("".ToIntArray(';'));
        Assert.Empty("".ToIntArray());
    }

    [Fact]
    public void KeyValueGroupsSkipMalformedOnesAndKeepTheLastOfARepeatedKey()
    {
        // "bad" has no colon and "a:b:c" has two, so both are dropped. The second "cash"
        // overwrites the first.
        Dictionary<string, string> values = DataLoaderUtils.SplitField("cash:600,xp:20,bad,a:b:c,cash:700", ',', ':');
        Assert.Equal(new Dictionary<string, string> { { "cash", "700" }, { "xp", "20" } }, values);
    }

    [Fact]
    public void NumbersTakeEitherDecimalMarkAndFallBackWhenInvalid()
    {
        // Both decimal marks parse, so a cell reads the same whatever the sheet's locale. An
        // invalid cell gives 0 or the given fallback, and only "1" counts as true.
        Assert.Equal(4.99f, "4,99".ToFloat());
        Assert.Equal(4.99f, "4.99".ToFloat());
        Assert.Equal(0f, "x".ToFloat());
        Assert.Equal(7, "x".ToInt(7));
        Assert.Null("".ToNullInt());
        Assert.Equal(new[] { true, false, false }, new[] { "1", "true", "" }.Select(c => c.ToBool()));
    }

    [Fact]
    public void AnUnknownEnumNameGivesTheFirstValue()
    {
        // Names match case-sensitively; an unknown or empty name gives the enum's first value.
        Assert.Equal(RaceDistance.Half, "Half".ToEnum<RaceDistance>());
        Assert.Equal(RaceDistance.Quarter, "half".ToEnum<RaceDistance>());
        Assert.Equal(UpgradeType.Engine, "".ToEnum<UpgradeType>());
    }

    [Fact]
    public void RowsWithAnEmptyKeyContinueTheRecordAbove()
    {
        // A row with an empty id continues the record above it.
        List<TSVData.Row> rows = new TSVData("id\tv\nA\t1\n\t2\nB\t3\n\t4\nA\t5").rows;
        List<List<TSVData.Row>> split = rows.GetSplitRowsWithEmpty(r => r["id"]);
        // A's two runs stay apart when split in order.
        Assert.Equal(new[] { "1,2", "3,4", "5" }, split.Select(run => string.Join(",", run.Select(r => r["v"]))));
        Dictionary<string, List<TSVData.Row>> grouped = rows.GetGroupedRowsWithEmpty(r => r["id"]);
        // Grouping with empty keys keeps only the last run of a repeated key.
        Assert.Equal("5", grouped["A"].Single()["v"]);
        Assert.Equal(2, grouped["B"].Count);
        // The plain grouping puts the two empty-id rows in a group of their own, between A and B.
        Assert.Equal(new[] { 2, 2, 1 }, rows.GetGroupedRows(r => r["id"]).Values.Select(g => g.Count));
    }

    [Fact]
    public void AddingAtAPositionPastTheEndGrowsTheArray()
    {
        // Position 2 on an empty array pads with zeros to [0, 0, 30]. Position 0 overwrites, -1
        // adds nothing, and no position appends.
        int[] levels = new int[0];
        DataLoaderUtils.AddArrayElement(ref levels, 30, 2);
        DataLoaderUtils.AddArrayElement(ref levels, 10, 0);
        DataLoaderUtils.AddArrayElement(ref levels, 99, -1);
        DataLoaderUtils.AddArrayElement(ref levels, 40);
        Assert.Equal(new[] { 10, 0, 30, 40 }, levels);
    }
}

/*
 * Draws a debug panel of GUI buttons in two rows of nine, laid out from a starting grid cell,
 * where each pressed button calls one GameData.instance method that clears races or loads one
 * category of game data.
 */
using UnityEngine;

public class RawManager
{
    /// <summary>
    /// Row startRow holds race groups and map info; row startRow + 1 holds cars, shop, levels,
    /// names, difficulties, credits, starting currency, versus data and daily rewards. Columns run
    /// from startColumn to startColumn + 8, so the caller must leave nine free columns.
    /// </summary>
    public static void DrawDebugButtons(int startColumn, int startRow)
    {
       if (GUIGrid.Button(startColumn, startRow, "Clear races"))
        {
            GameData.instance.ClearRaces();
        }
        // The \n in each label splits the button text over two lines.
        if (GUIGrid.Button(startColumn + 1, startRow, "Get influence\nfrom raw"))
        {
            GameData.instance.LoadInfluenceRaces();
        }
        if (GUIGrid.Button(startColumn + 2, startRow, "Get boss\nfrom raw"))
        {
            GameData.instance.LoadBossRaces();
        }
        if (GUIGrid.Button(startColumn + 3, startRow, "Get daily\nfrom raw"))
        {
            GameData.instance.LoadDailyRaces();
        }
        if (GUIGrid.Button(startColumn + 4, startRow, "Get zone\nfrom raw"))
        {
            GameData.instance.LoadZoneRaces();
        }
        if (GUIGrid.Button(startColumn + 5, startRow, "Get mod\nfrom raw"))
        {
            GameData.instance.LoadModifiedRaces();
        }
        if (GUIGrid.Button(startColumn + 6, startRow, "Get master\nfrom raw"))
        {
            GameData.instance.LoadMasterRaces();
        }
        if (GUIGrid.Button(startColumn + 7, startRow, "Get limit\nfrom raw"))
        {
            GameData.instance.LoadLimitedRaces();
        }
        if (GUIGrid.Button(startColumn + 8, startRow, "Get mapinfo\nfrom raw"))
        {
            GameData.instance.LoadMapInfo();
        }

        // The second row starts again at startColumn, one row lower than the first.
        if (GUIGrid.Button(startColumn, startRow + 1, "Load\nAll cars"))
        {
            GameData.instance.LoadAllCars();
        }
        if (GUIGrid.Button(startColumn + 1, startRow + 1, "Save shop\nfrom raw"))
        {
            GameData.instance.LoadAllShopData();
        }
        if (GUIGrid.Button(startColumn + 2, startRow + 1, "Get level\nfrom raw"))
        {
            GameData.instance.LoadLevels();
        }
        if (GUIGrid.Button(startColumn + 3, startRow + 1, "Get names\nfrom raw"))
        {
            GameData.instance.LoadNames();
        }
        if (GUIGrid.Button(startColumn + 4, startRow + 1, "Get diff\nfrom raw"))
        {
            GameData.instance.LoadDifficulties();
        }
        if (GUIGrid.Button(startColumn + 5, startRow + 1, "Get credits\nfrom raw"))
        {
            GameData.instance.LoadCredits();
        }
        if (GUIGrid.Button(startColumn + 6, startRow + 1, "Get starting c\nfrom raw"))
        {
            GameData.instance.LoadStartingCurrency();
        }
        if (GUIGrid.Button(startColumn + 7, startRow + 1, "Get versus\nfrom raw"))
        {
            GameData.instance.LoadAllVersusData();
        }
        if (GUIGrid.Button(startColumn + 8, startRow + 1, "Get daily r\nfrom raw"))
        {
            GameData.instance.LoadDailyRewards();
        }
    }
}

/*
 * Places immediate-mode GUI controls on a 14-column by 10-row screen grid by turning cell
 * coordinates into pixel rectangles.
 */
using UnityEngine;

public static class GUIGrid
{
    private const int Rows = 10;
    private const int Columns = 14;

    private static int cellWidth;
    private static int cellHeight;

    /// <summary>
    /// Cell size is taken from the screen size once, on first use, and later resolution changes are
    /// not picked up. Integer division drops the remainder: 1920x1080 gives 137x108 cells, covering
    /// 1918 pixels across.
    /// </summary>
    static GUIGrid()
    {
        cellWidth = Screen.width / Columns;
        cellHeight = Screen.height / Rows;
    }

    public static bool Button(int column, int row, string label)
    {
        return GUI.Button(new Rect(cellWidth * column, cellHeight * row, cellWidth, cellHeight), label);
    }

    /// <summary>
    /// width and height are counts of cells: column 2, width 3 on a 137-pixel grid gives x 274 and
    /// a width of 411.
    /// </summary>
    public static bool Button(int column, int row, int width, int height, string label)
    {
        return GUI.Button(new Rect(cellWidth * column, cellHeight * row, cellWidth * width, cellHeight * height), label);
    }

    public static bool RepeatButton(int column, int row, string label)
    {
        return GUI.RepeatButton(new Rect(cellWidth * column, cellHeight * row, cellWidth, cellHeight), label);
    }

    public static void Box(int column, int row, string label)
    {
        GUI.Box(new Rect(cellWidth * column, cellHeight * row, cellWidth, cellHeight), label);
    }

    public static void Box(int column, int row, int width, int height, string label)
    {
        GUI.Box(new Rect(cellWidth * column, cellHeight * row, cellWidth * width, cellHeight * height), label);
    }

    public static string TextField(int column, int row, string label)
    {
        return GUI.TextField(new Rect(cellWidth * column, cellHeight * row, cellWidth, cellHeight), label);
    }
}

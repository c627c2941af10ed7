// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout) used by debug screens: nothing is
// drawn; Engine.DrawGUI runs OnGUI, collects the labels and "clicks" the button it names.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> drawn = new List<string>();
        internal static bool drawing;
        static string click;

        internal static void Begin(string clicked)
        {
            drawn.Clear();
            click = clicked;
            drawing = true;
        }

        internal static bool Draw(string label, bool clickable)
        {
            if (drawing) drawn.Add(label ?? "");
            return clickable && drawing && click != null && label == click;
        }

        public static bool Button(Rect position, string text) { return Draw(text, true); }
        public static bool RepeatButton(Rect position, string text) { return Draw(text, true); }
        public static void Box(Rect position, string text) { Draw(text, false); }
        public static string TextField(Rect position, string text) { Draw(text, false); return text; }
    }

    public static class GUILayout
    {
        public static bool Button(string text) { return GUI.Draw(text, true); }
    }
}

// Stand-in for Unity's input: Input (keys, the pointer as mouse and as one finger), Touch and the
// on-screen keyboard, all fed by the host through Engine.PressKey, SetPointer and TypeText.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static Vector2 nextPosition;
        internal static bool nextDown;
        static Vector2 position, lastPosition;
        static bool isDown, wasDown;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get { return position; } }
        /// <summary>
        /// Only button 0, the host's pointer, ever reports here; Unity also reports the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && isDown && !wasDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !isDown && wasDown; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static int touchCount { get { return isDown || wasDown ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new System.ArgumentException("Index out of bounds.");
            var phase = !isDown ? TouchPhase.Ended : !wasDown ? TouchPhase.Began : position != lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { fingerId = 0, position = position, deltaPosition = position - lastPosition, phase = phase };
        }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            wasDown = isDown;
            lastPosition = position;
            isDown = nextDown;
            position = nextPosition;
            if (!wasDown) lastPosition = position;
        }

        internal static void EndFrame()
        {
            down.Clear();
            TouchScreenKeyboard.CloseDone();
        }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            nextPosition = position = lastPosition = Vector2.zero;
            nextDown = isDown = wasDown = false;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public class TouchScreenKeyboard
    {
        internal static readonly List<TouchScreenKeyboard> open = new List<TouchScreenKeyboard>();
        int closeAfterFrame = -1;

        public static bool hideInput { get; set; }

        public string text { get; set; }
        public bool done { get; private set; }
        /// <summary>
        /// Always false in this stub; Unity gives true when the user cancels the keyboard.
        /// </summary>
        public bool wasCanceled { get { return false; } }

        public bool active
        {
            get { return open.Contains(this); }
            set { if (!value) open.Remove(this); else if (!open.Contains(this)) open.Add(this); }
        }

        TouchScreenKeyboard(string text) { this.text = text ?? ""; }

        /// <summary>
        /// Every option after the text is ignored here; Unity uses them to configure the on-screen
        /// keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            var k = new TouchScreenKeyboard(text);
            open.Add(k);
            return k;
        }

        internal static void Type(string text)
        {
            if (open.Count == 0)
            {
                Debug.LogWarning("No on-screen keyboard is open to type into.");
                return;
            }
            var k = open[open.Count - 1];
            k.text = text;
            k.done = true;
            k.closeAfterFrame = Time.frameCount + 1;
        }

        internal static void CloseDone() { open.RemoveAll(k => k.done && Time.frameCount >= k.closeAfterFrame); }
    }
}

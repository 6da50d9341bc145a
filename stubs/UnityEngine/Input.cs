// Stand-in for the Unity Input System package: Keyboard, Mouse and their button, key and vector controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl { public string name { get; internal set; } }
    public abstract class InputControl<TValue> : InputControl where TValue : struct { public abstract TValue ReadValue(); }
    /// <summary>
    /// Always reads 0 in this stub, whereas the Input System reads the axis value from device
    /// state; ButtonControl overrides this with its pressed flag.
    /// </summary>
    public class AxisControl : InputControl<float> { public override float ReadValue() => 0f; }

    public class ButtonControl : AxisControl
    {
        internal bool down;
        internal int downFrame = -1;
        public bool isPressed => down;
        public bool wasPressedThisFrame => downFrame == InputDevice.frame;
        public override float ReadValue() => down ? 1f : 0f;
        internal void Set(bool d)
        {
            if (d == down) return;
            down = d;
            if (d) downFrame = InputDevice.frame;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyCode code;
        internal char ch;
        public KeyCode keyCode => code;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        internal static int frame;   // advanced by the host before each frame's input is applied
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Never null here, unlike the Input System, where Keyboard.current is null while no
        /// keyboard is present; Mouse.current below is likewise never null.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);
        public ButtonControl anyKey { get; } = new ButtonControl { name = "anyKey" };

        void Add(string n, KeyCode c, char ch = '\0') { keys[n] = new KeyControl { name = n, code = c, ch = ch }; }
        public Keyboard()
        {
            for (int i = 0; i < 26; i++) Add(((char)('a' + i)).ToString(), KeyCode.A + i, (char)('a' + i));
            for (int i = 0; i < 10; i++) { Add("digit" + i, KeyCode.Alpha0 + i, (char)('0' + i)); Add("numpad" + i, KeyCode.Keypad0 + i, (char)('0' + i)); }
            for (int i = 1; i <= 12; i++) Add("f" + i, KeyCode.F1 + i - 1);
            Add("space", KeyCode.Space, ' '); Add("enter", KeyCode.Return, '\n'); Add("numpadEnter", KeyCode.KeypadEnter, '\n');
            Add("escape", KeyCode.Escape); Add("backspace", KeyCode.Backspace); Add("tab", KeyCode.Tab, '\t'); Add("delete", KeyCode.Delete);
            Add("leftShift", KeyCode.LeftShift); Add("rightShift", KeyCode.RightShift); Add("leftCtrl", KeyCode.LeftControl);
            Add("rightCtrl", KeyCode.RightControl); Add("leftAlt", KeyCode.LeftAlt); Add("rightAlt", KeyCode.RightAlt);
            Add("upArrow", KeyCode.UpArrow); Add("downArrow", KeyCode.DownArrow); Add("leftArrow", KeyCode.LeftArrow); Add("rightArrow", KeyCode.RightArrow);
            Add("home", KeyCode.Home); Add("end", KeyCode.End); Add("pageUp", KeyCode.PageUp); Add("pageDown", KeyCode.PageDown); Add("insert", KeyCode.Insert);
        }

        static readonly Dictionary<string, string> alias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["return"] = "enter", ["esc"] = "escape", ["shift"] = "leftShift", ["ctrl"] = "leftCtrl", ["control"] = "leftCtrl",
            ["alt"] = "leftAlt", ["up"] = "upArrow", ["down"] = "downArrow", ["left"] = "leftArrow", ["right"] = "rightArrow",
            ["keypadEnter"] = "numpadEnter", ["del"] = "delete",
        };
        // A key by its control name (w, digit1, f10, escape, enter, leftShift, upArrow...), an alias
        // (return, shift, up, esc...), a bare digit, alphaN or keypadN, with or without a "Key" suffix.
        internal KeyControl Find(string n)
        {
            if (string.IsNullOrEmpty(n)) return null;
            if (n.Length > 3 && n.EndsWith("Key", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 3);
            if (n.Length == 1 && char.IsDigit(n[0])) n = "digit" + n;
            else if (n.StartsWith("alpha", StringComparison.OrdinalIgnoreCase)) n = "digit" + n.Substring(5);
            else if (n.StartsWith("keypad", StringComparison.OrdinalIgnoreCase) && n.Length == 7) n = "numpad" + n.Substring(6);
            if (alias.TryGetValue(n, out var a)) n = a;
            return keys.TryGetValue(n, out var k) ? k : null;
        }
        KeyControl K(string n) => keys[n];

        public KeyControl aKey => K("a"); public KeyControl dKey => K("d");
        public KeyControl eKey => K("e");
        public KeyControl qKey => K("q"); public KeyControl sKey => K("s");
        public KeyControl wKey => K("w");
        public KeyControl yKey => K("y");
        public KeyControl digit1Key => K("digit1"); public KeyControl digit2Key => K("digit2");
        public KeyControl digit3Key => K("digit3"); public KeyControl digit4Key => K("digit4"); public KeyControl digit5Key => K("digit5");
        public KeyControl numpad1Key => K("numpad1"); public KeyControl numpad2Key => K("numpad2");
        public KeyControl numpad3Key => K("numpad3"); public KeyControl numpad4Key => K("numpad4"); public KeyControl numpad5Key => K("numpad5");
        public KeyControl f1Key => K("f1"); public KeyControl f3Key => K("f3"); public KeyControl f4Key => K("f4");
        public KeyControl f5Key => K("f5"); public KeyControl f7Key => K("f7"); public KeyControl f8Key => K("f8");
        public KeyControl f9Key => K("f9"); public KeyControl f10Key => K("f10"); public KeyControl f12Key => K("f12");
        public KeyControl spaceKey => K("space"); public KeyControl escapeKey => K("escape");
        public KeyControl leftShiftKey => K("leftShift"); public KeyControl rightShiftKey => K("rightShift");
        public KeyControl upArrowKey => K("upArrow"); public KeyControl downArrowKey => K("downArrow");
        public KeyControl leftArrowKey => K("leftArrow"); public KeyControl rightArrowKey => K("rightArrow");
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control { name = "position" };   // pixels from the bottom-left
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// An empty behaviour in this stub that handles no UI input, unlike the package's module, which
    /// derives from BaseInputModule and drives pointer and navigation events for the event system.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}

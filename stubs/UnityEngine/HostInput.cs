// Stand-in for the engine player's input side: the input script, fed to the Input System devices and to IMGUI events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static partial class Host
    {
        static readonly List<Action> inputQueue = new List<Action>();   // device changes for the next frame
        static readonly List<Event> guiQueue = new List<Event>();       // IMGUI input events for the next frame
        static Vector2 mouseAt = new Vector2(-1000, -1000);             // screen pixels from the top-left
        static List<string> lastScreen = new List<string>();

        static partial void ResetInput()
        {
            inputQueue.Clear(); guiQueue.Clear(); lastScreen = new List<string>();
            mouseAt = new Vector2(-1000, -1000);
            Keyboard.current = new Keyboard(); Mouse.current = new Mouse();
            Event.current = new Event(EventType.Layout, mouseAt);
            GUI.ResetAll(); global::UnityEngine.Screen.Reset(); Cursor.Reset();
        }

        static partial void BeforeFrame()
        {
            InputDevice.frame++;
            Mouse m = Mouse.current; Keyboard k = Keyboard.current;
            m.delta.value = new Vector2(0, 0); m.scroll.value = new Vector2(0, 0);
            var todo = inputQueue.ToArray(); inputQueue.Clear();
            foreach (var a in todo) a();
            m.position.value = new Vector2(mouseAt.x, global::UnityEngine.Screen.height - mouseAt.y);
            bool any = false; foreach (var kc in k.keys.Values) any |= kc.down;
            k.anyKey.Set(any);
        }

        // Layout, then each queued input event, then Repaint (which records the texts drawn).
        static partial void GuiPass()
        {
            var events = guiQueue.ToArray(); guiQueue.Clear();
            GuiEvent(new Event(EventType.Layout, mouseAt));
            foreach (var e in events) GuiEvent(e);
            var drawn = new List<(Rect r, string text)>();
            GUI.drawn = drawn;
            try { GuiEvent(new Event(EventType.Repaint, mouseAt)); } finally { GUI.drawn = null; }
            var lines = new List<string>();
            foreach (var d in drawn)
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}",
                    (int)Math.Round(d.r.x), (int)Math.Round(d.r.y), (int)Math.Round(d.r.width), (int)Math.Round(d.r.height), d.text));
            lastScreen = lines;
        }
        static void GuiEvent(Event e) { Event.current = e; GUI.BeginPass(); CallOnGUI(); }

        static Event Ev(EventType t, int button = 0) => new Event(t, mouseAt) { button = button };
        static void Step() { if (!Quit) Frame(); }

        // mouse.left / mouse.right / mouse.middle, or a key name (see Keyboard.Find); null if unknown.
        static ButtonControl Control(string k, out int mouseButton)
        {
            mouseButton = -1;
            Mouse m = Mouse.current;
            switch ((k ?? "").ToLowerInvariant())
            {
                case "mouse.left": case "mouse0": mouseButton = 0; return m.leftButton;
                case "mouse.right": case "mouse1": mouseButton = 1; return m.rightButton;
                case "mouse.middle": case "mouse2": mouseButton = 2; return m.middleButton;
            }
            return Keyboard.current.Find(k);
        }
        static void Press(ButtonControl c, int mouseButton)
        {
            inputQueue.Add(() => c.Set(true));
            if (mouseButton >= 0) guiQueue.Add(Ev(EventType.MouseDown, mouseButton));
            else if (c is KeyControl kc) guiQueue.Add(new Event(EventType.KeyDown, mouseAt) { keyCode = kc.code, character = kc.ch });
        }
        static void Release(ButtonControl c, int mouseButton)
        {
            inputQueue.Add(() => c.Set(false));
            if (mouseButton >= 0) guiQueue.Add(Ev(EventType.MouseUp, mouseButton));
            else if (c is KeyControl kc) guiQueue.Add(new Event(EventType.KeyUp, mouseAt) { keyCode = kc.code });
        }

        // Left click at screen pixel (x, y) from the top-left: the button goes down in the next frame
        // (MouseDown and MouseUp reach OnGUI in that frame) and is released in the frame after; runs both.
        public static void Click(float x, float y)
        {
            mouseAt = new Vector2(x, y);
            Mouse m = Mouse.current;
            inputQueue.Add(() => m.leftButton.Set(true));
            guiQueue.Add(Ev(EventType.MouseDown)); guiQueue.Add(Ev(EventType.MouseUp));
            Step();
            inputQueue.Add(() => m.leftButton.Set(false));
            Step();
        }

        // Press key K in the next frame (KeyDown reaches OnGUI) and release it in the frame after; runs both.
        public static void Key(string k)
        {
            var c = Control(k, out int mb) ?? throw new ArgumentException("unknown key: " + k);
            if (mb == 0) { Click(mouseAt.x, mouseAt.y); return; }
            Press(c, mb); Step();
            Release(c, mb); Step();
        }

        // Hold key K (or mouse.left / mouse.right) for n frames, then release it in one more frame; runs them.
        public static void Hold(string k, int n)
        {
            var c = Control(k, out int mb) ?? throw new ArgumentException("unknown key: " + k);
            Press(c, mb);
            for (int i = 0; i < Math.Max(1, n); i++) Step();
            Release(c, mb); Step();
        }

        // Mouse movement (pixels, y up) and wheel (y) for the next frame only; runs it. For tests; the script has no such command.
        public static void MouseMove(float dx, float dy) { Mouse m = Mouse.current; inputQueue.Add(() => m.delta.value = new Vector2(dx, dy)); Step(); }
        public static void Scroll(float dy) { Mouse m = Mouse.current; inputQueue.Add(() => m.scroll.value = new Vector2(0, dy)); Step(); }

        // Type text into the focused text field: one KeyDown event with its character per char, in one frame.
        public static void Type(string text)
        {
            foreach (char ch in text ?? "")
            {
                KeyCode code = ch >= 'a' && ch <= 'z' ? KeyCode.A + (ch - 'a') : ch >= 'A' && ch <= 'Z' ? KeyCode.A + (ch - 'A')
                    : ch >= '0' && ch <= '9' ? KeyCode.Alpha0 + (ch - '0') : ch == ' ' ? KeyCode.Space : KeyCode.None;
                guiQueue.Add(new Event(EventType.KeyDown, mouseAt) { keyCode = code, character = ch });
            }
            Step();
        }

        // Each text drawn in the last frame: "x y w h text", screen pixels from the top-left.
        public static List<string> Screen() => new List<string>(lastScreen);

        public static void RunFrames(int n) { for (int i = 0; i < n && !Quit; i++) Frame(); }

        // Frames paced to real time (60 per second) for the given seconds, so network replies arrive.
        public static void Wait(float seconds)
        {
            var sw = Stopwatch.StartNew(); long n = 0;
            while (!Quit && sw.Elapsed.TotalSeconds < seconds)
            {
                Frame(); n++;
                double ahead = n / 60.0 - sw.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        // The player's input script (DESIGN.md): frames N, wait S, click X Y, key K, hold K N, type TEXT,
        // screen, quit, # comments. Ends at quit, at the end of input or when the game quits.
        public static void RunScript(TextReader input, TextWriter output)
        {
            var inv = CultureInfo.InvariantCulture;
            string raw;
            while (!Quit && (raw = input.ReadLine()) != null)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int sp = line.IndexOf(' ');
                string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
                string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool ok = true;
                switch (cmd)
                {
                    case "frames": ok = a.Length == 1 && int.TryParse(a[0], NumberStyles.Integer, inv, out int n) && Do(() => RunFrames(n)); break;
                    case "wait": ok = a.Length == 1 && float.TryParse(a[0], NumberStyles.Float, inv, out float s) && Do(() => Wait(s)); break;
                    case "click":
                        ok = a.Length == 2 && float.TryParse(a[0], NumberStyles.Float, inv, out float x)
                            && float.TryParse(a[1], NumberStyles.Float, inv, out float y) && Do(() => Click(x, y)); break;
                    case "key": ok = a.Length == 1 && Control(a[0], out _) != null && Do(() => Key(a[0])); break;
                    case "hold":
                        ok = a.Length == 2 && Control(a[0], out _) != null && int.TryParse(a[1], NumberStyles.Integer, inv, out int f) && Do(() => Hold(a[0], f)); break;
                    case "type": Type(sp < 0 ? "" : raw.TrimStart().Substring(sp + 1)); break;
                    case "screen": foreach (var l in Screen()) output.WriteLine(l); break;
                    case "quit": output.Flush(); return;
                    default: ok = false; break;
                }
                if (!ok) output.WriteLine("? bad command: " + line);
                output.Flush();
            }
            output.Flush();
        }
        static bool Do(Action a) { a(); return true; }
    }
}

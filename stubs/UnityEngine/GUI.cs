// Stand-in for the Unity engine's immediate-mode GUI (IMGUI: GUI, styles, events, fonts) and its textures.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
    }

    public sealed class Event
    {
        public static Event current { get; set; } = new Event(EventType.Layout, new Vector2(-1000, -1000));
        internal Vector2 screenPos;   // screen pixels from the top-left
        public Event() { }
        internal Event(EventType t, Vector2 screen) { type = t; screenPos = screen; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition { get => GUI.ToGui(screenPos); set => screenPos = GUI.ToScreen(value); }
        public void Use() { type = EventType.Used; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; private set; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "Arial") { fontSize = size };
        }
    }

    public class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent("");
        public string text { get; set; }
        public Texture image { get; set; }
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0, 0, 0, 1);
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle { name = "none" };
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
        }
        internal float Size => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 13;
        internal string Plain(string s) => richText ? GUI.StripTags(s ?? "") : s ?? "";
        float CharW => 0.55f * Size * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 1.05f : 1f);
        /// <summary>
        /// The size is a guess from character count and font size: 0.55 of the size per character
        /// of the longest line, and 1.3 of the size per line. For example, "Hello" at size 10 gives
        /// 27.5 by 13. Unity measures with the font's glyph metrics and the style's padding.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Plain(content?.text).Split('\n');
            int n = 0; foreach (var l in lines) n = Math.Max(n, l.Length);
            return new Vector2(CharW * n, 1.3f * Size * lines.Length);
        }
        /// <summary>
        /// An empty body, so nothing is rendered. Unity draws the style's background and content
        /// here.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public sealed class GUISkin : ScriptableObject
    {
        static GUIStyle Make(string n, TextAnchor a, bool wrap) => new GUIStyle { name = n, alignment = a, wordWrap = wrap, richText = true, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1) } };
        public Font font { get; set; }
        public GUIStyle label { get; set; } = Make("label", TextAnchor.UpperLeft, true);
        public GUIStyle button { get; set; } = Make("button", TextAnchor.MiddleCenter, false);
        public GUIStyle box { get; set; } = Make("box", TextAnchor.UpperCenter, false);
        public GUIStyle textField { get; set; } = Make("textfield", TextAnchor.UpperLeft, false);
        public GUIStyle textArea { get; set; } = Make("textarea", TextAnchor.UpperLeft, true);
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Held only in memory and starting empty. Unity reads and writes the system clipboard
        /// instead.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        static Matrix4x4 mat = Matrix4x4.identity;
        static GUISkin sk;
        static string nextName, focus;
        static int seq, hot;
        internal static List<(Rect r, string text)> drawn;   // non-null while the Repaint pass records

        public static Matrix4x4 matrix { get => mat; set => mat = value; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static GUISkin skin { get => sk == null ? (sk = new GUISkin()) : sk; set => sk = value; }

        // Host side: one pass per event; ResetForScript before each script's OnGUI.
        internal static void ResetAll() { sk = null; nextName = focus = null; seq = hot = 0; drawn = null; ResetForScript(); GUIUtility.systemCopyBuffer = ""; }
        internal static void BeginPass() { seq = 0; nextName = null; ResetForScript(); }
        internal static void ResetForScript() { mat = Matrix4x4.identity; color = Color.white; enabled = true; depth = 0; }

        internal static Vector2 ToScreen(Vector2 p) => new Vector2(mat.m00 * p.x + mat.m01 * p.y + mat.m03, mat.m10 * p.x + mat.m11 * p.y + mat.m13);
        internal static Vector2 ToGui(Vector2 s)
        {
            float det = mat.m00 * mat.m11 - mat.m01 * mat.m10;
            if (Math.Abs(det) < 1e-12f) return s;
            float dx = s.x - mat.m03, dy = s.y - mat.m13;
            return new Vector2((mat.m11 * dx - mat.m01 * dy) / det, (mat.m00 * dy - mat.m10 * dx) / det);
        }
        static bool Inside(Rect r, Event e)
        {
            Vector2 p = e.mousePosition;
            return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
        }
        static readonly Regex tags = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        internal static string StripTags(string s) => tags.Replace(s, "");

        // Records a text drawn in the Repaint pass, with its rect in screen pixels. Shadow and outline
        // copies (same text and size, a few pixels away, drawn just before) collapse into the last one.
        static void Record(Rect r, string text, GUIStyle style)
        {
            if (drawn == null || Event.current == null || Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            style = style ?? GUIStyle.none;
            if (color.a * style.normal.textColor.a <= 0.01f) return;
            text = style.Plain(text).Replace("\r", "").Replace("\n", "\\n");
            if (text.Trim().Length == 0) return;
            Vector2 a = ToScreen(new Vector2(r.x, r.y)), b = ToScreen(new Vector2(r.x + r.width, r.y + r.height));
            var s = new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
            float tol = Math.Max(4f, 0.25f * style.Size * Math.Abs(mat.m11));
            for (int i = drawn.Count - 1; i >= 0 && i >= drawn.Count - 12; i--)
            {
                var d = drawn[i].r;
                if (drawn[i].text == text && Math.Abs(d.width - s.width) < 0.5f && Math.Abs(d.height - s.height) < 0.5f
                    && Math.Abs(d.x - s.x) <= tol && Math.Abs(d.y - s.y) <= tol) { drawn.RemoveAt(i); break; }
            }
            drawn.Add((s, text));
        }

        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        /// <summary>
        /// Draws nothing, unlike Unity. In a Repaint pass the text is only recorded through Record.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Record(position, text, style); }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = ++seq; nextName = null;
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && Inside(position, e)) { hot = id; e.Use(); }
                    return false;
                case EventType.MouseUp:
                    if (hot != id) return false;
                    hot = 0; e.Use();
                    return enabled && Inside(position, e);
                case EventType.Repaint:
                    Record(position, content?.text, style);
                    return false;
            }
            return false;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Edit(position, text, maxLength, style, false);
        public static string TextArea(Rect position, string text, GUIStyle style) => Edit(position, text, -1, style, true);

        static string Edit(Rect position, string text, int maxLength, GUIStyle style, bool multiline)
        {
            int id = ++seq; string key = nextName ?? "#" + id; nextName = null;
            text = text ?? "";
            Event e = Event.current;
            if (e.type == EventType.MouseDown && enabled && Inside(position, e)) { focus = key; e.Use(); }
            else if (e.type == EventType.KeyDown && enabled && focus == key)
            {
                char c = e.character;
                // Only Backspace and typed characters are handled, always at the end of the text.
                // There is no caret, selection, Delete, arrow-key movement or paste, all of which
                // Unity's text fields support.
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (c >= ' ' && c != '\x7f' || multiline && c == '\n')
                {
                    if (maxLength < 0 || text.Length < maxLength) text += c;
                    e.Use();
                }
            }
            else if (e.type == EventType.Repaint) Record(position, text, style);
            return text;
        }

        public static void SetNextControlName(string name) { nextName = name; }
        public static void FocusControl(string name) { focus = name; }
        public static string GetNameOfFocusedControl() => focus == null || focus.StartsWith("#") ? "" : focus;

        /// <summary>
        /// These overloads draw nothing in this stub. Unity renders the texture into the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
    }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width => w;
        public virtual int height => h;
        public TextureWrapMode wrapMode { get; set; }
        public virtual bool isReadable => false;
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        Color[] px;
        Color fill = new Color(0, 0, 0, 0);
        bool readable = true;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = Math.Max(1, width); h = Math.Max(1, height); format = textureFormat; }
        public override bool isReadable => readable;
        public static Texture2D whiteTexture
        {
            get { if (white == null) white = new Texture2D(4, 4) { fill = Color.white, name = "UnityWhite" }; return white; }
        }

        Color[] Px()
        {
            if (px == null) { px = new Color[w * h]; for (int i = 0; i < px.Length; i++) px[i] = fill; }
            return px;
        }
        int Wrap(int i, int n) => wrapMode == TextureWrapMode.Repeat ? ((i % n) + n) % n : Math.Clamp(i, 0, n - 1);
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) Px()[y * w + x] = color; }
        public Color GetPixel(int x, int y) { x = Wrap(x, w); y = Wrap(y, h); return px == null ? fill : px[y * w + x]; }
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, Px(), Math.Min(colors.Length, w * h)); }
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * w - 0.5f, y = v * h - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            float L(float p, float q, float r, float s) => (p * (1 - fx) + q * fx) * (1 - fy) + (r * (1 - fx) + s * fx) * fy;
            return new Color(L(a.r, b.r, c.r, d.r), L(a.g, b.g, c.g, d.g), L(a.b, b.b, c.b, d.b), L(a.a, b.a, c.a, d.a));
        }
        /// <summary>
        /// Nothing is uploaded and only the readable flag changes, so GetPixel and SetPixel keep
        /// working afterwards. Unity throws when pixels of a texture that is no longer readable are
        /// read or written.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) readable = false; }

        // A placeholder of the size in a PNG (IHDR) or JPEG (SOFn) header, filled gray; null if not an image.
        internal static Texture2D FromImageBytes(byte[] data)
        {
            if (data == null || data.Length < 24) return null;
            int BE16(int i) => data[i] << 8 | data[i + 1];
            int BE32(int i) => BE16(i) << 16 | BE16(i + 2);
            int wd = 0, ht = 0;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G' && data[12] == 'I' && data[13] == 'H')
            { wd = BE32(16); ht = BE32(20); }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) return null;
                    int m = data[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m == 0x01 || m >= 0xD0 && m <= 0xD9) { i += 2; continue; }
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { ht = BE16(i + 5); wd = BE16(i + 7); break; }
                    i += 2 + BE16(i + 2);
                }
            }
            if (wd <= 0 || ht <= 0) return null;
            return new Texture2D(wd, ht) { fill = new Color(0.5f, 0.5f, 0.5f, 1) };
        }
    }
}

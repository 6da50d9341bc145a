/*
 * Holds the game's settings in one serializable object, read from and written back to an
 * Ayarlar.json one folder above the data folder, and applies them as sound, frame-rate, quality
 * and window changes. V loads the settings on first access. Yukle lays the file over the defaults,
 * migrates an unchanged older gift map and writes the file when it was missing. The borderless
 * 1080x1920 mode is finished a few Kare calls later through Win32 style changes, and
 * KenarlikGeriAl undoes them on the next mode change.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Field initializers are the defaults: JsonUtility.FromJsonOverwrite only replaces fields present
/// in the file, so keys missing from Ayarlar.json keep these values.
/// </summary>
[Serializable]
public class AyarVeri
{
    public bool testTuslari = false;
    public bool muzikAcik = false;
    public bool otomatikOynat = false;
    public bool otoSimge = false;
    public bool yesilEkran = false;

    public bool kameraAlani = false;
    public string tiktokKullaniciAdi = "BURAYA_KULLANICI_ADIN";
    public string ekranYazilari = "normal";
    public float ses = 0.6f;
    public float muzik = 0.6f;
    public string sesSeti = "yeni";
    public string pencere = "otomatik";
    public bool devralma = true;
    public int fpsSiniri = 60;   // 0: sınırsız

    public string zorluk = "normal";
    public string kalite = "ultra";
    public string rehberModu = "sabit";
    public string rehberOnayKod = "";

    public bool hediyeEylemleri = true;
    public string[] tablodaGizli = { "Money Gun", "Para Tabancası" };
    public string rehberOrnekKucuk = "Rose";
    public string rehberOrnekBuyuk = "Galaxy";

    public HediyeEsleme[] hediyeEslemesi = Ayarlar.VarsayilanEsleme();
    public string bilinmeyenHediye = "Zombi";

    public DengeVeri denge = new DengeVeri();
}
[Serializable] public class HediyeEsleme { public string hediye; public string etki; }

[Serializable]
public class DengeVeri
{
    public int isimsizEnAz = 4, isimsizEnCok = 6;
    public float isimsizAralik = 3f;
    public int isimsizKalabalik = 12;
    public int sahadaEnCokZombi = 60;
    public float zombiSaldiriAraligi = 1.5f;
    public float zombiHasari = 0.45f;
    public float canIsimsiz = 180f, canIzleyici = 650f, canGarson = 650f, canPamukSekerci = 1100f, canPelusAyi = 2300f, canDevMakinist = 6000f;
    public float hediyeCarpanEnCok = 1.5f;
    public int pamukJetonUst = 9, ayiJetonUst = 99, makinistJetonUst = 30000;
}

public static class Ayarlar
{
    static AyarVeri veri;
    /// <summary>
    /// Any positive value overrides the difficulty-based count returned by AyniAndaSaldiran.
    /// </summary>
    public static int SaldiranZorla;

    public static AyarVeri V
    {
        // Kaydet, called from inside Yukle, reads V again, but veri is already assigned by then,
        // so loading is not re-entered.
        get { if (veri == null) Yukle(); return veri; }
    }

    public static string Yol => Path.GetFullPath(Path.Combine(Application.dataPath, "..", "Ayarlar.json"));

    public static void Yukle()
    {
        veri = new AyarVeri();
        // var is set before the read, so a file that exists but fails to parse is not overwritten
        // with defaults by the final save.
        bool var = false;
        try { if (File.Exists(Yol)) { var = true; JsonUtility.FromJsonOverwrite(File.ReadAllText(Yol), veri); } }
        catch (Exception e) { Debug.LogWarning("Ayarlar.json okunamadi: " + e.Message); }
        if (veri.hediyeEslemesi == null) veri.hediyeEslemesi = new HediyeEsleme[0];
        // Only a map equal entry for entry to the old defaults is replaced; it is saved here when
        // the file existed, because the later save only runs for a missing file.
        if (EskiVarsayilanMi(veri.hediyeEslemesi)) { veri.hediyeEslemesi = VarsayilanEsleme(); if (var) Kaydet(); }
        if (veri.denge == null) veri.denge = new DengeVeri();
        if (!var) Kaydet(); // ilk çalıştır: dosya yoksa yaz ki sen de düzenleyebilesin
    }

    // Eski sürümün varsayılan haritası hiç değişmeden duruyorsa yenisiyle değiştir; elle ayarladıkların kalsın
    static readonly string[,] EskiVarsayilan = new string[,]
    {
        {"Finger Heart","Can"},{"Parmak Kalp","Can"},{"Hand Hearts","CanTam"},{"El Kalpleri","CanTam"},
        {"Confetti","Silah"},{"Konfeti","Silah"},{"Sunglasses","Zirh"},{"Güneş Gözlüğü","Zirh"},
        {"Doughnut","Jonglor"},{"Donut","Jonglor"},{"Perfume","Sihirbaz"},{"Parfüm","Sihirbaz"},
        {"Corgi","Palyaco"},{"Money Gun","GucluAdam"},{"Para Tabancası","GucluAdam"},
        {"Hat and Mustache","Akrobat"},{"Şapka ve Bıyık","Akrobat"}
    };
    static bool EskiVarsayilanMi(HediyeEsleme[] e)
    {
        // Requires the same count and the same order, so any edited, added or reordered entry
        // makes this false and the customised map is kept.
        if (e == null || e.Length != EskiVarsayilan.GetLength(0)) return false;
        for (int i = 0; i < e.Length; i++)
            if (e[i] == null || e[i].hediye != EskiVarsayilan[i, 0] || e[i].etki != EskiVarsayilan[i, 1]) return false;
        return true;
    }

    public static HediyeEsleme[] VarsayilanEsleme()
    {
        var t = new[,]
        {
            { "Rose", "PamukSekerci" }, { "Gül", "PamukSekerci" },
            { "Finger Heart", "Can" }, { "Parmak Kalp", "Can" },
            { "Doughnut", "Yardimci" }, { "Donut", "Yardimci" },
            { "Hat and Mustache", "PelusAyi" }, { "Şapka ve Bıyık", "PelusAyi" },
            { "Confetti", "Sok" }, { "Konfeti", "Sok" },
            { "Corgi", "Ofke" },
            { "Swan", "GucluAdam" }, { "Kuğu", "GucluAdam" },
            { "Money Gun", "GucluAdam" }, { "Para Tabancası", "GucluAdam" },
            { "Galaxy", "DevMakinist" }, { "Galaksi", "DevMakinist" },
        };
        var liste = new HediyeEsleme[t.GetLength(0)];
        for (int i = 0; i < liste.Length; i++) liste[i] = new HediyeEsleme { hediye = t[i, 0], etki = t[i, 1] };
        return liste;
    }

    public static int Yazi // 0: kapalı, 1: az, 2: normal
    {
        // A value starting with kap gives 0, exactly az gives 1, and anything else, including null
        // or empty, gives 2.
        get { string m = V.ekranYazilari ?? ""; return m.StartsWith("kap") ? 0 : (m == "az" ? 1 : 2); }
    }

    public static bool TestTuslari => Application.isEditor || V.testTuslari;

    public static string YayinciAdi
    {
        get
        {
            // Example: " @name " becomes "name"; an empty name or the placeholder starting with
            // BURAYA yields an empty string.
            string a = (V.tiktokKullaniciAdi ?? "").Trim().TrimStart('@');
            return a.Length != 0 && !a.StartsWith("BURAYA") ? a : "";
        }
    }

    public static int AyniAndaSaldiran
    {
        get
        {
            if (SaldiranZorla > 0) return SaldiranZorla;
            string m = (V.zorluk ?? "normal").ToLowerInvariant();
            // Lower-cased prefixes pick the count: kol gives 6, zor gives 11, anything else gives
            // 8.
            return m.StartsWith("kol") ? 6 : (m.StartsWith("zor") ? 11 : 8);
        }
    }

    public static void SesUygula()
    {
        Ses.MuzikAcik = V.muzikAcik;
        Ses.Duzey(V.ses, V.muzik);
    }

    static int kenarliksizIstek;

    public static void FpsUygula()
    {
        int fps = V.fpsSiniri;
        // Only 0, 30 and 60 are honoured; any other value, such as 45 or 144, becomes 60.
        if (fps != 0 && fps != 30) fps = 60;
        // Unity ignores targetFrameRate while vSync is on, so vSync is turned off first; -1
        // requests the platform default for the unlimited case.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = fps > 0 ? fps : -1;
    }

    public static void Kaydet()
    {
        try { File.WriteAllText(Yol, JsonUtility.ToJson(V, true)); }
        catch (Exception e) { Debug.LogWarning("Ayarlar.json yazilamadi: " + e.Message); }
    }

    static string KomutPencere()
    {
        string[] a = Environment.GetCommandLineArgs();
        // Stops one short of the end, so a trailing -pencere with no value is ignored and null is
        // returned.
        for (int i = 0; i < a.Length - 1; i++) if (a[i] == "-pencere") return a[i + 1];
        return null;
    }

    [RuntimeInitializeOnLoadMethod]
    static void Basla()
    {
        SesUygula();
        FpsUygula();
        Kalite.Uygula();
        // A -pencere command-line argument wins over the saved window mode.
        PencereUygula(KomutPencere() ?? V.pencere);
    }

    public static UnityEngine.Vector2Int OtomatikBoy()
    {
        int uzun = 1920;
        try
        {
            var din = Screen.mainWindowDisplayInfo;
            // Prefers the usable work-area height; if reading display info throws, the current
            // resolution height is used instead.
            if (din.workArea.height > 0) uzun = din.workArea.height;
        }
        catch (Exception) { uzun = Screen.currentResolution.height; }
        // Example: a 1080-high work area gives min(1920, 1032) = 1032, which is rounded down to a
        // multiple of 16 as 1024, giving a 9:16 window of 576x1024; a 2160 area gives 1080x1920.
        uzun = Mathf.Min(1920, uzun - 48);
        uzun -= uzun % 16;
        return new UnityEngine.Vector2Int(uzun * 9 / 16, uzun);
    }

    public static void PencereUygula(string mod)
    {
        // Borders are restored before every mode change, so leaving the borderless mode brings the
        // normal frame back.
        SimdikiMod = mod; KenarlikGeriAl();
        switch (mod)
        {
            case "540x960":  Screen.SetResolution(540, 960, FullScreenMode.Windowed); break;
            case "720x1280": Screen.SetResolution(720, 1280, FullScreenMode.Windowed); break;
            case "1080x1920": Screen.SetResolution(1080, 1920, FullScreenMode.Windowed); break;
            // The window is sized now, while border removal is deferred to Kare through
            // kenarliksizIstek.
            case "1080x1920_kenarliksiz":
                Screen.SetResolution(1080, 1920, FullScreenMode.Windowed);
                kenarliksizIstek = 3; // üç kare sonra
                break;
            case "yatay": Screen.SetResolution(1920, 1080, FullScreenMode.Windowed); break;
            default:
                var boy = OtomatikBoy();
                Screen.SetResolution(boy.x, boy.y, FullScreenMode.Windowed);
                // Unrecognised strings fall back to the automatic size and are recorded as
                // otomatik.
                SimdikiMod = "otomatik";
                break;
        }
    }

    public static void PencereDegistir()
    {
        // A landscape window returns to the saved mode, or to otomatik if the saved mode is itself
        // yatay; a portrait window switches to yatay.
        string yeni = Screen.width > Screen.height ? (V.pencere == "yatay" ? "otomatik" : V.pencere) : "yatay";
        PencereUygula(yeni);
    }

    // Kenarlıksız: WS_CAPTION/THICKFRAME gider, WS_POPUP gelir, ölçü 1080x1920
    const int GWL_STYLE = -16;
    const uint WS_POPUP = 0x80000000, WS_VISIBLE = 0x10000000, WS_CAPTION = 0x00C00000, WS_THICKFRAME = 0x00040000, WS_SYSMENU = 0x00080000, WS_MINIMIZEBOX = 0x00020000, WS_MAXIMIZEBOX = 0x00010000;
    const uint SWP_FRAMECHANGED = 0x0020, SWP_NOZORDER = 0x0004, SWP_SHOWWINDOW = 0x0040;
    [DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")] static extern IntPtr GetWindowLongPtr(IntPtr h, int i);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")] static extern IntPtr SetWindowLongPtr(IntPtr h, int i, IntPtr v);
    [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int w, int hh, uint f);
    static IntPtr eskiStil; static bool stilDegisti; static IntPtr pencere;

    public static void Kare()
    {
        // Each call counts the request down, so with the value 3 set by PencereUygula the style
        // change happens on the third call.
        if (kenarliksizIstek <= 0) return;
        if (--kenarliksizIstek > 0) return;
        pencere = GetActiveWindow();
        if (pencere == IntPtr.Zero) return;
        // The original style is captured only once, so a repeated request does not store an
        // already borderless style as the one to restore.
        if (!stilDegisti) { eskiStil = GetWindowLongPtr(pencere, GWL_STYLE); stilDegisti = true; }
        long s = eskiStil.ToInt64();
        s &= ~(long)(WS_CAPTION | WS_THICKFRAME | WS_SYSMENU | WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
        s |= WS_POPUP | WS_VISIBLE;
        SetWindowLongPtr(pencere, GWL_STYLE, new IntPtr(s));
        // SWP_FRAMECHANGED makes Windows recompute the frame for the new style; the window is
        // placed at the top-left corner at 1080x1920.
        SetWindowPos(pencere, IntPtr.Zero, 0, 0, 1080, 1920, SWP_NOZORDER | SWP_FRAMECHANGED | SWP_SHOWWINDOW);
    }

    static void KenarlikGeriAl()
    {
        // Does nothing unless a style was saved; clearing stilDegisti lets the next borderless
        // request capture a fresh original.
        if (stilDegisti && pencere != IntPtr.Zero)
        {
            SetWindowLongPtr(pencere, GWL_STYLE, eskiStil);
            SetWindowPos(pencere, IntPtr.Zero, 0, 0, 0, 0, SWP_NOZORDER | SWP_FRAMECHANGED | 0x0001 | 0x0002);
            stilDegisti = false;
        }
    }

    public static string SimdikiMod = "otomatik";
}

/*
 * Shows gifts as columns at the screen edges, each row a short name above its picture, and drops
 * any text that has no picture. The singleton I, created by Kur, is started by Basla, which runs a
 * coroutine refreshing a name-to-URL map from the server every ten minutes. Every two seconds
 * Update rebuilds the rows from TabloOgeleri, keeping only texts that pass RehberYazisi and whose
 * key has a URL with a downloaded texture; Resim caches textures per URL and starts one Indir per
 * missing URL. OnGUI fades the columns and places each where it overlaps known panels least.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

// Yayındaki hediyelerin "nasıl oynanır" gösterimi: hediye adı ile gerçek hediye resmi
// ekranın kenarlarında sütunlar halinde çizilir. Resmi olmayan yazılar gösterilmez.
public class NasilOynanir : MonoBehaviour
{
    public static NasilOynanir I;

    public const string Uyari = "TikTok kısıtlamalarında iade yapılmaz.";

    // ---- Kart ----
    public static bool SeritAcik { get { return false; } }
    public static bool CekimdeKart;
    public static bool SeritUstte { get { return false; } }

    bool aktif, demo, gorunur;
    // Görünürlük 0.6 sn'de açılır/kapanır.
    float gorunurlukA;
    public static bool KartAcik { get { return false; } }
    /// <summary>
    /// True only between Basla and Bitir while the last Update found rows in a suitable mode.
    /// </summary>
    public static bool KenarAcik { get { return I != null && I.aktif && I.gorunur; } }
    public void KartGoster() { }
    float sonraki;
    float kapanis;
    /// <summary>
    /// Next unscaled time to rebuild rows; starting at 0 makes the first active Update build at
    /// once.
    /// </summary>
    float satirT;
    /// <summary>
    /// Reset by each rebuild and raised by every Resim call that finds no cached entry.
    /// </summary>
    int bekleyen;
    public static int GosterimSayisi;

    static Texture2D beyaz;

    // hediye ANAHTARI (küçük harf) → resim adresi
    readonly Dictionary<string, string> adres = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by URL; a null value marks a finished download that failed.
    /// </summary>
    readonly Dictionary<string, Texture2D> doku = new Dictionary<string, Texture2D>();
    /// <summary>
    /// URLs with a download in flight, so the rebuild every two seconds does not start a second
    /// one.
    /// </summary>
    readonly HashSet<string> iniyor = new HashSet<string>();

    List<Satir> satirlar = new List<Satir>();

    // ---- Mod ----
    public static readonly string[] ModAd = { "Kapalı", "Sabit" };
    public static readonly string[] ModKod = { "kapali", "sabit" };
    /// <summary>
    /// Everything except "kapali" in any case, including null and empty, becomes "sabit"; "KAPALI"
    /// gives "kapali", "xyz" gives "sabit".
    /// </summary>
    public static string ModTemiz(string m)
    {
        m = (m ?? "").ToLowerInvariant();
        return m == "kapali" ? "kapali" : "sabit";
    }
    public static string EtkinMod { get { return ModTemiz(Ayarlar.V.rehberModu); } }

    // Hediye DIŞI yazılar bu listedeyse asla gösterilmez.
    static readonly Regex Yasak = new Regex("(^|[^a-zçğıöşüâîû])(at|atın|atar|atan|atarsan|atınca|atana|gönder[a-zçğıöşüâîû]*|hediye[a-zçğıöşüâîû]*|jeton[a-zçğıöşüâîû]*|coin[a-zçğıöşüâîû]*|elmas[a-zçğıöşüâîû]*)(?=$|[^a-zçğıöşüâîû])");

    // Hediye adı olabilecek yazıyı verir: boş, 12 karakterden ya da 2 kelimeden uzun,
    // sayı/çarpan/para içeren veya yasak kelime geçen yazılar için boş döner.
    public static string RehberYazisi(string s)
    {
        // Whitespace runs collapse first, so "  Gül   Buketi " becomes "Gül Buketi", 10 characters
        // and 2 words, and passes the size checks.
        var t = System.Text.RegularExpressions.Regex.Replace(s ?? "", @"\s+", " ").Trim();
        if (t.Length == 0 || t.Length > 12 || t.Split(' ').Length > 2) return "";
        // Turkish lowercasing turns "I" into "ı" and "İ" into "i" so the Turkish letters in the
        // patterns match; the unlowered text is what gets returned.
        string k = t.ToLower(new System.Globalization.CultureInfo("tr-TR"));
        if (System.Text.RegularExpressions.Regex.IsMatch(k, @"[0-9]|[x×]\s*\d|[+%$₺€]")) return "";
        if (Yasak.IsMatch(k)) return "";
        return t;
    }

    void Awake() { I = this; }

    public static void Kur()
    {
        if (I == null) new GameObject("NasilOynanir").AddComponent<NasilOynanir>();
    }

    public void Basla(bool demoMod)
    {
        // Visibility and fade restart from zero, so the columns fade in again after every start.
        aktif = true; demo = demoMod; sonraki = 0f; kapanis = 0f; gorunur = false; gorunurlukA = 0f;
        // Demoda resim haritası yalnız "-rehberresim" argümanıyla çekilir.
        bool zorla = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-rehberresim") >= 0;
        // Stopping all coroutines first keeps a single map loop running across repeated calls; the
        // downloads they cut off are forgotten so they start again.
        if (!demo || zorla) { StopAllCoroutines(); iniyor.Clear(); StartCoroutine(HaritaDongusu()); }
    }
    /// <summary>
    /// Stops the map loop and downloads; clearing iniyor lets cut-off URLs download again later,
    /// while adres and doku are kept.
    /// </summary>
    public void Bitir() { aktif = false; gorunur = false; StopAllCoroutines(); iniyor.Clear(); }

    // ---------------- Resimler ----------------

    // Sunucudan ad → resim adresi haritasını 10 dakikada bir çeker.
    IEnumerator HaritaDongusu()
    {
        for (;;)
        {
            // A failed request keeps the previous map and waits for the next cycle; entries are
            // only added or overwritten, never removed here.
            using (var r = UnityWebRequest.Get(KKBaglanti.Sunucu + "/api/hediye-resimleri"))
            {
                r.timeout = 10;
                yield return r.SendWebRequest();
                if (r.result == UnityWebRequest.Result.Success)
                {
                    // Pairs are pulled from the text by pattern rather than a JSON parser: keys
                    // without quotes or backslashes, values starting with "https:"; keys are
                    // lowercased and escaped "\/" becomes "/". Plain assignment here replaces
                    // entries that ResimEkle added.
                    foreach (Match m in System.Text.RegularExpressions.Regex.Matches(r.downloadHandler.text ?? "",
                                             "\"([^\"\\\\]+)\"\\s*:\\s*\"(https:[^\"]+)\""))
                        adres[m.Groups[1].Value.ToLowerInvariant()] = m.Groups[2].Value.Replace("\\/", "/");
                }
            }
            // Realtime wait, so the ten-minute period ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(600f);
        }
    }

    Texture2D Resim(string url)
    {
        Texture2D t;
        if (doku.TryGetValue(url, out t)) return t;                       // null: denendi, yok
        // Otherwise the download starts once and null is returned until Indir stores a result.
        if (!iniyor.Contains(url)) { iniyor.Add(url); StartCoroutine(Indir(url)); }
        bekleyen++;
        return null;
    }

    IEnumerator Indir(string url)
    {
        // Dış adresler sunucunun /img aracısı üzerinden indirilir
        string git = url.StartsWith(KKBaglanti.Sunucu) ? url
                   : KKBaglanti.Sunucu + "/img?u=" + Uri.EscapeDataString(url);
        using (var r = UnityWebRequestTexture.GetTexture(git))
        {
            r.timeout = 12;
            yield return r.SendWebRequest();
            Texture2D t = null;
            if (r.result == UnityWebRequest.Result.Success)
            {
                // A decode that throws counts as a failed download.
                try { t = DownloadHandlerTexture.GetContent(r); }
                catch (Exception) { t = null; }
            }
            if (t != null && t.width < 4) t = null;                       // çok küçük doku resim sayılmaz
            // Stored even when null, so Resim never requests a failed URL again.
            doku[url] = t;
            iniyor.Remove(url);
        }
    }

    // Hediye adına göre resmi verir (henüz inmediyse null).
    public Texture2D HediyeResmi(string ad)
    {
        string url;
        // Null for an empty name or an unmapped key; otherwise it behaves as Resim, including
        // starting a download.
        if (string.IsNullOrEmpty(ad) || !adres.TryGetValue(TikTokMod.Anahtar(ad), out url)) return null;
        return Resim(url);
    }

    // Haritaya ad → adres ekler; var olan kayıt korunur.
    public void ResimEkle(string ad, string url)
    {
        string k = TikTokMod.Anahtar(ad);
        if (k.Length == 0 || string.IsNullOrEmpty(url) || !url.StartsWith("https://")) return;
        if (!adres.ContainsKey(k)) adres[k] = url;
    }

    // ---------------- Satırlar ----------------

    List<Satir> SatirlariKur()
    {
        bekleyen = 0;
        var satirlar = new List<Satir>();
        if (TikTokMod.I == null) return satirlar;
        // Each item is a (key, text) pair; the key is looked up in adres exactly as given.
        foreach ((string, string) d in TikTokMod.I.TabloOgeleri())
        {
            string yazi = RehberYazisi(d.Item2);
            string url;
            if (yazi.Length == 0 || !adres.TryGetValue(d.Item1, out url)) continue;  // hediye değil
            Texture2D r = Resim(url);
            if (r == null) continue;                                      // resim yüklenince gelir
            // Rows are grouped by shown text, so different keys with the same name share one row
            // holding up to two distinct pictures; once 8 rows exist, new names are skipped but
            // existing rows can still gain a picture.
            var s = satirlar.Find(x => x.yazi == yazi);
            if (s == null) { if (satirlar.Count >= 8) continue; s = new Satir { yazi = yazi }; satirlar.Add(s); }
            if (s.resim.Count < 2 && !s.resim.Contains(r)) s.resim.Add(r);
        }
        return satirlar;
    }

    // ---------------- Çizim ----------------

    static float DenemeSn
    {
        get
        {
            // -rehbersn <saniye> komut satırı argümanı
            var a = System.Environment.GetCommandLineArgs();
            // Stops one short so a[i + 1] exists; parses with the invariant culture so "2.5"
            // works, and gives 0 when no valid value follows the flag.
            for (int i = 0; i < a.Length - 1; i++)
                if (a[i] == "-rehbersn" && float.TryParse(a[i + 1], NumberStyles.Float,
                                                          CultureInfo.InvariantCulture, out float s))
                    return s;
            return 0;
        }
    }

    void Update()
    {
        if (!aktif)
        {
            gorunur = false;
            return;
        }
        // Unscaled time keeps rows refreshing while the game is paused.
        float tn = Time.unscaledTime;
        if (tn >= satirT)
        {
            satirT = tn + 2f;
            satirlar = SatirlariKur();   // satırlar 2 sn'de bir yenilenir
        }
        // Yalnız "sabit" modda, bekleme ekranı ve tanıtım çekimi dışında gösterilir.
        bool uygun = EtkinMod == "sabit" && !TikTokMod.BeklemeEkrani;
        if (TikTokMod.TanitimCekimi) uygun = false;
        // With gorunur false, OnGUI keeps drawing until the fade drops to 0.01, which produces the
        // fade-out.
        gorunur = uygun && satirlar.Count > 0;
        gorunurlukA = Mathf.MoveTowards(gorunurlukA, gorunur ? 1f : 0f,
                                        Time.unscaledDeltaTime / 0.6f);
    }

    static GUIStyle st;

    void OnGUI()
    {
        // HUD gizliyken veya menü açıkken hiçbir şey çizme.
        if (Game.HudGizle || Game.EscAcik) return;
        // Lower depth is drawn over OnGUI calls with higher depth.
        GUI.depth = -5;
        if (aktif && gorunurlukA > 0.01f && satirlar.Count > 0) TabloCiz();
        // Drawn even when the table is hidden or inactive, but not while the HUD is hidden or the
        // menu is open.
        if (TikTokMod.I != null) TikTokMod.I.DevAnCizDis();
    }

    // ---------------- Kenar sütunları ----------------
    // En fazla 8 hediye: ilk sütun sağ kenarda, 4'ten fazlaysa geri kalanı sol kenarda.

    void TabloCiz()
    {
        float W = Screen.width, H = Screen.height;
        float kam = Game.KamAlan ? 0.8f : 1f;
        // Sizes follow screen width; at 1920 pixels without KamAlan: column 301.44, picture 144,
        // text 53.76, gap 23.04.
        float gen = W * 0.157f * kam, res = W * 0.075f * kam, yaziB = W * 0.028f * kam, bosluk = W * 0.012f * kam;

        if (st == null)
            st = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold,
                  wordWrap = false, alignment = TextAnchor.MiddleCenter,
                  clipping = TextClipping.Overflow };

        int adet = satirlar.Count;
        // Up to 4 rows go right; beyond that the right side takes the larger half: 5 rows split
        // 3/2, 7 split 4/3, 8 split 4/4.
        int sagSayi = adet <= 4 ? adet : Mathf.CeilToInt(adet / 2f);
        var sagSutun = satirlar.GetRange(0, Mathf.Min(4, sagSayi));
        var solSutun = adet > 4 ? satirlar.GetRange(sagSayi, Mathf.Min(4, adet - sagSayi)) : new List<Satir>();

        var renk = GUI.color;
        // Only alpha carries the fade; the previous color is restored after both columns.
        GUI.color = new Color(1, 1, 1, gorunurlukA);

        // The right column ends 10 pixels inside the GuvenSag fraction of the width, the left one
        // starts 10 pixels inside GuvenSol.
        SutunCiz(sagSutun, W * TikTokMod.GuvenSag - 10f - gen, gen, res, yaziB, bosluk, H);
        if (solSutun.Count > 0)
            SutunCiz(solSutun, W * TikTokMod.GuvenSol + 10f, gen, res, yaziB, bosluk, H);
        GUI.color = renk;
    }

    void SutunCiz(List<Satir> sut, float x, float w, float res, float yaziB, float bosluk, float H)
    {
        // Her satır: üstte resim(ler), altında konturlu yazı.
        float rowH = res + yaziB * 1.15f;
        float toplam = sut.Count * rowH + (sut.Count - 1) * bosluk;
        float y = YerBul(x, w, toplam, H);
        st.fontSize = Mathf.RoundToInt(yaziB);

        for (int i = 0; i < sut.Count; i++)
        {
            float y0 = y + i * (rowH + bosluk);
            float cx = x + w / 2f;
            var s = sut[i];
            // Pictures step by 76 percent of their size, so two of them span 1.76 times it,
            // centred on the column.
            float kumeG = res + (s.resim.Count - 1) * res * 0.76f;
            float x0 = cx - kumeG / 2f;
            for (int k = 0; k < s.resim.Count; k++)                  // birden çok resim üst üste biner
                GolgeliResim(new Rect(x0 + k * res * 0.76f, y0, res, res), s.resim[k]);
            string buyukYazi = s.yazi.ToUpper(new CultureInfo("tr-TR"));
            // Reset per row because the previous row may have shrunk it.
            st.fontSize = Mathf.RoundToInt(yaziB);
            float en = st.CalcSize(new GUIContent(buyukYazi)).x;
            // Shrinks in proportion: text 54, column 300, measured width 360 give
            // floor(54·300/360) = 45, never below 8.
            if (en > w) st.fontSize = Mathf.Max(8, Mathf.FloorToInt(yaziB * w / en));
            // The label rect reaches 20 pixels past each side while the centred text stays on the
            // column centre.
            KonturluYaz(new Rect(x - 20f, y0 + res - yaziB * 0.05f, w + 40f, yaziB * 1.2f), buyukYazi);
        }
    }

    // Üst ve alt sınır arasında, ortadan başlayıp ±%2 adımlarla (20 deneme) bilinen
    // panellerle en az çakışan dikey konumu bulur.
    float YerBul(float x, float w, float h, float H)
    {
        float guvenUst = H * (TikTokMod.GuvenUst + Game.UstKay);
        float guvenAlt = H * (TikTokMod.GuvenAlt + (Game.KamAlan ? 0.08f : 0));
        float pref = (guvenUst + guvenAlt) / 2f - h / 2f;
        float ustSinir = guvenUst + 0.010f * H;
        // Never above ustSinir, so Clamp keeps a valid range; a block taller than the band is
        // pinned to the top.
        float altSinir = Mathf.Max(ustSinir, guvenAlt - 0.010f * H - h);
        var engeller = new List<Rect>();
        engeller.Add(Game.YayinciPanelEkran);
        engeller.Add(TikTokMod.SkorPanelEkran);
        engeller.Add(TikTokMod.OlayPanelEkran);
        float en = pref; float enCak = float.MaxValue;
        for (int j = 0; j <= 20; j++)
        {
            // Offsets alternate around the centre: j = 1 gives +2 percent of height (lower), j = 2
            // gives −2, j = 3 gives +4, up to ±20; each is clamped to the band.
            float y = Mathf.Clamp(pref + (j % 2 == 1 ? 1 : -1) * Mathf.Ceil(j / 2f) * 0.02f * H,
                                  ustSinir, altSinir);
            var r = new Rect(x, y, w, h);
            float ckm = 0f;
            foreach (var eng in engeller)
            {
                // Panels with zero or negative width count as absent; overlap is scored by
                // intersected area.
                if (eng.width <= 0f || !eng.Overlaps(r)) continue;
                float dx = Mathf.Min(r.xMax, eng.xMax) - Mathf.Max(r.x, eng.x);
                float dy = Mathf.Min(r.yMax, eng.yMax) - Mathf.Max(r.y, eng.y);
                ckm += Mathf.Max(0, dx) * Mathf.Max(0, dy);
            }
            // Strict comparison keeps the earlier, more central position on ties; the search ends
            // at the first position with no overlap.
            if (ckm < enCak) { enCak = ckm; en = y; }
            if (ckm <= 0f) break;
        }
        return en;
    }

    static void GolgeliResim(Rect r, Texture t)
    {
        if (t == null) return;
        var a = GUI.color;
        // The shadow is the same picture in black at 45 percent of the current alpha, shifted 3
        // percent of width right and 5 percent of height down.
        GUI.color = new Color(0, 0, 0, 0.45f * a.a);
        GUI.DrawTexture(new Rect(r.x + r.width * 0.03f, r.y + r.height * 0.05f, r.width, r.height), t, ScaleMode.ScaleToFit);
        GUI.color = a;
        GUI.DrawTexture(r, t, ScaleMode.ScaleToFit);
    }

    static void KonturluYaz(Rect r, string s)
    {
        var renk = GUI.color;
        float a = renk.a;
        // Outline offset is 11 percent of font size, at least 2 pixels; a drop shadow goes 1.6
        // offsets down, then eight black copies at 45-degree steps, then the white text on top.
        float g = Mathf.Max(2f, st.fontSize * 0.11f);
        GUI.color = new Color(0, 0, 0, 0.7f * a);
        GUI.Label(new Rect(r.x, r.y + g * 1.6f, r.width, r.height), s, st);
        GUI.color = new Color(0, 0, 0, 0.85f * a);                 // siyah kontur: dört taraf + dört köşe
        for (int i = 0; i < 8; i++)
        {
            float ac = i * Mathf.PI / 4f;
            GUI.Label(new Rect(r.x + Mathf.Cos(ac) * g, r.y + Mathf.Sin(ac) * g, r.width, r.height), s, st);
        }
        GUI.color = new Color(1, 1, 1, a);
        GUI.Label(r, s, st);
        GUI.color = renk;
    }

    // Teşhis satırı: mod, gösterim, görünürlük, resim adresi sayısı ve satırlar.
    public string Durum()
    {
        var s = new System.Text.StringBuilder("mod=" + EtkinMod
              + " (ayar " + ModTemiz(Ayarlar.V.rehberModu) + ") gosterim=" + GosterimSayisi
              + " gorunur=" + gorunur + " resimAdres=" + adres.Count
              + " satir=" + satirlar.Count + ":");
        // Each row is appended as its text and picture count, such as " [Gül x2]".
        foreach (var x in satirlar) s.Append(" [" + x.yazi + " x" + x.resim.Count + "]");
        return s.ToString();
    }

    /// <summary>
    /// resim holds at most two distinct textures, filled by SatirlariKur.
    /// </summary>
    class Satir { public string yazi; public List<Texture2D> resim = new List<Texture2D>(); }
}

/*
 * Holds the live state of one match in the partial Game class: units, obstacles, projectiles,
 * traps, pickups, crates, floating texts, feed lines, score, messages and camera values. It also
 * draws the Escape menu, the end screen and cooldown buttons. For the TikTok camera, game events
 * call KameraIstek to nominate a close-up subject. KameraYonet runs with the frame's dt to time
 * the current shot and promote the waiting subject. KameraSiradaki lets an outside trigger flip
 * between plans. KamYakin and KamGenel are the only methods here that set kamPlan, and both
 * restart kamPlanBas.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    static readonly int[] Sinif = { 0, 1, 2, 3, 4 };
    static readonly Color Enfekte = new Color(0.42f, 1f, 0.36f);
    static readonly Color Yesil = new Color(0f, 1f, 0f);

    readonly List<Kasa> kasalar = new List<Kasa>();
    public readonly int[] esya = { -1, -1 };
    int sinifSec = -1;

    private static readonly Queue<float> hataZaman = new Queue<float>();
    public readonly List<Unit> units = new List<Unit>();
    public readonly List<Obs> obs = new List<Obs>();
    readonly List<Proj> projs = new List<Proj>();
    readonly List<Tuzak> tuzaklar = new List<Tuzak>();
    readonly List<Pick> picks = new List<Pick>();
    readonly List<FText> texts = new List<FText>();
    readonly List<FeedLine> feed = new List<FeedLine>();
    readonly List<int> queue = new List<int>();
    int[] score = new int[2];
    string banner = "", msg = "", endTitle = "", endText = "";
    Color msgCol = Color.white, endCol = Color.white;
    Color zeminRenk = new Color(0.16f, 0.5f, 0.9f);
    float camPitch = KamEgim, camDist = 3f, camCur = 3f;
    readonly List<float> seriZaman = new List<float>();
    float sonSeriAnons = -999f;
    float yayinciPanelT = -1f;
    float zaferT = 4f;
    string dilekKopyalandi = "";
    string onayHata = "";
    string kodGirdi = "";

    // TikTok kamera: iki plan — genel ve yakın plan; aynı anda yalnız biri.
    float kamGenelBas = -99f;
    /// <summary>
    /// Times of recent priority-1 requests; KameraIstek trims entries older than 15 seconds and
    /// uses the count to thin out bursts.
    /// </summary>
    readonly List<float> kamYeniGelen = new List<float>();

    /// <summary>
    /// One projectile: position, velocity, damage and remaining life, plus owner, team, flags and
    /// the set of units it has already hit.
    /// </summary>
    private class Proj
    {
        public GameObject go;
        public float x, z, vx, vz, dmg, life;
        public float itme = 2.5f, omur = 1f, kaldir; // fırlatılan parçanın savruluşu
        public float rad;
        public int team;
        public bool crit, pierce, yumruk, donus, dondu;
        public Unit src;
        public Color col;
        public HashSet<Unit> hit;
    }

    private class Pick
    {
        public GameObject go;
        public float x, z, t;
        public int type;
        public bool dead;
    }

    private class Kasa
    {
        public GameObject go;
        public Obs o;
        public float x, z, hp, pop;
    }

    private class FText
    {
        public Vector3 pos;
        public string s;
        public Color col;
        public float life;
        public bool big;
    }

    private class FeedLine
    {
        public string s;
        public float t;
    }

    /// <summary>
    /// A trap of some kind (tur) owned by a team and a source unit; vuruldu maps each unit it
    /// touched to a float.
    /// </summary>
    private class Tuzak
    {
        public int tur, team, kalan;
        public float x, z, r, t, dmg;
        public Unit src;
        public GameObject go;
        public Dictionary<Unit, float> vuruldu;
    }

    enum State { Menu, Play, End }

    /// <summary>
    /// Draws on a virtual canvas VW wide and 1080 tall; each button that ends or resumes play
    /// returns at once, so nothing else is drawn that frame.
    /// </summary>
    private void EscMenuGUI()
    {
        Fill(new Rect(0, 0, VW, 1080), new Color(0.02f, 0.03f, 0.06f, 0.72f));
        Lbl(new Rect(0, 70, VW, 60), "MENÜ", 44, Color.white, TextAnchor.MiddleCenter, true);
        // The panel is at most 620 wide and keeps 20 px on each side; with VW 540 it is 500 wide
        // at x 20.
        float panelW = Mathf.Min(VW - 40f, 620f);
        float panelX = (VW - panelW) / 2f;
        float cx = VW / 2f;
        if (Dugme(new Rect(cx - 210, 140, 420, 68), "DEVAM ET",
                  KA.Hex("52cc50"), KA.Hex("1d8a3c"), 30, true)) { Kilit(true, false); return; }
        NasilOynanirSatirlari(230f, panelX, panelW);
        AyarVeri v = Ayarlar.V;
        string zr = (v.zorluk ?? "normal").ToLowerInvariant();
        // A null setting counts as "normal"; "Zor" lowercases to "zor" and gives index 2, and any
        // unknown text gives 1.
        int zi = zr.StartsWith("kol") ? 0 : zr.StartsWith("zor") ? 2 : 1;
        int sec = SecenekSatiri(440, panelX, panelW * 0.58f,
            "Zorluk (saldıran 6 / 8 / 11)", new[] { "Kolay", "Normal", "Zor" }, zi, 18);
        // Saves only when a different option is chosen, so clicking the current one writes
        // nothing.
        if (sec >= 0 && sec != zi)
        {
            v.zorluk = sec == 0 ? "kolay" : sec == 1 ? "normal" : "zor";
            Ayarlar.Kaydet(); Ses.YeniUI("ayar", 0.5f);
        }
        int ki = v.kameraAlani ? 1 : 0;
        // Second column starts at 62% of the panel and is 38% wide, leaving a 4% gap after the 58%
        // difficulty column.
        sec = SecenekSatiri(440, panelX + panelW * 0.62f, panelW * 0.38f,
            "Kamera alanı", new[] { "Kapalı", "Açık" }, ki, 18);
        if (sec >= 0 && sec != ki)
        {
            v.kameraAlani = sec == 1;
            Ayarlar.Kaydet(); Ses.YeniUI("ayar", 0.5f);
        }
        Lbl(new Rect(panelX, 548f, panelW, 30), "Kısayollar", 22, new Color(1f, 0.82f, 0.35f), TextAnchor.MiddleLeft, true);
        Lbl(new Rect(panelX, 580f, panelW, 28), "1 Selamla · 2 Teşekkür · 3 Efekt · 4 Kamera · 5 Panel", 17, new Color(0.85f, 0.88f, 0.95f), TextAnchor.MiddleLeft, true);
        Lbl(new Rect(panelX, 608f, panelW, 28), "Y Yeniden ara · F10 Otomatik · F9 Dikey/yatay · Esc Menü", 17, new Color(0.85f, 0.88f, 0.95f), TextAnchor.MiddleLeft, true);
        if (TikTokMod.I != null)
        {
            string link = TikTokMod.I.BaglantiDurumu();
            // The status line is drawn only when the mod returns non-empty text.
            if (link.Length > 0)
                Lbl(new Rect(panelX, 636f, panelW, 26), link, 16, new Color(1f, 0.85f, 0.45f), TextAnchor.MiddleLeft, true);
        }
        if (Dugme(new Rect(panelX, 668f, panelW * 0.48f, 60), "KODU DEĞİŞTİR",
                  KA.Hex("3a4660"), KA.Hex("262e42"), 22, true))
        {
            // Ends the match, opens the menu, then switches to the code screen with an empty
            // input.
            Finish(false, "MAÇTAN ÇIKILDI");
            ShowMenu();
            kodEkrani = true;
            kodGirdi = "";
            return;
        }
        if (Dugme(new Rect(panelX + panelW * 0.52f, 668f, panelW * 0.48f, 60), "MENÜYE DÖN",
                  KA.Hex("ff7048"), KA.Hex("c4281c"), 22, true))
        {
            Finish(false, "MAÇTAN ÇIKILDI");
            return;
        }
    }

    // İşaret kaynaklı tetik: sıradaki yakın çekim hedefi (yoksa genel plan)
    public string KameraSiradaki()
    {
        // Toggles: an active close-up goes back to the wide plan.
        if (kamPlan == 1)
        {
            KamGenel();
            return "Kamera: genel plan";
        }
        // Uses the last important subject if it is still alive, otherwise the player.
        Unit hedef = kamSonOnemli != null && !kamSonOnemli.dead ? kamSonOnemli : player;
        KamYakin(hedef, 3);
        return "Kamera: yakın plan";
    }

    // Olay kaynaklı çekim isteği — sıradaki yakın plan adayını belirler
    public void KameraIstek(Unit u, int oncelik)
    {
        // Ignored outside TikTok mode or without a unit.
        if (!tiktok || u == null) return;
        // Priority 2 and above is also remembered for KameraSiradaki.
        if (oncelik >= 2) kamSonOnemli = u; // son önemli konu
        if (oncelik == 1)
        {
            float tn = Time.time;
            // Rejected requests are still recorded: with calls at t=0, 2, 4 and 6 the fourth is
            // dropped, and at t=16 the 0 entry expires but 2, 4, 6 and 16 remain, so that call is
            // dropped too.
            kamYeniGelen.RemoveAll(x => tn - x > 15f);
            kamYeniGelen.Add(tn);
            if (kamYeniGelen.Count > 3) return; // kalabalık birleştirme
        }
        // The waiting subject is replaced when there is none, when the new priority is equal or
        // higher, or when the old one has waited over 8 seconds.
        if (kamBekleyen == null || oncelik >= kamBekleyenOnc || Time.time - kamBekleyenT > 8f)
        {
            kamBekleyen = u;
            kamBekleyenOnc = oncelik;
            kamBekleyenT = Time.time;
        }
    }

    /// <summary>
    /// Starts a close-up on u, counts it and clears the waiting subject.
    /// </summary>
    private void KamYakin(Unit u, int onc)
    {
        kamPlan = 1;
        kamHedef = u;
        kamPlanBas = Time.time;
        OlcYakinSayisi++;
        kamBekleyen = null;
    }

    /// <summary>
    /// Starts the wide plan and stamps both its start and the plan start.
    /// </summary>
    private void KamGenel()
    {
        kamPlan = 0;
        kamHedef = null;
        kamGenelBas = Time.time;
        kamPlanBas = Time.time;
    }

    // plan mantığı: yakın plan en fazla 5 sn, genel planda bekleyen aday sırası
    private void KameraYonet(float dt)
    {
        float tn = Time.time;
        // Adds dt to the running total of whichever plan is active.
        if (kamPlan == 1) OlcYakinSure += dt; else OlcGenelSure += dt;

        // alan öngösterimi hesabı (her 0.5 sn): 16 birim içindeki en yakın 20 zombi
        if (tn >= kamYayilimT)
        {
            // Recomputed only every half second.
            kamYayilimT = tn + 0.5f;
            var mesafeler = new List<float>();
            for (int i = 0; i < units.Count; i++)
            {
                Unit u = units[i];
                if (u.dead || !u.isZombie) continue;
                float d = u.Dist(player);
                if (d < 16f) mesafeler.Add(d);
            }
            mesafeler.Sort();
            if (mesafeler.Count > 20) mesafeler.RemoveRange(20, mesafeler.Count - 20);
            // en yakın 20'nin %80'lik mesafesi
            float hedefR = mesafeler.Count == 0
                ? 0f
                : mesafeler[Mathf.Min(mesafeler.Count - 1, Mathf.FloorToInt(mesafeler.Count * 0.8f))];
            // Takes the distance at 80% through the nearest 20 zombies within 16 units; with 10 of
            // them that is index 8. A value of 12 gives (12-5)*0.45 = 3.15; anything below 5 gives
            // 0, and from about 12.8 it is capped at 3.5.
            kamGenelHedefEk = Mathf.Clamp((hedefR - 5f) * 0.45f, 0f, 3.5f);
        }
        // Eases toward the target independently of frame rate; at dt 1/60 it closes about 2% of
        // the gap per frame.
        kamGenelEk = Mathf.Lerp(kamGenelEk, kamGenelHedefEk, 1f - Mathf.Exp(-dt * 1.2f));

        if (kamPlan == 1) // yakın plan (en fazla 5 sn; hedef ölünce en geç 1 sn'de)
        {
            // && binds before ||: the close-up ends once the target is missing or dead and more
            // than 1 second has passed, or at 5 seconds in any case.
            if ((kamHedef == null || kamHedef.dead) && tn - kamPlanBas > 1f
                || tn - kamPlanBas >= 5f)
                KamGenel();
            // While in close-up the waiting subject is never promoted.
            return;
        }

        // genel plan: bekleyen aday ≥10 sn genel ve ≥5 sn plan sonra yakına
        if (kamBekleyen != null && (kamBekleyen.dead || tn - kamBekleyenT > 8f)) kamBekleyen = null;
        // A subject still waiting moves to close-up only after 10 seconds of wide plan and 5
        // seconds since the last plan change.
        if (kamBekleyen != null && tn - kamGenelBas >= 10f && tn - kamPlanBas >= 5f)
            KamYakin(kamBekleyen, kamBekleyenOnc);
    }

    // Bekleme süreli düğme: hazırken renkli, beklerken koyu taban ve dolan kap
    private static readonly Color CamKoyu = new Color(0.03f, 0.05f, 0.12f, 0.58f);
    /// <summary>
    /// Ready when cdLeft is zero or less. Otherwise the fill grows from the bottom: cdMax 10 and
    /// cdLeft 4 fill 60% of the height.
    /// </summary>
    private void Cool(Rect r, string name, string key, float cdLeft, float cdMax, Color col)
    {
        bool hazir = cdLeft <= 0;
        Golge(r, 0.4f);
        if (hazir)
        {
            Yuvar(r, Color.Lerp(col, Color.black, 0.4f), 24, null);                         // koyu taban
            Yuvar(r, Color.Lerp(col, Color.white, 0.15f), 24, Grad());                      // iç parlaklık
            Yuvar(new Rect(r.x + 6, r.y + 5, r.width - 12, r.height * 0.38f),
                  new Color(1f, 1f, 1f, 0.16f), 18, Grad());                                // üst %38 beyaz
        }
        else
        {
            Yuvar(r, CamKoyu, 24, null);                                                    // koyu lacivert taban
            float dolu = r.height * (1f - Mathf.Clamp01(cdLeft / cdMax));                   // kalan süreye göre dolu kısım
            // Fills of 10 px or less are not drawn; the corner radius is half the fill height,
            // capped at 24.
            if (dolu > 10f)
                Yuvar(new Rect(r.x, r.yMax - dolu, r.width, dolu),
                      new Color(col.r, col.g, col.b, 0.38f), Mathf.Min(24f, dolu * 0.5f), null); // ilerleyen kap
        }
        // Ready shows the name (size 15 if longer than 13 characters, else 20); waiting shows
        // seconds left at size 36.
        Lbl(new Rect(r.x, r.y + 12, r.width, 48), hazir ? name : cdLeft.ToString("0.0"),
            hazir ? (name.Length > 13 ? 15 : 20) : 36, Color.white, TextAnchor.MiddleCenter, true); // tek etiket
        // The shared style is set to 14 before measuring so the key pill fits the 14-size label,
        // with 20 px padding.
        st.fontSize = 14;
        float kw = st.CalcSize(new GUIContent(key)).x + 20;
        Yuvar(new Rect(r.x + r.width / 2f - kw / 2f, r.yMax - 38f, kw, 24), new Color(0f, 0f, 0f, 0.35f), 12, null);
        Lbl(new Rect(r.x, r.yMax - 38f, r.width, 24), key, 14, new Color(1f, 1f, 1f, 0.92f), TextAnchor.MiddleCenter, false);
    }
    // ---------- UI ----------
    void EndGUI()
    {
        // Restart keeps the current mode, checking the outbreak flag first, then TikTok, otherwise
        // the regular match with zombieMode.
        Fill(new Rect(0, 0, VW, 1080), new Color(0, 0, 0, 0.78f));
        float cx = VW / 2f;
        Lbl(new Rect(0, 250, VW, 120), endTitle, 96, endCol, TextAnchor.MiddleCenter, true);
        // Word wrap is on only for the end text and turned off again because st is shared by all
        // labels.
        st.wordWrap = true;
        Lbl(new Rect(cx - 400, 400, 800, 240), endText, 32, Color.white, TextAnchor.UpperCenter, true);
        st.wordWrap = false;
        if (Btn(new Rect(cx - 330, 700, 320, 96), "TEKRAR OYNA", new Color(0.8f, 0.2f, 0.13f), 32, true))
        {
            if (salgin) StartSalgin();
            else if (tiktok) StartTikTok();
            else StartMatch(zombieMode);
        }
        if (Btn(new Rect(cx + 10, 700, 320, 96), "GÜÇLENDİR / MENÜ", new Color(0.16f, 0.19f, 0.27f), 30, true))
            ShowMenu();
    }

    private static readonly Color Red = new Color(1f, 0.3f, 0.24f);
    private static readonly Color Blue = new Color(0.25f, 0.63f, 1f);
    private static readonly Color Gold = new Color(1f, 0.79f, 0.25f);

    // Dikey görünüm kamera ayarları
    public static float DikeyEgim = 30f, DikeyYan = -14f, DikeyYukseklik = 0.6f, DikeyUzak = 4.6f, DikeyFov = 70f;

    public static float IsitmaSure = -1f;

    /// <summary>
    /// Three portrait slots, matched by index to the three ring colors below.
    /// </summary>
    public static readonly Texture2D[] ZombiPortre = new Texture2D[3];
    static readonly Color[] PortreHalka = { new Color(1f, 0.78f, 0.3f), new Color(0.85f, 0.55f, 1f), new Color(1f, 0.35f, 0.3f) };

    static readonly Dictionary<string, Texture2D> dokular = new Dictionary<string, Texture2D>();

    /// <summary>
    /// SekmeRenk, SekmeAd and SekmeIkon are parallel four-entry arrays, one entry per tab.
    /// </summary>
    static readonly Color[] SekmeRenk =
    {
        KA.Hex("2a7fe6"), KA.Hex("f0801a"), KA.Hex("7d4fe0"), KA.Hex("13a59a")
    };
    static readonly string[] SekmeAd = { "ANA SAYFA", "EKİPMAN", "ROL BİLGİSİ", "GÖRÜNÜM" };
    static readonly string[] SekmeIkon = { "ev", "aski", "cubuk", "kisi" };

    static readonly Color Sari = new Color(1f, 0.82f, 0.2f);
    static readonly Color AcikSatir = new Color(0.95f, 0.97f, 1f, 0.96f);
    static readonly Color KoyuYazi = new Color(0.09f, 0.13f, 0.25f);
    static readonly Color GriYazi = new Color(0.36f, 0.42f, 0.56f);

    /// <summary>
    /// Parallel arrays: PencereMod holds the stored window mode and PencereYazi the label shown for
    /// the same index.
    /// </summary>
    static readonly string[] PencereMod = { "otomatik", "540x960", "720x1280", "1080x1920", "yatay" };
    static readonly string[] PencereYazi = { "Otomatik", "540x960", "720x1280", "1080x1920", "Yatay" };
}

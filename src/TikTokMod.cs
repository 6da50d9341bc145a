/*
 * Connects live-stream viewer events to the game through a Unity MonoBehaviour. A background task
 * holds a WebSocket to the server. It turns each message either into an Olay or into a server
 * message and puts it on a concurrent queue, and Tick drains both queues on the main thread. A
 * viewer's first comment makes them join as a named zombie. Each gift is looked up by id and by
 * name in tables that DestekleriYukle builds, and becomes a support, an ally, stun, rage, or a
 * tiered zombie spawned through Kuyruk and Dogur. Big effects and top banners wait in their own
 * timed queues so they play one after another. Basla must run before Tick or OnGUI do anything,
 * and OnGUI draws name tags, the top-damage panel, announcement rows and the connection strip from
 * the same state.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

/// TikTok canlı yayın hareketlerini oyuna bağlar.
/// Yorum → izleyici zombi olarak sahaya katılır.
/// Hediye → eşlemeye göre destek (can, yardımcı, şok, öfke) ya da güçlü zombi.
/// Her izleyici zombisi oyunda kafasında adıyla yürür.
public class TikTokMod : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance. Static members such as BeklemeEkrani and DevAnAcik read
    /// it and treat null as inactive.
    /// </summary>
    public static TikTokMod I;
    /// <summary>
    /// Event kinds built by Coz from the server's message types and by the test generators. Isle
    /// calls Spiker.Olay for Yorum, Hediye and Katildi, but only Yorum and Hediye go on to change
    /// the field.
    /// </summary>
    public enum Tur { Yorum, Takip, Paylasim, Hediye, Begeni, Katildi }

    /// Hediyeyle gelen destek türleri.
    public enum Destek
    {
        /// <summary>
        /// Order matters: DestekAd, DestekKarakter and DestekModel are indexed by (int)Destek, so a
        /// new member must be added at the same position in all three arrays. EylemCoz finds
        /// members by comparing Anahtar of their names, so renaming a member changes which action
        /// texts match it.
        /// </summary>
        Can, CanTam, Silah, Zirh, Basketbolcu, Sihirbaz, Palyaco, Sumo, Akrobat, Yardimci,
        Sok, Ofke
    }

    /// <summary>
    /// Display names indexed by (int)Destek. In this class only the ally entries reach
    /// g.MuttefikDogur.
    /// </summary>
    private static readonly string[] DestekAd = { "CAN +%25", "CAN TAM DOLU", "SİLAH GÜÇLENDİRME", "CAN SINIRI ARTTI",
                                                  "JONGLÖR", "SİHİRBAZ", "PALYAÇO", "GÜÇLÜ ADAM", "AKROBAT", "YARDIMCI",
                                                  "ŞOK", "ÖFKE" };
    /// <summary>
    /// Character ids searched in KA.Chars when an ally is spawned; null marks supports that are not
    /// allies. If no character has the id, DestekUygula heals 25% instead of spawning.
    /// </summary>
    private static readonly string[] DestekKarakter = { null, null, null, null, "basketbolcu", "sihirbaz", "palyaco", "sumo", "akrobat", null, null, null };
    private static readonly string[] DestekModel = { null, null, null, null, "yardim_jonglor", "yardim_sihirbaz", "yardim_palyaco", "yardim_gucluadam", "yardim_akrobat", null, null, null };
    /// <summary>
    /// Rotation used when a gift maps to the generic Yardimci support. Sumo is not in it, so Güçlü
    /// Adam comes only from a direct mapping.
    /// </summary>
    private static readonly Destek[] YardimciSira = { Destek.Basketbolcu, Destek.Sihirbaz, Destek.Palyaco, Destek.Akrobat };
    /// <summary>
    /// Fallback rows of (gift name, action text), used only when neither the server nor the
    /// settings supply a mapping. English and Turkish names are both listed because Anahtar strips
    /// case and Turkish letters but does not translate.
    /// </summary>
    private static readonly string[,] DestekVarsayilan =
    {
        { "Rose", "PamukSekerci" }, { "Gül", "PamukSekerci" }, { "Finger Heart", "Can" }, { "Parmak Kalp", "Can" },
        { "Doughnut", "Yardimci" }, { "Donut", "Yardimci" }, { "Hat and Mustache", "PelusAyi" }, { "Şapka ve Bıyık", "PelusAyi" },
        { "Confetti", "Sok" }, { "Konfeti", "Sok" }, { "Corgi", "Ofke" }, { "Swan", "GucluAdam" }, { "Kuğu", "GucluAdam" },
        { "Money Gun", "GucluAdam" }, { "Para Tabancası", "GucluAdam" }, { "Galaxy", "DevMakinist" }, { "Galaksi", "DevMakinist" }
    };
    /// <summary>
    /// Monotonic clock started when the class loads. Saat reads it and Olay stamps its creation
    /// time with it, so the socket thread and the main thread share one time base for delay
    /// statistics.
    /// </summary>
    private static readonly System.Diagnostics.Stopwatch saat = System.Diagnostics.Stopwatch.StartNew();
    /// <summary>
    /// Demo viewer names. SahteOlay uses the chosen index for the name and also for the demo
    /// picture address, so the index modulo 3 decides whether the fake photo arrives fast, late or
    /// never.
    /// </summary>
    private static readonly string[] SahteAd = { "kirmizi_balon", "zombi_avcisi_42", "pamuk_seker_99", "atlikarinca_krali", "gece_lunaparki",
                                                 "dev_zombi_hayrani", "korkusuz_tavsan", "patlamis_misir_7", "lobut_ustasi", "palyaco_avcisi",
                                                 "dondurma_canavari", "sihirli_sapka_3", "ziplayan_kafa", "elma_sekeri_00", "cadir_bekcisi",
                                                 "konfeti_firtinasi", "demir_eldiven_88", "gece_bekcisi_zz", "pelus_ayi_avcisi", "dalga_kiran_5" };
    private static readonly string[] Yonerge = { "Yorum: katıl" };
    /// <summary>
    /// SahteOlay picks by index ranges: 0–2 are cheap gifts, 3–6 mid gifts and 7–9 big gifts, so
    /// entries must keep that order.
    /// </summary>
    private static readonly string[] SahteHediye = { "Gül", "TikTok", "Dondurma", "Şapka", "Kalp", "Kahve", "Mikrofon", "Aslan", "Evren", "Roket" };
    /// <summary>
    /// Names chosen to hit rows of DestekVarsayilan. Under a different mapping they can fall to the
    /// unknown-gift action instead.
    /// </summary>
    private static readonly string[] SahteDestek = { "Parmak Kalp", "Donut", "Konfeti", "Corgi", "Kuğu", "Para Tabancası", "Şapka ve Bıyık" };
    private static readonly int[] SahteJeton = { 1, 1, 5, 1, 30, 10, 99, 29999, 34999, 20000 };

    /// Yardımcı rolleri sırayla dağıtılır.
    private int yardimciNo;

    /// Şok: sahadaki zombiler uyur. Öfke: zombiler hızlanır.
    public const float SokSure = 4f;
    /// <summary>
    /// Bosses get this shorter stun instead of SokSure.
    /// </summary>
    public const float SokSureDev = 2f;
    /// <summary>
    /// OfkeSure is added to OfkeKalan for each rage gift, and OfkeUygula caps the total at 16
    /// seconds.
    /// </summary>
    public const float OfkeSure = 8f, OfkeHasar = 1.5f;
    /// Yardımcılar 1 dk, Güçlü Adam 1.5 dk kalır.
    public const float GucluAdamSure = 90f;
    /// <summary>
    /// Cap on simultaneous allies. When it is reached, DestekUygula removes the ally with the least
    /// time left before spawning a new one.
    /// </summary>
    public const int MaksMuttefik = 4;
    public const float MuttefikSure = 60f;
    public const int MaksZombi = 45;
    /// <summary>
    /// Screen-fraction margins used to place banners and panels. On a 1080-pixel-wide screen,
    /// GuvenSol and GuvenSag give a strip from about x=97 to x=950.
    /// </summary>
    public const float GuvenUst = 0.15f, GuvenAlt = 0.66f, GuvenSol = 0.09f, GuvenSag = 0.88f;
    /// <summary>
    /// Number of zombies tagged by distance. Bosses and zombies younger than 6 s are tagged even
    /// beyond this count.
    /// </summary>
    public const int EtiketSiniri = 12;
    /// <summary>
    /// Seconds of rage left, counted down in BuyukSiraTick. A stun sets it to zero, and so do Basla
    /// and Bitir.
    /// </summary>
    public static float OfkeKalan;
    /// Aksiyon kuyruğu: etkiler art arda saniyede tüm ekranı sarsmasın, sıraya girsin.
    private readonly Queue<(Action f, float ara)> buyukSira = new Queue<(Action f, float ara)>();
    /// <summary>
    /// Time.time before which the next big action may not start. It is set from each action's gap
    /// when that action is dequeued.
    /// </summary>
    private float buyukT;
    /// <summary>
    /// Counters of stuns and rages applied, kept only for statistics.
    /// </summary>
    public static int OlcSok, OlcOfke;
    /// <summary>
    /// Pulse timer that lets rage and stun rings appear every 0.45 s instead of every frame.
    /// </summary>
    private float halkaT;
    /// <summary>
    /// Seconds of stun visuals left. The stun itself lives in each unit's stun field.
    /// </summary>
    private float sokKalan;
    public static int OlcIsik;

    /// <summary>
    /// Last gift mapping received from the server. While sunucuEslemeVar is true, DestekleriYukle
    /// uses it and ignores local settings.
    /// </summary>
    private JAksiyon[] sunucuHediyeler;
    private string sunucuBilinmeyen;
    private bool sunucuEslemeVar;
    /// <summary>
    /// Game passed to Basla. Most methods assume it is set; Tick and OnGUI return early while it is
    /// null.
    /// </summary>
    private Game g;

    /// <summary>
    /// Number of big actions still waiting, including queued stuns, rages and big gift zombies.
    /// </summary>
    public int BuyukSiraSayisi { get { return buyukSira.Count; } }

    /// Sıradaki büyük etki; olayın zamanı işlenirken geri yüklenir.
    private void BuyukEylem(Action f, float ara)
    {
        // Captures the time of the event being handled now. The queued action runs frames later
        // but still reports the original event time to Kuyruk and Dogur for delay statistics, and
        // the finally block restores the previous value even if the action throws.
        double olayT = islenenOlayT;
        buyukSira.Enqueue((() => { double onceki = islenenOlayT; islenenOlayT = olayT; try { f(); } finally { islenenOlayT = onceki; } }, ara));
    }
    /// <summary>
    /// Runs once per Tick. It counts down stun and rage, draws their effects, then starts at most
    /// one queued big action if its gap has passed. A failing action is logged and skipped so the
    /// queue keeps moving.
    /// </summary>
    private void BuyukSiraTick()
    {
        if (sokKalan > 0f) sokKalan -= Time.deltaTime;
        // The timer resets to 0.45 s each time it fires, so rings pulse about twice a second.
        bool halkayaGelsin = (halkaT -= Time.deltaTime) <= 0f;
        if (halkayaGelsin) halkaT = 0.45f;
        if (OfkeKalan > 0f)
        {
            OfkeKalan -= Time.deltaTime;
            // Kızan birimlerin üzerinde kıvılcım ve kırmızı halka.
            int n = 0;
            foreach (var u in g.units)
                if (u.isZombie && !u.dead)
                {
                    // Rage works by holding each live zombie's bufSpd at no less than 0.3 on every
                    // frame while it lasts.
                    u.bufSpd = Mathf.Max(u.bufSpd, 0.3f);
                    // A chance of deltaTime × 3 per frame gives about three sparks per second per
                    // zombie, whatever the frame rate.
                    if (UnityEngine.Random.value < Time.deltaTime * 3f)
                        Fx.I.Spark(new Vector3(u.x, 1.9f, u.z), new Color(1f, 0.25f, 0.2f));
                    // n only advances on pulse frames, so each pulse draws at most 30 rings.
                    if (halkayaGelsin && n++ < 30) Fx.I.Ring(new Vector3(u.x, 0.08f, u.z), u.boss ? 2f : 1f, new Color(1f, 0.2f, 0.15f), 0.4f);
                }
            if (OfkeKalan <= 0f) OfkeKalan = 0f;
        }
        else if (sokKalan > 0f && halkayaGelsin)
        {
            // Yavaş halka; uyuyan zombilerin ilk 30'u.
            int n = 0;
            foreach (var u in g.units)
                if (u.isZombie && !u.dead && u.stun > 0f && n++ < 30) Fx.I.Ring(new Vector3(u.x, 0.08f, u.z), u.boss ? 2f : 1f, new Color(0.45f, 0.85f, 1f), 0.4f);
        }
        // Only one big action starts per frame, and the next waits for the gap set by the previous
        // one. A stun (2.5 s) followed by a Dev Makinist starts the Makinist 2.5 s later, and the
        // Makinist then holds the queue for 4 s.
        if (buyukSira.Count == 0 || Time.time < buyukT) return;
        var e = buyukSira.Dequeue();
        buyukT = Time.time + e.ara;
        try { e.f(); } catch (Exception ex) { Debug.LogException(ex); }
    }

    /// Hediye geldi anı: izleyicinin zombisi/müttefiki üstünde kısa ışık patlaması.
    private void HediyeIsigi(Izleyici iz)
    {
        if (iz == null || Fx.I == null) return;
        // Zombies are searched before allies, and the method returns after the first live match,
        // so a viewer with several units gets a single flash.
        foreach (var k in zombiSahibi)
        {
            Unit u = k.Key;
            if (k.Value == iz && u != null && !u.dead)
            {
                // Bosses are taller, so the burst sits at three quarters of 5 units instead of
                // 2.2.
                float ustY = u.boss ? 5f : 2.2f;
                Color c = new Color(1f, 0.9f, 0.55f);
                Fx.I.Burst(new Vector3(u.x, ustY * 0.75f, u.z), c, 14, 3f);
                Fx.I.Ring(new Vector3(u.x, 0.08f, u.z), u.boss ? 1.8f : 0.9f, c, 0.5f);
                OlcIsik++;
                return;
            }
        }
        foreach (var k in muttefikler)
        {
            Unit u = k.Key;
            if (k.Value.iz == iz && u != null && !u.dead)
            {
                Color c = new Color(0.5f, 1f, 0.7f);
                Fx.I.Burst(new Vector3(u.x, 1.6f, u.z), c, 14, 3f);
                Fx.I.Ring(new Vector3(u.x, 0.08f, u.z), 0.9f, c, 0.5f);
                OlcIsik++;
                return;
            }
        }
    }

    /// <summary>
    /// Runs from the big-action queue. Each live zombie gets a stun of at least SokSure (SokSureDev
    /// for bosses) and a zero speed buff. Max keeps the longer of the old and new stun, so a gift
    /// never shortens a stun already running.
    /// </summary>
    private void SokUygula(Izleyici iz, int adet, string hediye)
    {
        OlcSok++;
        sokKalan = SokSure;
        OfkeKalan = 0f; // iki renk aynı anda değiştirmesin
        AnBaslat(At(iz.ad) + " → ŞOK!", new Color(0.02f, 0.07f, 0.13f), new Color(0.45f, 0.85f, 1f), new Color(0.75f, 0.95f, 1f), 2f);
        // Sahadaki tüm zombiler uyur; ilk 25'inin üstünde kıvılcım.
        int n = 0;
        foreach (var u in g.units)
            if (u.isZombie && !u.dead)
            {
                // Setting bufSpd to zero also cancels the per-frame rage floor, together with
                // OfkeKalan being cleared above.
                u.stun = Mathf.Max(u.stun, u.boss ? SokSureDev : SokSure);
                u.bufSpd = 0f;
                n++;
                if (n <= 25) Fx.I.Spark(new Vector3(u.x, 2.1f, u.z), new Color(0.5f, 0.9f, 1f));
            }
        Vector3 m = new Vector3(g.player.x, 0.3f, g.player.z);
        Fx.I.Ring(m, 3f, new Color(0.5f, 0.9f, 1f), 0.5f);
        Fx.I.Ring(m, 7f, new Color(0.5f, 0.9f, 1f), 0.7f);
        Fx.I.Ring(m, 11f, new Color(0.7f, 0.95f, 1f), 0.9f);
        Fx.I.Burst(m + Vector3.up, new Color(0.6f, 0.95f, 1f), 50, 10f);
        g.shake = Mathf.Max(g.shake, 0.8f);
        // When Ses.YeniUI returns false, Ses.Arayuz plays a fallback sound.
        if (!Ses.YeniUI("can_siniri", 0.7f)) Ses.Arayuz("dalga", 0.6f);
        Spiker.Soyle("sok");
        g.KameraIstek(g.player, 3);
        HediyeDuyuru(iz, adet, hediye, "Şok", new Color(0.5f, 0.9f, 1f));
    }

    /// <summary>
    /// Adds OfkeSure to the remaining rage, capped at 16 s: 5 s left becomes 13 s, and 12 s left
    /// becomes 16 s, not 20. The speed effect itself is applied frame by frame in BuyukSiraTick.
    /// </summary>
    private void OfkeUygula(Izleyici iz, int adet, string hediye)
    {
        OlcOfke++;
        // Süre üst üste gelirse birikir (en çok 16 sn).
        OfkeKalan = Mathf.Min(16f, Mathf.Max(0f, OfkeKalan) + OfkeSure);
        AnBaslat(At(iz.ad) + " → ÖFKE!", new Color(0.14f, 0.02f, 0.02f), new Color(1f, 0.2f, 0.15f), new Color(1f, 0.55f, 0.45f), 2f);
        int n = 0;
        foreach (var u in g.units)
            if (u.isZombie && !u.dead)
            {
                if (n++ < 25) Fx.I.Burst(new Vector3(u.x, 1.6f, u.z), new Color(1f, 0.25f, 0.2f), 8, 4f);
            }
        g.shake = Mathf.Max(g.shake, 0.7f);
        if (!Ses.YeniUI("dev_gelis", 0.55f)) Ses.Arayuz("dalga", 0.6f);
        Spiker.Soyle("ofke");
        HediyeDuyuru(iz, adet, hediye, "Öfke", new Color(1f, 0.3f, 0.25f));
    }

    /// <summary>
    /// aktif gates Tick and OnGUI, otomatik makes Tick generate fake events, and demo is set by
    /// Basla to skip the server connection.
    /// </summary>
    public bool aktif, otomatik, demo;
    private int begeniSay;
    /// <summary>
    /// otoT counts down to the next automatic fake event, isimsizT to the next unnamed spawn, and
    /// isimsizYenile to the next random redraw of isimsizHedef.
    /// </summary>
    private float otoT, isimsizT, isimsizYenile;
    /// <summary>
    /// Per-game counts reset in Basla: ZombiOldu raises yayinciOldurme and YayinciOldu raises
    /// yayinciOlum.
    /// </summary>
    public int yayinciOldurme, yayinciOlum;
    /// <summary>
    /// Cancels the connection loop. It is replaced on every Baglan and cancelled by Bitir and when
    /// a demo starts.
    /// </summary>
    private CancellationTokenSource iptal;
    /// <summary>
    /// Written by the socket task and read by HazirGonder on the main thread, hence volatile. It is
    /// null while no connection is open.
    /// </summary>
    private volatile ClientWebSocket aktifWs;
    /// <summary>
    /// Generic reconnect text. The 4001 branch compares against it so that this text is never shown
    /// as the reason for a rejected code.
    /// </summary>
    private const string sonBaglantiYazi = "Bağlantı koptu, yeniden deneniyor…";
    private int seritRenk;
    /// <summary>
    /// Seconds the green strip still shows; SeritCiz also uses it for the fade.
    /// </summary>
    private float seritT;
    /// <summary>
    /// Set from the server's lisans message. While true, the waiting screen is skipped and the
    /// strip shows the DEMO mark.
    /// </summary>
    public bool sunucuDemo;

    /// <summary>
    /// Next Time.time at which KatilanDonus scans, so the scan runs once per second.
    /// </summary>
    private float donusKontrolT;
    /// <summary>
    /// Latch so that can_az and geri_donus are each sent once per crossing. It is set below 25%
    /// health and cleared above 60%; the gap keeps it from flickering around one threshold.
    /// </summary>
    private bool canAzOldu;
    /// <summary>
    /// OlcKuyruk counts spawn requests through Kuyruk; OlcKaybolan counts zombies YerAc removed to
    /// make room.
    /// </summary>
    public static int OlcKuyruk, OlcKaybolan;
    /// <summary>
    /// Seconds left on the top banner. While it is above zero, queued banners wait and announcement
    /// rows are hidden and stop ageing.
    /// </summary>
    private float devAnT;
    public static int OlcDevAn, OlcSerit;
    /// <summary>
    /// Colours and text of the banner on screen, copied from the arguments by AnGoster.
    /// </summary>
    private string devAnYazi = "";
    private Color anZemin = new Color(0.12f, 0.02f, 0.03f);
    private Color anCizgi = new Color(1f, 0.3f, 0.25f);
    private Color anYazi = new Color(1f, 0.86f, 0.3f);
    /// Özel anonslar sırayla gösterilir.
    private readonly Queue<(string yazi, Color zemin, Color cizgi, Color renk, float sure)> anSira = new Queue<(string yazi, Color zemin, Color cizgi, Color renk, float sure)>();
    /// <summary>
    /// Full duration of the current banner. DevAnCiz subtracts devAnT from it to get elapsed time
    /// for the fade and pop.
    /// </summary>
    private float anSure = 2f;
    /// Destek hediyeleri kapalıysa deneme olaylarında destek gelmez.
    public static bool DestekSiz;

    /// <summary>
    /// Shared textures created on first use and then reused: a 1×1 white pixel for boxes and a
    /// 64×64 soft disc.
    /// </summary>
    private static Texture2D beyaz, daire;
    /// Ortak yazı stili; bir kez kurulur.
    private static GUIStyle yazi;
    /// Son hediye gönderen (teşekkür için).
    private Izleyici sonDestekci;
    /// Ad etiketi gösterilen zombiler; 0.3 sn'de bir seçilir.
    private readonly HashSet<Unit> etiketli = new HashSet<Unit>();
    /// <summary>
    /// Tagged zombies in priority order. OnGUI draws them in this order so that higher-priority
    /// tags claim screen space first.
    /// </summary>
    private readonly List<Unit> etiketSira = new List<Unit>();
    /// <summary>
    /// Rectangles already taken by tags in the current frame, used to skip overlapping tags.
    /// </summary>
    private readonly List<Rect> etiketAlan = new List<Rect>();
    /// <summary>
    /// Next unscaled time at which tag selection is recomputed.
    /// </summary>
    private float etiketSecT;

    /// <summary>
    /// Filled by the socket task and the fake-event methods. Tick drains it on the main thread, up
    /// to 40 events per frame.
    /// </summary>
    private readonly ConcurrentQueue<Olay> gelen = new ConcurrentQueue<Olay>();

    /// En çok vuranlar ve olay panellerinin ekrandaki alanı.
    public static Rect SkorPanelEkran, OlayPanelEkran;
    /// Tanıtım çekiminde bilgi kutusu gösterilmez.
    public static bool TanitimCekimi;
    /// <summary>
    /// Seconds left for the greeting bubble and for the info line.
    /// </summary>
    private float balonT, bilgiT;
    /// Yayıncı paneli kapalı mı; kayıtlı ayardan bir kez okunur.
    private bool panelGizli;
    /// <summary>
    /// Makes the PlayerPrefs read in PanelTuslari happen only once.
    /// </summary>
    private bool panelYuklendi;

    /// <summary>
    /// Viewers keyed by user id. Nothing in this class removes entries, so viewers and their photos
    /// carry over between games and Basla only zeroes their counters.
    /// </summary>
    private readonly Dictionary<string, Izleyici> izleyiciler = new Dictionary<string, Izleyici>();
    /// <summary>
    /// Zombie-to-owner map. An entry is removed when ZombiOldu reports the zombie or when Tick
    /// finds it dead.
    /// </summary>
    private readonly Dictionary<Unit, Izleyici> zombiSahibi = new Dictionary<Unit, Izleyici>();
    /// <summary>
    /// Owned zombies spawned as the viewer's own kind-0 zombie, whether on joining or on returning.
    /// Only these credit damage in Hasar and schedule a return after death.
    /// </summary>
    private readonly HashSet<Unit> sayilanZombi = new HashSet<Unit>();
    /// <summary>
    /// Name-keyed tables hold Anahtar forms of gift names, and Id-keyed ones hold raw gift ids.
    /// EslemeEkle fills them: destekler map to supports, kademe to zombie tiers, zombi force a
    /// plain gift zombie, and yok ignore the gift.
    /// </summary>
    private readonly Dictionary<string, Destek> destekler = new Dictionary<string, Destek>();
    /// Takım arkadaşları en çok 4; fazlası gelince en az kalanı geri alınır.
    private readonly Dictionary<Unit, Muttefik> muttefikler = new Dictionary<Unit, Muttefik>();
    private readonly Dictionary<string, Destek> desteklerId = new Dictionary<string, Destek>();
    private readonly Dictionary<string, int> kademeAd = new Dictionary<string, int>();
    private readonly Dictionary<string, int> kademeId = new Dictionary<string, int>();
    private readonly HashSet<string> zombiAd = new HashSet<string>();
    private readonly HashSet<string> zombiId = new HashSet<string>();
    private readonly HashSet<string> yokAd = new HashSet<string>();
    private readonly HashSet<string> yokId = new HashSet<string>();
    /// <summary>
    /// Pairs of (key, Destek name) for every support mapping, returned as-is by EtkinEsleme.
    /// </summary>
    private readonly List<(string, string)> etkinEsleme = new List<(string, string)>();

    /// Eşlenmemiş hediyenin eylemi.
    private string bilinmeyen = "Zombi";
    /// Yayıncıya gösterilen eşleme tablosu.
    private readonly List<(string, string)> tablo = new List<(string, string)>();

    /// <summary>
    /// Creation time of the event being processed, or -1 when no event caused the spawn. Dogur only
    /// records delay statistics for non-negative times.
    /// </summary>
    private double islenenOlayT = -1d;
    /// <summary>
    /// Finished round photos keyed by address.
    /// </summary>
    private readonly Dictionary<string, Texture2D> fotoOnbellek = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Viewers waiting on an address whose download is already running, so one download serves all
    /// of them.
    /// </summary>
    private readonly Dictionary<string, List<Izleyici>> fotoBekleyen = new Dictionary<string, List<Izleyici>>();
    /// <summary>
    /// Announcement rows, newest first, at most 4. hediye is non-null only for gift rows, whose
    /// text OnGUI splits on the U+0001 separator.
    /// </summary>
    private readonly List<(string yazi, Color renk, float sure, Texture2D foto, string hediye)> duyurular = new List<(string yazi, Color renk, float sure, Texture2D foto, string hediye)>();
    public string durum = "bağlı değil";
    public string yayinciAd = "";
    /// <summary>
    /// Current target of unnamed zombies, redrawn every 20 s from the balance settings.
    /// </summary>
    private int isimsizHedef = 5;
    /// <summary>
    /// Non-event server messages plus locally built status messages. SunucuMesajlari drains up to
    /// 20 per Tick.
    /// </summary>
    private readonly ConcurrentQueue<JMesaj> sunucuMesaj = new ConcurrentQueue<JMesaj>();
    /// <summary>
    /// Last status text from the server, written on the socket thread and used as the reason when
    /// the server closes with 4001.
    /// </summary>
    private volatile string sonDurumYazi = "";
    private string seritYazi = "";
    /// <summary>
    /// Starts far in the past so the first crowd line is not held back.
    /// </summary>
    private float sonKalabalikAnons = -999f;
    /// <summary>
    /// Event-spawned zombies waiting to enter the camera view, with their event time. GorunmeOlc
    /// records the delay or drops them after 30 s.
    /// </summary>
    private readonly Dictionary<Unit, double> gorunmeBekleyen = new Dictionary<Unit, double>();
    /// <summary>
    /// Opacity multiplier used by A, Kutu, Yaz and YazKontur. OnGUI lowers it for tags under panels
    /// and resets it to 1 after each group.
    /// </summary>
    private float alfa = 1f;
    /// <summary>
    /// Up to 8 recent commenters or joiners, newest first; key 1 greets index 0.
    /// </summary>
    private readonly List<Izleyici> sonGelenler = new List<Izleyici>();
    /// <summary>
    /// Last greeting or thanks time per person, keyed by an s: or t: prefix plus the user id.
    /// </summary>
    private readonly Dictionary<string, float> sonKisi = new Dictionary<string, float>();
    /// <summary>
    /// Times of effects within the last minute, used for Efekt's 4-per-minute limit.
    /// </summary>
    private readonly List<float> efektDakika = new List<float>();
    private float sonEfekt = -99f;
    private string balon = "";
    private string bilgi = "";

    /// <summary>
    /// Spawn time per zombie, used for lifetime statistics, for newness in tag selection and for
    /// the eviction order in YerAc.
    /// </summary>
    private readonly Dictionary<Unit, float> dogum = new Dictionary<Unit, float>();
    /// <summary>
    /// Category text per zombie, used for statistics, the kill cause and the eviction rank in
    /// YerAc.
    /// </summary>
    private readonly Dictionary<Unit, string> kategori = new Dictionary<Unit, string>();
    /// <summary>
    /// Time of the first hit per tracked zombie. ZombiOldu uses it to add first-hit-to-death time.
    /// </summary>
    private readonly Dictionary<Unit, float> ilkVurus = new Dictionary<Unit, float>();
    /// <summary>
    /// Summary of where the gift mapping came from, rebuilt in SunucuAyarlari.
    /// </summary>
    public static string OlcAyarlar = "yerel";
    /// <summary>
    /// Seconds from event to spawn, and from event to first appearance on screen.
    /// </summary>
    public static readonly List<float> CikisOlcum = new List<float>(), GorunmeOlcum = new List<float>();
    /// Kategori → (adet, toplam yaşam) veya (adet, toplam doğumdan-ilk-vuruşa süresi).
    public static readonly Dictionary<string, (int n, float t)> YasamOlcum = new Dictionary<string, (int, float)>(), CatismaOlcum = new Dictionary<string, (int, float)>();
    /// <summary>
    /// Streamer deaths counted per killer category.
    /// </summary>
    public static readonly Dictionary<string, int> OlumNedeni = new Dictionary<string, int>();

    /// Hediye/eylem adlarını karşılaştırmak için sadeleştirir:
    /// Türkçe harfler düz harfe çevrilir, küçük harfe iner, yalnız harf ve rakam kalır.
    public static string Anahtar(string s)
    {
        // Null or empty input gives an empty key, which EylemCoz reads as invalid and EslemeEkle
        // as no name.
        if (string.IsNullOrEmpty(s)) return "";
        StringBuilder sb = new StringBuilder();
        foreach (char c in s)
        {
            // Works letter by letter. "Şapka ve Bıyık" becomes "sapkavebiyik" (spaces dropped,
            // Ş→s, ı→i), and "Para Tabancası" becomes "paratabancasi".
            char ch = c == 'I' || c == 'İ' || c == 'ı' ? 'i' : c == 'Ş' || c == 'ş' ? 's' :
                      c == 'Ğ' || c == 'ğ' ? 'g' : c == 'Ü' || c == 'ü' ? 'u' : c == 'Ö' || c == 'ö' ? 'o' :
                      c == 'Ç' || c == 'ç' ? 'c' : c;
            // Punctuation and spaces are dropped, so "Hand Hearts" and "hand-hearts" give the same
            // key.
            if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
        }
        return sb.ToString();
    }

    /// Yayıncıya gösterilen tablo: gizlenen hediyeler çıkarılır.
    public List<(string, string)> TabloOgeleri()
    {
        // Builds a new list on each call, leaving the stored table untouched.
        var liste = new List<(string, string)>();
        foreach (var s in tablo)
            if (!TablodaGizli(s.Item1)) liste.Add(s);
        // Eşlenmemiş hediye zombi oluyorsa rehberdeki örnek hediyeler tabloya eklenir.
        if (EylemCoz(bilinmeyen, out _, out _) == 1)
        {
            // Reached only when the unknown-gift action resolves to a plain zombie (result 1).
            // Example gifts from the settings are then shown as zombie rows unless they already
            // have a mapping: the small one first and the big one last.
            var v = Ayarlar.V;
            if (!string.IsNullOrEmpty(v.rehberOrnekKucuk))
            {
                string a = Anahtar(v.rehberOrnekKucuk);
                if (!Eslenmis(a)) liste.Insert(0, (a, "Zombi ol"));
            }
            if (!string.IsNullOrEmpty(v.rehberOrnekBuyuk))
            {
                string a = Anahtar(v.rehberOrnekBuyuk);
                if (!Eslenmis(a)) liste.Add((a, "Dev zombi"));
            }
        }
        return liste;
    }
    /// Ayarlarda gizlenenler ile adında para sözcüğü geçen hediyeler tabloda gösterilmez.
    public static bool TablodaGizli(string anahtar)
    {
        if (string.IsNullOrEmpty(anahtar)) return false;
        // Hidden names from the settings are compared after Anahtar, so differences in case or
        // Turkish letters do not matter.
        foreach (string g in Ayarlar.V.tablodaGizli ?? new string[0])
            if (Anahtar(g) == anahtar) return true;
        // Substring match on the key, so any gift whose key contains one of these words, such as
        // "moneygun", is hidden.
        foreach (string k in new[] { "money", "cash", "coin", "dollar", "para" })
            if (anahtar.Contains(k)) return true;
        return false;
    }

    /// <summary>
    /// True when the key is in any name-keyed table; id tables are not consulted.
    /// </summary>
    private bool Eslenmis(string a) => destekler.ContainsKey(a) || kademeAd.ContainsKey(a) || zombiAd.Contains(a) || yokAd.Contains(a);

    /// Tabloda eylemin görünen adı.
    private static string TabloYazisi(int t, Destek d, int k)
    {
        // t is an EylemCoz result. Tier 4 shows as Dev zombi, tier 5 as Ayı ol, and any other tier
        // as a zombie row.
        if (t == 1) return "Zombi ol";
        if (t == 2) return k == 4 ? "Dev zombi" : k == 5 ? "Ayı ol" : "Zombi ol";
        return d switch
        {
            Destek.Can => "Can",
            Destek.CanTam => "Tam can",
            Destek.Silah => "Silah",
            Destek.Zirh => "Zırh",
            Destek.Basketbolcu => "Jonglör",
            Destek.Sihirbaz => "Sihirbaz",
            Destek.Palyaco => "Palyaço",
            Destek.Sumo => "Güçlü Adam",
            Destek.Akrobat => "Akrobat",
            Destek.Yardimci => "Yardımcı",
            Destek.Sok => "Şok",
            Destek.Ofke => "Öfke",
            _ => "",
        };
    }

    /// Destek eşlemeleri (hediye anahtarı, destek).
    public List<(string, string)> EtkinEsleme() => etkinEsleme;

    /// Yayıncının eşlemesindeki tek bir eylem metnini çözer.
    /// 0: destek, 1: zombi ol, 2: kademe, 3: hiçbir şey, -1: geçersiz.
    private static int EylemCoz(string eylem, out Destek d, out int k)
    {
        // Outputs get defaults first, so callers can read them even when the result is neither 0
        // nor 2.
        d = Destek.Can;
        k = 0;
        string a = Anahtar(eylem);
        if (a.Length == 0) return -1;
        // Several spellings lead to each result. "Peluş Ayı" keys to "pelusayi" and gives tier 5;
        // "Dev Makinist" gives tier 4.
        if (a == "zombi" || a == "saldiri") return 1;
        if (a == "yok" || a == "hic") return 3;
        if (a == "pamuksekerci" || a == "sekerci" || a == "kucukzombi") { k = 2; return 2; }
        if (a == "pelusayi" || a == "ayi" || a == "buyukzombi") { k = 5; return 2; }
        if (a == "devmakinist" || a == "boss" || a == "devzombi") { k = 4; return 2; }
        // Two display names differ from the enum names and are rewritten before the enum scan:
        // "Güçlü Adam" → "gucluadam" → "sumo" → Destek.Sumo.
        if (a == "jonglor") a = "basketbolcu";
        else if (a == "gucluadam") a = "sumo";
        // Other texts match a Destek member by key, for example "Şok" → "sok" → Destek.Sok.
        // Anything else returns -1, which EslemeEkle adds to no table.
        foreach (Destek m in Enum.GetValues(typeof(Destek)))
            if (Anahtar(m.ToString()) == a) { d = m; return 0; }
        return -1;
    }

    /// Aynı hediyeyi (ad veya kimlik; ikisi de verilirse ikisi de dinlenir) bir eyleme bağlar.
    private void EslemeEkle(string ad, string id, string eylem)
    {
        // The action is resolved once and applied to both keys.
        int sonuc = EylemCoz(eylem, out Destek d, out int k);
        string a = Anahtar(ad);
        // Boş, "null" ve "0" kimlikler yok sayılır.
        string id2 = string.IsNullOrEmpty(id) || id == "null" || id == "0" ? "" : id.Trim();
        // id2 counts an empty id, the string "null" (which JsonDuzelt produces from a JSON null)
        // and "0" as absent. With neither a name nor an id, the row is ignored. A key of
        // "handhearts" also adds the singular "Hand Heart" with the same action through one
        // recursive call.
        if (a.Length == 0 && id2.Length == 0) return;
        // "Hand Hearts" eşlemesi tekil "Hand Heart" için de geçerli.
        if (a == "handhearts") EslemeEkle("Hand Heart", null, eylem);
        // Only named mappings to a support, zombie or tier reach the streamer's table; "yok" and
        // invalid actions do not.
        if (a.Length > 0 && sonuc >= 0 && sonuc <= 2)
            tablo.Add((a, TabloYazisi(sonuc, d, k)));
        // Dictionary tables overwrite an earlier mapping for the same key, while set tables just
        // add it. A key can therefore sit in several tables, and Isle's lookup order decides which
        // one wins.
        switch (sonuc)
        {
            case 0:
                if (a.Length > 0) destekler[a] = d;
                if (id2.Length > 0) desteklerId[id2] = d;
                if (a.Length > 0) etkinEsleme.Add((a, d.ToString()));
                break;
            case 1:
                if (a.Length > 0) zombiAd.Add(a);
                if (id2.Length > 0) zombiId.Add(id2);
                break;
            case 2:
                if (a.Length > 0) kademeAd[a] = k;
                if (id2.Length > 0) kademeId[id2] = k;
                break;
            case 3:
                if (a.Length > 0) yokAd.Add(a);
                if (id2.Length > 0) yokId.Add(id2);
                break;
        }
    }

    private void DestekleriYukle()
    {
        // Every table is cleared first, so a reload fully replaces the previous mapping.
        destekler.Clear(); desteklerId.Clear(); kademeAd.Clear(); kademeId.Clear();
        zombiAd.Clear(); zombiId.Clear(); yokAd.Clear(); yokId.Clear(); etkinEsleme.Clear();
        tablo.Clear();
        // Starts from the local unknown-gift action, or "Zombi" if none is set.
        bilinmeyen = string.IsNullOrEmpty(Ayarlar.V.bilinmeyenHediye) ? "Zombi" : Ayarlar.V.bilinmeyenHediye;
        // A server mapping wins over everything local, even when its list is empty.
        if (sunucuEslemeVar)
        {
            if (sunucuHediyeler != null)
                foreach (var h in sunucuHediyeler) if (h != null) EslemeEkle(h.hediye, h.hediyeId, h.aksiyon);
            // The server's unknown-gift action replaces the local one only when it is non-empty.
            if (!string.IsNullOrEmpty(sunucuBilinmeyen)) bilinmeyen = sunucuBilinmeyen;
            return;
        }
        // Sunucu eşlemesi yoksa ayarlardaki, o da boşsa varsayılan liste.
        var esl = Ayarlar.V.hediyeEslemesi;
        if (esl == null || esl.Length == 0)
        {
            // Default rows carry no ids, so they match by name only.
            for (int i = 0; i < DestekVarsayilan.GetLength(0); i++) EslemeEkle(DestekVarsayilan[i, 0], null, DestekVarsayilan[i, 1]);
            return;
        }
        // Local settings rows also match by name only.
        foreach (var h in esl) if (h != null) EslemeEkle(h.hediye, null, h.etki);
    }

    private void DestekUygula(Destek d, Izleyici iz, int adet, string hediye)
    {
        // The support count rises even if the support later falls back to a heal or spawns
        // nothing.
        iz.destek++;
        Color yesil = new Color(0.45f, 1f, 0.6f);
        // A generic helper first reuses the role of a live helper this viewer already has, so
        // repeated gifts refresh the same helper.
        if (d == Destek.Yardimci)
        {
            // İzleyicinin sahada yardımcısı varsa o rol yenilenir, yoksa sıradaki rol gelir.
            foreach (var m in muttefikler)
                if (m.Value.iz == iz && !m.Key.dead && Array.IndexOf(YardimciSira, m.Value.tur) >= 0) { d = m.Value.tur; break; }
            // Otherwise the rotation index picks the next role: Basketbolcu, Sihirbaz, Palyaco,
            // Akrobat, then back to the start.
            if (d == Destek.Yardimci) { d = YardimciSira[yardimciNo % YardimciSira.Length]; yardimciNo++; }
        }
        switch (d)
        {
            // Stun and rage are queued with a 2.5 s gap, so they run after any earlier big action
            // and hold back later ones.
            case Destek.Sok:
                // Büyük etkiler kuyruğa girer.
                BuyukEylem(() => SokUygula(iz, adet, hediye), 2.5f);
                break;
            case Destek.Ofke:
                BuyukEylem(() => OfkeUygula(iz, adet, hediye), 2.5f);
                break;
            case Destek.Can:
                Spiker.Soyle("can");
                // Heals 25% per gift counted, capped at full: three gifts at once give 0.75, five
                // give 1.
                g.Iyiles(Mathf.Min(1f, 0.25f * Mathf.Max(1, adet)));
                Ses.YeniUI("can_dolma", 0.6f);
                HediyeDuyuru(iz, adet, hediye, "can", yesil);
                break;
            case Destek.CanTam:
                Spiker.Soyle("can");
                g.Iyiles(1f);
                Ses.YeniUI("can_dolma", 0.7f);
                HediyeDuyuru(iz, adet, hediye, "tam can", yesil);
                break;
            // Weapon and health-cap gifts apply one upgrade per count, clamped to 1–3, so a count
            // of 0 still gives one and 10 gives three.
            case Destek.Silah:
            case Destek.Zirh:
                // Adet kadar güçlendirme, en çok 3.
                for (int i = 0; i < Mathf.Clamp(adet, 1, 3); i++) g.Guclendir(d == Destek.Silah);
                Ses.YeniUI(d == Destek.Silah ? "silah" : "can_siniri", 0.6f);
                HediyeDuyuru(iz, adet, hediye, d == Destek.Silah ? "silah" : "can sınırı", new Color(1f, 0.8f, 0.35f));
                break;
            default:
                // Aynı izleyicinin aynı rolü sahadaysa süresi ve canı yenilenir.
                foreach (var m in muttefikler)
                    if (m.Value.iz == iz && m.Value.tur == d && !m.Key.dead)
                    {
                        // Refreshing keeps the same unit and resets its time and health instead of
                        // spawning a second copy.
                        m.Value.kalan = YardimciSure(d);
                        m.Key.hp = m.Key.maxhp;
                        HediyeDuyuru(iz, adet, hediye, RolAd(d), new Color(0.4f, 0.95f, 1f));
                        return;
                    }
                // Takım dolu → en az kalan geri alınır.
                if (muttefikler.Count >= MaksMuttefik)
                {
                    // The ally with the least time left is removed. Dead allies, whose timers
                    // MuttefikTick caps at 1.6 s, are usually picked first.
                    Unit eski = null; float en = float.MaxValue;
                    foreach (var m in muttefikler)
                        if (m.Value.kalan < en) { en = m.Value.kalan; eski = m.Key; }
                    if (eski != null) { muttefikler.Remove(eski); g.Kaldir(eski); }
                }
                int idx = -1;
                // The loop overwrites idx, so the last character whose id equals the role's
                // character id is used.
                for (int i = 0; i < KA.Chars.Length; i++) if (KA.Chars[i].id == DestekKarakter[(int)d]) idx = i;
                // Without a matching character the gift becomes a 25% heal, with no announcement.
                if (idx < 0) { g.Iyiles(0.25f); break; }
                Unit u = g.MuttefikDogur(idx, iz.ad, DestekModel[(int)d], DestekAd[(int)d]);
                // If the game returns no unit, nothing is recorded and no announcement plays.
                if (u == null) break;
                muttefikler[u] = new Muttefik { iz = iz, kalan = YardimciSure(d), tur = d };
                g.KameraIstek(u, 3);
                Spiker.Soyle(d == Destek.Sumo ? "gucluadam" : "yardimci");
                HediyeDuyuru(iz, adet, hediye, RolAd(d), new Color(0.4f, 0.95f, 1f));
                string sesKarakter = DestekKarakter[(int)d];
                // Sound names use the display spellings, so basketbolcu and sumo are renamed
                // before "giris_" is prefixed.
                sesKarakter = sesKarakter == "basketbolcu" ? "jonglor" : sesKarakter == "sumo" ? "gucluadam" : sesKarakter;
                if (!Ses.YeniUI("giris_" + sesKarakter, 0.6f)) Ses.Arayuz("dalga", 0.6f);
                break;
        }
    }
    /// <summary>
    /// Güçlü Adam stays 90 s; every other role stays 60 s.
    /// </summary>
    private static float YardimciSure(Destek d) => d == Destek.Sumo ? GucluAdamSure : MuttefikSure;
    /// <summary>
    /// Role name used in announcements; non-ally supports fall to "takım".
    /// </summary>
    private static string RolAd(Destek d) => d switch
    {
        Destek.Basketbolcu => "Jonglör", Destek.Sihirbaz => "Sihirbaz", Destek.Palyaco => "Palyaço",
        Destek.Sumo => "Güçlü Adam", Destek.Akrobat => "Akrobat", _ => "takım"
    };

    private void MuttefikTick(float dt)
    {
        // Expired allies are collected first and removed after the loop, because the dictionary
        // cannot change while it is enumerated.
        if (muttefikler.Count == 0) return;
        var biten = new List<Unit>();
        foreach (var kv in muttefikler)
        {
            Unit u = kv.Key;
            Muttefik mu = kv.Value;
            // A destroyed unit is dropped at once. A dead ally's time is capped at 1.6 s so it
            // disappears shortly after dying, while a live one keeps its full time.
            if (u == null) { biten.Add(u); continue; }
            // Ölen müttefik kısa süre sonra kaldırılır.
            if (u.dead && mu.kalan > 1.6f) mu.kalan = 1.6f;
            mu.kalan -= dt;
            if (mu.kalan <= 0f) biten.Add(u);
        }
        foreach (Unit u in biten)
        {
            muttefikler.Remove(u);
            if (u != null) g.Kaldir(u);
        }
    }

    /// <summary>
    /// Seconds since class load, safe to compare across threads with Olay.t.
    /// </summary>
    public static double Saat() => saat.Elapsed.TotalSeconds;

    /// <summary>
    /// Registers this component as the shared instance.
    /// </summary>
    void Awake() { I = this; }

    /// Yeni oyun: sayaçlar sıfırlanır; demo değilse sunucuya bağlanılır.
    public void Basla(Game oyun, bool demoMod)
    {
        // Order matters: state, queues and the gift mapping are reset before connecting, so the
        // first server messages land on a clean state.
        g = oyun; aktif = true; demo = demoMod;
        sunucuDemo = false;
        seritRenk = 0;
        NasilOynanir.Kur();
        NasilOynanir.I.Basla(demoMod);
        // Owned-zombie and ally maps are cleared, but the units themselves are not removed here.
        zombiSahibi.Clear(); muttefikler.Clear(); buyukSira.Clear(); buyukT = 0f; OfkeKalan = 0f; yardimciNo = 0;
        DestekleriYukle();
        yayinciAd = Ayarlar.YayinciAdi;
        sonGelenler.Clear(); sonDestekci = null; balonT = 0f; duyurular.Clear(); gorunmeBekleyen.Clear(); begeniSay = 0;
        yayinciOldurme = yayinciOlum = 0;
        // Viewers survive between games; only their per-game counters are zeroed.
        foreach (var iz in izleyiciler.Values) { iz.hasar = iz.oldurme = iz.zombi = iz.destek = 0; }

        // Bayat mesajlar yeni oyunda yapışmasın.
        while (sunucuMesaj.TryDequeue(out _)) { }
        // Stale server messages were just drained. A demo cancels any running connection and turns
        // on fake events; otherwise Baglan starts or restarts the socket loop.
        if (demo) { otomatik = true; durum = "demo"; iptal?.Cancel(); iptal = null; }
        else { otomatik = false; Baglan(); }
        Spiker.Soyle("acilis");
    }

    public void Bitir()
    {
        // Stops Tick and OnGUI through aktif and cancels the socket loop. Viewer and owned-zombie
        // tables are left for the next Basla to clear.
        aktif = false; otomatik = false; buyukSira.Clear(); OfkeKalan = 0f;
        if (NasilOynanir.I != null) NasilOynanir.I.Bitir();
        iptal?.Cancel(); iptal = null; durum = "bağlı değil";
    }

    /// <summary>
    /// Destroying the component also cancels the background connection.
    /// </summary>
    void OnDestroy() { Bitir(); }

    /// Y tuşu: sunucudan yayını yeniden araması istenir.
    public void HazirGonder()
    {
        // The socket is read once into a local, so a disconnect that nulls aktifWs cannot change
        // it between the check and the send. Send errors are swallowed, and the info line shows
        // even if the send fails.
        ClientWebSocket ws = aktifWs;
        if (ws == null || ws.State != WebSocketState.Open) return;
        byte[] veri = Encoding.UTF8.GetBytes("{\"type\":\"hazir\"}");
        Task.Run(async () =>
        {
            try { await ws.SendAsync(new ArraySegment<byte>(veri), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
        });
        Bilgi("Yayın yeniden aranıyor…");
    }

    private void Baglan()
    {
        // The previous loop is cancelled before a new one starts; each loop watches only its own
        // token.
        iptal?.Cancel();
        iptal = new CancellationTokenSource();
        CancellationToken tok = iptal.Token;
        string url = KKBaglanti.AkisAdresi;
        Task.Run(async () =>
        {
            // Reconnect delay in milliseconds, doubled after each failure and capped at 15000:
            // 1000, 2000, 4000, 8000, 15000. A successful connect resets it to 1000.
            int bekle = 1000;
            while (!tok.IsCancellationRequested)
            {
                // Stays 0 unless the server closes the socket with a status code.
                int kapanis = 0; // sunucu bilerek kapattıysa kodu
                try
                {
                    using (var ws = new ClientWebSocket())
                    {
                        // Status changes are queued rather than applied, because this code runs on
                        // a worker thread and SunucuMesajlari applies them on the main thread.
                        sunucuMesaj.Enqueue(new JMesaj { type = "status", ok = false, durum = "baglaniyor", text = "Sunucuya bağlanılıyor…" });
                        await ws.ConnectAsync(new Uri(url), tok);
                        bekle = 1000;
                        // Published only after ConnectAsync succeeds, so HazirGonder never sees a
                        // socket that is still connecting.
                        aktifWs = ws;
                        // Sunucuya hazır olduğumuzu bildir.
                        try { await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("{\"type\":\"hazir\"}")), WebSocketMessageType.Text, true, tok); }
                        catch (Exception) { }
                        // 64 KB receive buffer. Longer messages arrive in several chunks and are
                        // joined in sb until EndOfMessage.
                        var tampon = new byte[65536];
                        // One decoder per connection keeps a character split across two chunks whole.
                        var cozucu = Encoding.UTF8.GetDecoder(); var harfler = new char[Encoding.UTF8.GetMaxCharCount(tampon.Length)];
                        StringBuilder sb = new StringBuilder();
                        while (ws.State == WebSocketState.Open && !tok.IsCancellationRequested)
                        {
                            var r = await ws.ReceiveAsync(new ArraySegment<byte>(tampon), tok);
                            // A close frame ends the read loop; the status code is read after it.
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            sb.Append(harfler, 0, cozucu.GetChars(tampon, 0, r.Count, harfler, 0, r.EndOfMessage));
                            // Partial frames only accumulate, and a message is parsed once its
                            // last chunk arrives.
                            if (!r.EndOfMessage) continue;
                            string ham = sb.ToString();
                            sb.Clear();
                            JMesaj m = null;
                            // Hediye kimlikleri sayı olarak gelebilir; JsonUtility string alana okuyamaz.
                            try { m = JsonUtility.FromJson<JMesaj>(JsonDuzelt(ham)); } catch (Exception) { }
                            // Malformed JSON or a message without a type is dropped without
                            // notice.
                            if (m == null || string.IsNullOrEmpty(m.type)) continue;
                            m.ham = ham; // ayar mesajında hangi alanların geldiğini anlamak için
                            // Son durum yazısı kapanış nedeni için saklanır.
                            if (m.type == "status" && !string.IsNullOrEmpty(m.text)) sonDurumYazi = m.text;
                            // Viewer events go to gelen; every other type goes to sunucuMesaj.
                            var o = Coz(m);
                            if (o != null) gelen.Enqueue(o); else sunucuMesaj.Enqueue(m);
                        }
                        // CloseStatus is set only when a close handshake took place. An exception
                        // or cancellation leaves kapanis at 0, which leads to the normal retry.
                        if (ws.CloseStatus.HasValue)
                        {
                            kapanis = (int)ws.CloseStatus.Value;
                        }
                        aktifWs = null;
                    }
                }
                catch (Exception) { }
                // Cancellation during any await ends the loop here instead of scheduling a retry.
                if (tok.IsCancellationRequested) break;
                if (kapanis == 4001)
                {
                    // Geçersiz kod: yeniden denenmez, sunucunun durum yazısı gösterilir.
                    string neden = !string.IsNullOrEmpty(sonDurumYazi) && sonDurumYazi != sonBaglantiYazi
                        ? sonDurumYazi : "Oyun kodu geçersiz. Kodunu kontrol et.";
                    // The loop ends after this message, so a rejected code is not retried until
                    // Baglan runs again.
                    sunucuMesaj.Enqueue(new JMesaj { type = "status", ok = false, durum = "hata", text = neden });
                    // durumSor makes the main thread check the stored code again.
                    sunucuMesaj.Enqueue(new JMesaj { type = "durumSor" });
                    break;
                }
                if (kapanis == 4002)
                {
                    // Aynı kodda ikinci bağlantı açıldı: 30 sn sonra yeniden denenir.
                    sunucuMesaj.Enqueue(new JMesaj { type = "status", ok = false, durum = "koptu", text = "Bu kod başka bir cihazda açıldı. 30 sn sonra yeniden bağlanılacak." });
                    // A cancellation interrupts the delay; its exception is swallowed, and the
                    // loop condition then exits.
                    try { await Task.Delay(30000, tok); } catch (Exception) { }
                    continue;
                }
                sunucuMesaj.Enqueue(new JMesaj { type = "status", ok = false, durum = "koptu", text = sonBaglantiYazi });
                try { await Task.Delay(bekle, tok); } catch (Exception) { }
                // The delay grows only on ordinary disconnects; 4002 uses its own fixed 30 s.
                bekle = Mathf.Min(bekle * 2, 15000);
            }
        }, tok);
    }

    /// Sayı olarak gelen hediye kimlikleri tırnaklanır ki JsonUtility string alana okuyabilsin.
    private static string JsonDuzelt(string j) =>
        System.Text.RegularExpressions.Regex.Replace(j, @"""(giftId|hediyeId)""\s*:\s*(null|-?[0-9]+)", "\"$1\":\"$2\"");

    /// <summary>
    /// Maps one server message to an Olay, or returns null for non-event types. A missing user id
    /// becomes the shared key "anon", so all such events act as a single viewer.
    /// </summary>
    private static Olay Coz(JMesaj m)
    {
        Tur t;
        switch (m.type)
        {
            case "chat": t = Tur.Yorum; break;
            case "like": t = Tur.Begeni; break;
            case "gift": t = Tur.Hediye; break;
            case "follow": t = Tur.Takip; break;
            case "share": t = Tur.Paylasim; break;
            case "member": t = Tur.Katildi; break;
            default: return null;
        }
        Olay o = new Olay { tur = t };
        o.kullanici = m.user != null && !string.IsNullOrEmpty(m.user.id) ? m.user.id : "anon";
        o.ad = m.user != null && !string.IsNullOrEmpty(m.user.name) ? m.user.name : "Misafir";
        // Names longer than 30 characters are cut to 29 plus an ellipsis, giving 30 in all.
        if (o.ad.Length > 30) o.ad = o.ad.Substring(0, 29) + "…";
        // foto is preferred over avatar as the picture address.
        o.resim = m.user != null ? (!string.IsNullOrEmpty(m.user.foto) ? m.user.foto : m.user.avatar) : null;
        o.metin = m.text;
        // Counts and diamond values below 1, including missing ones, become 1, so later products
        // never reach zero.
        o.adet = Mathf.Max(1, m.count);
        if (t == Tur.Hediye)
        {
            o.hediye = m.giftName ?? "";
            o.jeton = Mathf.Max(1, m.diamonds);
            o.hediyeResim = m.giftImage;
            // The id is already a string because JsonDuzelt quoted it, and may be the text "null".
            o.hediyeId = m.giftId;
        }
        return o;
    }

    /// Şerit rengi: 0 yok, 1 sarı (bekleniyor), 2 kırmızı (hata), 3 yeşil (bağlandı, söner).
    private void SunucuMesajlari()
    {
        // Strip colour codes are listed in the summary above. At most 20 messages are applied per
        // frame; the rest wait for the next Tick.
        int n = 0;
        while (n++ < 20 && sunucuMesaj.TryDequeue(out JMesaj m))
        {
            switch (m.type)
            {
                case "status":
                    // Without an explicit durum, ok gives "bagli" and not-ok gives "baglaniyor".
                    // Bekleme compares durum against "bagli".
                    durum = string.IsNullOrEmpty(m.durum) ? (m.ok ? "bagli" : "baglaniyor") : m.durum;
                    // In demo no strip is shown, but durum is still updated.
                    if (demo || durum == "demo") { seritRenk = 0; break; }
                    // A success shows green for 3 s and plays the connected sound.
                    if (m.ok) { seritYazi = string.IsNullOrEmpty(m.text) ? "Bağlandı ✓" : m.text; seritRenk = 3; seritT = 3f; Ses.YeniUI("baglandi", 0.45f); }
                    else if (string.IsNullOrEmpty(m.text)) seritRenk = 0;
                    else
                    {
                        seritYazi = m.text;
                        seritT = 0;
                        // States that mean still waiting get yellow; every other failure gets red.
                        seritRenk = durum == "bekleniyor" || durum == "baglaniyor" || durum == "limit" || durum == "uyku" ? 1 : 2;
                        // The retry hint is added only to the no-stream and sleep states, which
                        // the Y key addresses.
                        if (durum == "yayinYok" || durum == "uyku") seritYazi = m.text + "   (Y: yeniden ara)";
                    }
                    break;
                case "durumSor":
                    // Runs only when a code is stored; the check runs as a coroutine on the game
                    // object.
                    if (g != null && KKBaglanti.Kod.Length > 0) g.StartCoroutine(KKBaglanti.Dogrula(KKBaglanti.Kod));
                    break;
                case "lisans":
                    sunucuDemo = m.demo;
                    Spiker.Izin = m.spiker;
                    break;
                case "ayarlar":
                    SunucuAyarlari(m);
                    break;
                case "giftlist":
                    if (m.gifts != null && NasilOynanir.I != null)
                        foreach (var hd in m.gifts) if (hd != null) NasilOynanir.I.ResimEkle(hd.giftName, hd.giftImage);
                    break;
            }
        }
        // The green strip fades out after 3 s of unscaled time.
        if (seritRenk == 3 && (seritT -= Time.unscaledDeltaTime) <= 0) seritRenk = 0;
    }

    /// Sunucu eşleştirmeyi kendisi tutar; buradaki kopya yalnız hiç gelmezse devreye girer.
    /// Sunucu eşlemesi hem eski biçimde (hediyeEslemesi) hem yeni biçimde (hediyeler) gelebilir.
    private void SunucuAyarlari(JMesaj a)
    {
        // Server message field that carries the gift mapping settings.
        JEsleme e = a.ayarlar;
        string ham = a.ham ?? "";
        // JsonUtility leaves missing fields at their defaults, so the raw text is searched for
        // field names to tell an absent list from an empty one.
        bool listeAlani = e != null && ham.Contains("\"hediyeler\"");
        bool listeDolu = e != null && e.hediyeEslemesi != null && e.hediyeEslemesi.Length > 0;
        bool bilinmeyenAlani = e != null && ham.Contains("\"bilinmeyenHediye\"");
        // With no mapping field at all, the server mapping is dropped and local settings apply
        // again.
        if (!listeAlani && !listeDolu && !bilinmeyenAlani)
        {
            sunucuEslemeVar = false; sunucuHediyeler = null; sunucuBilinmeyen = null;
            DestekleriYukle();
            OlcAyarlar = "yerel";
            return;
        }
        JAksiyon[] liste = null;
        // The newer list format takes precedence; when it is present but null, an empty list is
        // used, so no gift is mapped.
        if (listeAlani) liste = e.hediyeler ?? new JAksiyon[0];
        else if (listeDolu)
        {
            // The older format is converted row by row into the newer shape.
            liste = new JAksiyon[e.hediyeEslemesi.Length];
            for (int i = 0; i < liste.Length; i++) liste[i] = new JAksiyon { hediye = e.hediyeEslemesi[i].hediye, aksiyon = e.hediyeEslemesi[i].etki };
        }
        else
        {
            // Liste gelmediyse elimizdekiyle doldur.
            var l = Ayarlar.V.hediyeEslemesi ?? new HediyeEsleme[0];
            // Only bilinmeyenHediye was sent. The local gift list is wrapped as if the server had
            // sent it, so the server's unknown action still applies.
            liste = new JAksiyon[l.Length];
            for (int i = 0; i < l.Length; i++) liste[i] = new JAksiyon { hediye = l[i].hediye, aksiyon = l[i].etki };
        }
        sunucuEslemeVar = true;
        sunucuHediyeler = liste;
        // The server's unknown action is used only if its field was present, even when empty;
        // DestekleriYukle then ignores an empty one.
        sunucuBilinmeyen = bilinmeyenAlani ? e.bilinmeyenHediye : null;
        DestekleriYukle();
        // Id-keyed and name-keyed entries are added together in the counts.
        OlcAyarlar = "sunucu destek=" + (destekler.Count + desteklerId.Count) + " kademe=" + (kademeAd.Count + kademeId.Count) + " bilinmeyen=" + bilinmeyen;
        Debug.Log("KK ayarlar: " + OlcAyarlar);
    }

    /// Canlı yayına bağlanana dek bekleme ekranı gösterilir.
    public bool Bekleme => aktif && !demo && !sunucuDemo && durum != "bagli";
    /// <summary>
    /// Static shortcut that is false when no instance exists.
    /// </summary>
    public static bool BeklemeEkrani => I != null && I.Bekleme;
    /// Bağlantı durumunun tek satırlık özeti.
    public string BaglantiDurumu()
    {
        // Empty when inactive or in either demo mode.
        if (!aktif || demo || sunucuDemo) return "";
        if (durum == "bagli") return "Bağlantı: canlı yayına bağlı ✓";
        // The retry hint is stripped from the strip text and added back only for the no-stream and
        // sleep states, so it appears once.
        string s = string.IsNullOrEmpty(seritYazi) ? durum : seritYazi.Replace("   (Y: yeniden ara)", "");
        return "Bağlantı: " + s + (durum == "yayinYok" || durum == "uyku" ? "  (Y: yeniden ara)" : "");
    }
    /// <summary>
    /// Draws the title below the safe top margin and a small dot in the lower-left corner: red for
    /// error, disconnected and no-stream states, amber otherwise.
    /// </summary>
    private void BeklemeCiz(float k, bool dikey)
    {
        float h = Screen.height, gw = Screen.width;
        float y = h * (GuvenUst + Game.UstKay) + 10f * k;
        // Upper-casing with the Turkish culture turns i into İ.
        Yaz(new Rect(0, y, gw, 90 * k), OyunBilgi.Baslik.ToUpper(new CultureInfo("tr-TR")), Mathf.RoundToInt((dikey ? 64f : 56f) * k), new Color(1f, 0.88f, 0.4f), TextAnchor.MiddleCenter);
        Color nokta = durum == "hata" || durum == "koptu" || durum == "yayinYok" ? new Color(0.9f, 0.3f, 0.3f, 0.7f) : new Color(0.95f, 0.78f, 0.2f, 0.7f);
        var r = GUI.color; GUI.color = nokta;
        GUI.DrawTexture(new Rect(16 * k, h - 34 * k, 16 * k, 16 * k), Daire());
        GUI.color = r;
    }

    private void SeritCiz(float k, bool dikey)
    {
        // The waiting screen replaces the strip entirely.
        if (Bekleme) { BeklemeCiz(k, dikey); return; }
        if (demo || sunucuDemo)
        {
            // Demo modes draw only a faint DEMO mark.
            Yaz(new Rect(14 * k, Screen.height - 64 * k, 220 * k, 50 * k), "DEMO", Mathf.RoundToInt(34 * k), new Color(1, 1, 1, 0.32f), TextAnchor.MiddleLeft);
            return;
        }
        if (seritRenk == 0) return;
        Color zemin = seritRenk == 1 ? new Color(0.95f, 0.75f, 0.15f)
                    : seritRenk == 2 ? new Color(0.85f, 0.2f, 0.22f) : new Color(0.2f, 0.72f, 0.35f);
        // The green strip fades during its last half second: seritT of 0.25 gives alpha 0.5.
        float a = seritRenk == 3 ? Mathf.Clamp01(seritT * 2f) : 1f;
        float h = 52f * k * (dikey ? 1.3f : 1f);
        float w = Mathf.Min(Screen.width - 24 * k, 760 * k);
        float x = (Screen.width - w) / 2f;
        float y = Screen.height - h - 18 * k;
        zemin.a = 0.92f * a;
        Kutu(new Rect(x, y, w, h), zemin);
        int boy = Mathf.RoundToInt(22f * k * (dikey ? 1.3f : 1f));
        // Calling Yaz with an empty rect creates the shared style before it is measured.
        if (yazi == null) Yaz(new Rect(), "", boy, Color.clear, TextAnchor.MiddleCenter); // yazi'nin ilk kurulumu
        yazi.fontSize = boy;
        float olcu = yazi.CalcSize(new GUIContent(seritYazi)).x;
        // Text that is too wide shrinks in proportion, but not below 60% of the base size.
        // Example: base 22 at half the needed width gives max(13, 11) = 13.
        if (olcu > w - 16 * k) boy = Mathf.Max(Mathf.RoundToInt(boy * 0.6f), Mathf.FloorToInt(boy * (w - 16 * k) / olcu));
        Yaz(new Rect(x, y, w, h), seritYazi, boy, new Color(1f, 1f, 1f, a), TextAnchor.MiddleCenter);
    }

    public void Tick(float dt, int zombiSayisi)
    {
        // Main-thread update, given frame dt and the current zombie count. The order is: apply
        // server messages, read keys, age timers, generate fake events, handle up to 40 queued
        // events, update allies and the big-action queue, clean up dead owned zombies, return
        // viewers, measure visibility, then spawn unnamed zombies.
        if (!aktif || g == null) return;
        SunucuMesajlari();
        if (Ayarlar.TestTuslari || demo) DenemeTuslari();
        PanelTuslari();
        if (balonT > 0f) balonT -= Time.unscaledDeltaTime;
        if (devAnT > 0f) devAnT -= Time.unscaledDeltaTime;
        AnSiraTick();
        if (g.player != null)
        {
            // maxhp is floored at 1 so the ratio cannot divide by zero.
            float oran = g.player.dead ? 0f : g.player.hp / Mathf.Max(1f, g.player.maxhp);
            if (g.player.dead) canAzOldu = false;
            else if (!canAzOldu && oran < 0.25f) { canAzOldu = true; Spiker.Soyle("can_az"); }
            else if (canAzOldu && oran > 0.6f) { canAzOldu = false; Spiker.Soyle("geri_donus"); }
        }
        if (bilgiT > 0f) bilgiT -= Time.unscaledDeltaTime;
        if (otomatik)
        {
            otoT -= dt;
            // Fake events come every 0.25–0.9 s, about 1.7 per second on average.
            if (otoT <= 0f) { otoT = UnityEngine.Random.Range(0.25f, 0.9f); SahteOlay(-1); }
        }
        int n = 0;
        while (n++ < 40 && gelen.TryDequeue(out Olay o)) Isle(o);
        MuttefikTick(dt);
        BuyukSiraTick();
        // Dead or destroyed owned zombies are collected first and removed after the scan, because
        // the dictionary cannot change while it is enumerated.
        var olen = new List<Unit>();
        foreach (var kv in zombiSahibi)
            if (kv.Key == null || kv.Key.dead) olen.Add(kv.Key);
        foreach (Unit u in olen)
        {
            // Katılan izleyici zombisi ölünce 15–25 sn sonra geri döner.
            if (u != null && sayilanZombi.Contains(u) && zombiSahibi.TryGetValue(u, out Izleyici iz) && iz.katildi)
                iz.donusT = Time.time + UnityEngine.Random.Range(15f, 25f);
            // Owned zombies that are not counted viewer zombies are just removed, with no return.
            zombiSahibi.Remove(u);
            sayilanZombi.Remove(u);
        }
        KatilanDonus();
        GorunmeOlc();
        // Sends kalabalik to Spiker at 30 or more zombies, at most once every 120 s of unscaled
        // time.
        if (zombiSayisi >= 30 && Time.unscaledTime - sonKalabalikAnons > 120f)
        {
            sonKalabalikAnons = Time.unscaledTime;
            Spiker.Soyle("kalabalik");
        }
        // Rows age only while no strip, card or banner covers them, so a row is not used up while
        // hidden. Removal goes back to front so indices stay valid.
        for (int i = duyurular.Count - 1; i >= 0 && !NasilOynanir.SeritUstte && !NasilOynanir.KartAcik && devAnT <= 0f; i--)
        {
            var du = duyurular[i];
            du.sure -= dt;
            if (du.sure <= 0f) duyurular.RemoveAt(i); else duyurular[i] = du;
        }
        DengeVeri denge = Ayarlar.V.denge;
        if ((isimsizYenile -= dt) <= 0f)
        {
            isimsizYenile = 20f;
            // Integer Range excludes its end, hence +1 to include isimsizEnCok.
            isimsizHedef = UnityEngine.Random.Range(denge.isimsizEnAz, denge.isimsizEnCok + 1);
        }
        // Sahipli zombi çoğaldıkça isimsiz zombi hedefi azalır.
        int sahipli = zombiSahibi.Count;
        int isimsiz = Mathf.Max(0, zombiSayisi - sahipli);
        // Example: target 6, 10 owned zombies and isimsizKalabalik 20 give 6 × (1 − 0.5) = 3. At
        // 20 or more owned zombies the target is 0.
        int hedef = Mathf.RoundToInt(isimsizHedef * (1f - Mathf.Clamp01((float)sahipli / Mathf.Max(1, denge.isimsizKalabalik))));
        isimsizT -= dt;
        // Owned zombies are subtracted from the total to count unnamed ones, and spawning also
        // respects the field limit.
        if (isimsiz < hedef && isimsizT <= 0f && SahadaZombi() < denge.sahadaEnCokZombi)
        {
            Dogur(0, null, 0, -1d);
            // The next spawn comes after the base interval ±40%, or after 35% of that when more
            // than two below target, so a thin field refills quickly.
            isimsizT = denge.isimsizAralik * UnityEngine.Random.Range(0.6f, 1.4f) * (isimsiz < hedef - 2 ? 0.35f : 1f);
        }
        var kb = Keyboard.current;
        // F9 toggles the settings window at any time while active.
        if (kb != null && kb.f9Key.wasPressedThisFrame) Ayarlar.PencereDegistir();
    }

    /// <summary>
    /// Test keys pass fixed kinds to SahteOlay: F1 comment, F3 small gift, F4 mid gift, F5 big
    /// gift, F8 support gift. F7 toggles automatic events.
    /// </summary>
    private void DenemeTuslari()
    {
        var kb = Keyboard.current;
        if (kb == null) return;
        if (kb.f1Key.wasPressedThisFrame) SahteOlay(0);
        if (kb.f3Key.wasPressedThisFrame) SahteOlay(2);
        if (kb.f4Key.wasPressedThisFrame) SahteOlay(3);
        if (kb.f5Key.wasPressedThisFrame) SahteOlay(4);
        if (kb.f8Key.wasPressedThisFrame) SahteOlay(6);
        if (kb.f7Key.wasPressedThisFrame)
        {
            otomatik = !otomatik;
            Duyuru(otomatik ? "Deneme: otomatik izleyici AÇIK" : "Deneme: otomatik izleyici KAPALI", Color.white, null);
        }
    }

    public void SahteYorumGonder(string ad, string resim = null)
    {
        // The name also serves as the user id, so repeated calls with one name are one viewer and
        // only the first call joins.
        gelen.Enqueue(new Olay { tur = Tur.Yorum, kullanici = ad, ad = ad, metin = "olcum", resim = resim });
    }

    public void SahteDestekGonder(string ad, string hediye)
    {
        // 30 coins × 1 gives a total of 30. An unmapped name therefore becomes a Peluş Ayı when
        // the unknown action resolves to a plain zombie.
        gelen.Enqueue(new Olay { tur = Tur.Hediye, kullanici = ad, ad = ad, hediye = hediye, jeton = 30, adet = 1 });
    }

    /// Deneme olayı; tur < 0 ise rastgele seçilir.
    public void SahteOlay(int tur)
    {
        if (tur < 0)
        {
            float r = UnityEngine.Random.value;
            // The thresholds give about 72% comments, 12% small gifts, 9% support gifts, 5.5% mid
            // gifts and 1.5% big gifts.
            tur = r < 0.72f ? 0 : r < 0.84f ? 2 : r < 0.93f ? 6 : r < 0.985f ? 3 : 4;
            if (tur == 6 && DestekSiz) tur = 0;
        }
        int no = UnityEngine.Random.Range(0, SahteAd.Length);
        string ad = SahteAd[no];
        // The picture address encodes a speed word and the index. FotoIndir reads them back to
        // fake fast, late or failing downloads and to choose the face colours.
        Olay o = new Olay { kullanici = ad, ad = ad, resim = "demo:" + (no % 3 == 0 ? "hizli" : no % 3 == 1 ? "gec" : "yok") + ":" + no };
        switch (tur)
        {
            case 0:
                o.tur = Tur.Yorum;
                o.metin = "geliyorum!";
                break;
            case 1:
                o.tur = Tur.Takip;
                break;
            case 2:
                o.tur = Tur.Hediye;
                // Integer Range excludes its end, so the ranges are 0–2, 3–6 and 7–9.
                o.hediye = SahteHediye[UnityEngine.Random.Range(0, 3)];
                o.jeton = 1;
                o.adet = UnityEngine.Random.Range(1, 6);
                break;
            case 3:
                o.tur = Tur.Hediye;
                o.hediye = SahteHediye[UnityEngine.Random.Range(3, 7)];
                // Unless these names are mapped, 10–98 coins make a Peluş Ayı and 20000 makes a
                // Dev Makinist.
                o.jeton = UnityEngine.Random.Range(10, 99);
                break;
            case 4:
                o.tur = Tur.Hediye;
                o.hediye = SahteHediye[UnityEngine.Random.Range(7, 10)];
                o.jeton = 20000;
                break;
            case 6:
                o.tur = Tur.Hediye;
                o.hediye = SahteDestek[UnityEngine.Random.Range(0, SahteDestek.Length)];
                o.jeton = 30;
                o.adet = 1;
                break;
            default:
                o.tur = Tur.Begeni;
                o.adet = 300;
                break;
        }
        gelen.Enqueue(o);
    }

    private Izleyici Bul(Olay o)
    {
        // Gets or creates the viewer for the event's user id and keeps the name and picture
        // current.
        if (!izleyiciler.TryGetValue(o.kullanici, out Izleyici iz))
        {
            iz = new Izleyici { kullanici = o.kullanici, ad = o.ad, resim = o.resim };
            // Hue comes from the id's hash modulo 1000, so one id keeps its colour while the
            // viewer entry exists.
            iz.renk = Color.HSVToRGB(Mathf.Abs(o.kullanici.GetHashCode() % 1000) / 1000f, 0.55f, 0.95f);
            izleyiciler[o.kullanici] = iz;
        }
        if (!string.IsNullOrEmpty(o.ad)) iz.ad = o.ad;
        // A download starts when the address changes or none has been tried yet. While one is
        // running (state 1), no second one starts.
        if (!string.IsNullOrEmpty(o.resim) && (o.resim != iz.resim || iz.fotoDurum == 0))
        {
            iz.resim = o.resim;
            if (iz.fotoDurum != 1) StartCoroutine(FotoIndir(iz));
        }
        return iz;
    }

    private void Isle(Olay o)
    {
        // The event time is stored first, so spawns caused below can report their delay.
        islenenOlayT = o.t;
        if (o.tur == Tur.Yorum || o.tur == Tur.Hediye || o.tur == Tur.Katildi) Spiker.Olay();
        Izleyici iz = Bul(o);
        if (o.tur == Tur.Hediye)
        {
            // A gift sender becomes the thanks target for key 2 even when the gift does nothing.
            sonDestekci = iz;
            if (NasilOynanir.I != null) NasilOynanir.I.ResimEkle(o.hediye, o.hediyeResim);
        }
        else if (o.tur == Tur.Yorum || o.tur == Tur.Katildi)
        {
            // Moving the viewer to the front keeps the list free of duplicates and ordered by
            // recency.
            sonGelenler.Remove(iz);
            sonGelenler.Insert(0, iz);
            if (sonGelenler.Count > 8) sonGelenler.RemoveAt(8);
        }
        if (o.tur == Tur.Yorum)
        {
            // İlk yorum: izleyici zombi olarak katılır.
            if (iz.katildi) return;
            // A viewer who has already joined does nothing on later comments; KatilanDonus handles
            // returns after death.
            iz.katildi = true;
            iz.sonZombi = Time.time;
            Kuyruk(0, iz, 0);
            Duyuru(At(iz.ad) + " katıldı", new Color(0.45f, 0.95f, 1f), iz);
            return;
        }
        if (o.tur != Tur.Hediye) return;
        // With gift actions turned off, a gift only produces an announcement row and a flash.
        if (!Ayarlar.V.hediyeEylemleri)
        {
            HediyeDuyuru(iz, o.adet, o.hediye, "", new Color(1f, 0.9f, 0.55f));
            HediyeIsigi(iz);
            return;
        }
        string a = Anahtar(o.hediye);
        // A missing id or the text "null" means only name lookups are used.
        string id = string.IsNullOrEmpty(o.hediyeId) || o.hediyeId == "null" ? "" : o.hediyeId;
        // Each step checks the id first, then the name. The steps run in order: supports, ignored
        // gifts, tiers, forced plain zombie, then the unknown action.
        if ((id.Length > 0 && desteklerId.TryGetValue(id, out Destek d)) || destekler.TryGetValue(a, out d))
        {
            DestekUygula(d, iz, o.adet, o.hediye);
            return;
        }
        if (id.Length > 0 && yokId.Contains(id)) return;
        if (yokAd.Contains(a)) return;
        if ((id.Length > 0 && kademeId.TryGetValue(id, out int kademe)) || kademeAd.TryGetValue(a, out kademe))
        {
            HediyeZombi(o, iz, kademe);
            return;
        }
        // For an unmapped gift, the unknown action may resolve to a support, a tier or nothing;
        // result 1 or -1 falls through to a plain gift zombie.
        if (!((id.Length > 0 && zombiId.Contains(id)) || zombiAd.Contains(a)))
        {
            // Eşlenmemiş hediye: bilinmeyen hediye eylemi uygulanır.
            int sonuc = EylemCoz(bilinmeyen, out Destek bd, out int bk);
            if (sonuc == 0) { DestekUygula(bd, iz, o.adet, o.hediye); return; }
            if (sonuc == 2) { HediyeZombi(o, iz, bk); return; }
            if (sonuc == 3) return;
        }
        // Tier 0 lets HediyeZombi choose the type from the coin total.
        HediyeZombi(o, iz, 0);
    }

    /// Kademe 0 ise jeton toplamına göre: 100+ Dev Makinist, 10+ Peluş Ayı, altı Şekerci.
    private void HediyeZombi(Olay o, Izleyici iz, int kademe)
    {
        // Coin total is value × count. Example: 5 × 3 = 15 is at least 10, so one Peluş Ayı; 1 × 3
        // = 3 spawns three Şekerci. Big types go through the timed queue; Şekerci spawn at once.
        int top = o.jeton * o.adet;
        int adet = o.adet;
        string hediye = o.hediye;
        // Dev Makinist holds the big-action queue for 4 s, Peluş Ayı for 1.5 s.
        if (kademe == 4 || (kademe == 0 && top >= 100))
        {
            BuyukEylem(() =>
            {
                Kuyruk(4, iz, top);
                HediyeDuyuru(iz, adet, hediye, "Dev Makinist", new Color(1f, 0.35f, 0.3f));
            }, 4f);
            return;
        }
        if (kademe == 5 || (kademe == 0 && top >= 10))
        {
            BuyukEylem(() =>
            {
                Kuyruk(5, iz, top);
                HediyeDuyuru(iz, adet, hediye, "Peluş Ayı", new Color(0.85f, 0.55f, 1f));
            }, 1.5f);
            return;
        }
        // At most five Şekerci per gift. Each uses the single gift's coin value for its health
        // multiplier, not the total.
        for (int i = 0; i < Mathf.Min(5, o.adet); i++) Kuyruk(2, iz, Mathf.Max(1, o.jeton));
        HediyeDuyuru(iz, o.adet, o.hediye, "Şekerci", new Color(1f, 0.82f, 0.35f));
        Spiker.Soyle("sekerci");
    }

    /// Zombisi ölen katılımcılardan dönüş zamanı gelen ilki sahaya geri çıkar.
    private void KatilanDonus()
    {
        // Scans once per second and brings back the viewer whose return time is earliest, at most
        // one per scan and only while the field has room.
        if (Time.time < donusKontrolT) return;
        donusKontrolT = Time.time + 1f;
        // The limit is at least 5 even if the settings give less.
        int sinir = Mathf.Max(5, Ayarlar.V.denge.sahadaEnCokZombi);
        int sahada = SahadaZombi();
        Izleyici sec = null;
        foreach (var iz in izleyiciler.Values)
            if (iz.katildi && iz.donusT > 0f && Time.time >= iz.donusT && (sec == null || iz.donusT < sec.donusT)) sec = iz;
        if (sec == null || sahada >= sinir) return;
        sec.donusT = -1f;
        sec.sonZombi = Time.time;
        // The event time is cleared around the spawn, so a return is not measured as event delay
        // and gets no camera request.
        double onceki = islenenOlayT;
        islenenOlayT = -1d;
        Dogur(0, sec, 0, -1d);
        islenenOlayT = onceki;
    }

    private void Kuyruk(int tur, Izleyici iz, int jeton = 0)
    {
        OlcKuyruk++;
        // Saha doluysa en çok 4 zombi kaldırılarak yer açılır.
        int sinir = Mathf.Max(5, Ayarlar.V.denge.sahadaEnCokZombi);
        // Evicts up to four zombies while the field is at its limit. If nothing can be evicted,
        // the spawn below still happens.
        for (int i = 0; i < 4 && SahadaZombi() >= sinir; i++)
            if (!YerAc()) break;
        // Passes the current event time, which BuyukEylem restores for queued big spawns.
        Dogur(tur, iz, jeton, islenenOlayT);
    }

    /// Kamera görüşünün hemen dışında, oyuncuya en çok 11 birim uzakta bir nokta.
    private void KenarNoktasi(ref float x, ref float z)
    {
        // With no camera, or if no attempt succeeds, x and z keep the values Dogur gave them.
        Camera cam = g.cam;
        if (cam == null) return;
        Plane zemin = new Plane(Vector3.up, Vector3.zero);
        for (int i = 0; i < 6; i++)
        {
            float r = UnityEngine.Random.value;
            // Picks a viewport point just outside the left edge (42%), the right edge (42%) or the
            // top (16%).
            Vector2 v = r < 0.42f ? new Vector2(-0.06f, UnityEngine.Random.Range(0.3f, 0.75f))
                      : r < 0.84f ? new Vector2(1.06f, UnityEngine.Random.Range(0.3f, 0.75f))
                      : new Vector2(UnityEngine.Random.Range(0.2f, 0.8f), 1.03f);
            Ray ray = cam.ViewportPointToRay(new Vector3(v.x, v.y, 0f));
            if (!zemin.Raycast(ray, out float mesafe)) continue;
            Vector3 p = ray.GetPoint(mesafe);
            float dx = p.x - g.player.x, dz = p.z - g.player.z;
            float uz = Mathf.Sqrt(dx * dx + dz * dz);
            // Points farther than 11 units are pulled toward the player along the same line; a
            // point 15 units east becomes 11 units east.
            if (uz > 11f)
            {
                p.x = g.player.x + dx / uz * 11f;
                p.z = g.player.z + dz / uz * 11f;
            }
            float sinir = 38.5f;
            // Candidates with either coordinate beyond ±38.5 are rejected and another is tried.
            if (Mathf.Abs(p.x) > sinir || Mathf.Abs(p.z) > sinir) continue;
            x = p.x; z = p.z;
            return;
        }
        // Fallback: a random point 6–9 units from the player in any direction, within the same
        // bound.
        for (int i = 0; i < 8; i++)
        {
            float aci = UnityEngine.Random.value * Mathf.PI * 2f;
            float uz = UnityEngine.Random.Range(6f, 9f);
            float sinir = 38.5f;
            float nx = g.player.x + Mathf.Cos(aci) * uz;
            float nz = g.player.z + Mathf.Sin(aci) * uz;
            if (Mathf.Abs(nx) <= sinir && Mathf.Abs(nz) <= sinir) { x = nx; z = nz; return; }
        }
    }

    /// Ekranın ortasında, oyuncudan 4–9 birim uzakta görünür bir nokta.
    private bool GorusIciNokta(ref float x, ref float z)
    {
        // Returns false with no camera, or when eight tries find no point 4–9 units from the
        // player inside the bound; Dogur then uses KenarNoktasi.
        Camera cam = g.cam;
        if (cam == null) return false;
        Plane zemin = new Plane(Vector3.up, Vector3.zero);
        for (int i = 0; i < 8; i++)
        {
            Ray ray = cam.ViewportPointToRay(new Vector3(UnityEngine.Random.Range(0.2f, 0.8f), UnityEngine.Random.Range(0.4f, 0.65f), 0f));
            if (!zemin.Raycast(ray, out float mesafe)) continue;
            Vector3 p = ray.GetPoint(mesafe);
            float dx = p.x - g.player.x, dz = p.z - g.player.z;
            float uz = Mathf.Sqrt(dx * dx + dz * dz);
            if (uz < 4f || uz > 9f) continue;
            float sinir = 38.5f;
            if (Mathf.Abs(p.x) > sinir || Mathf.Abs(p.z) > sinir) continue;
            x = p.x; z = p.z;
            return true;
        }
        return false;
    }

    private int SahadaZombi()
    {
        // Scans every unit on each call. Kuyruk calls it inside its eviction loop, once per round.
        int n = 0;
        foreach (Unit u in g.units) if (u.isZombie && !u.dead) n++;
        return n;
    }

    /// Önce isimsiz, sonra yorum/takip, en son hediye zombisi; aynı önemdekilerden en eskisi kaybolur.
    private bool YerAc()
    {
        // Rank 0 is unnamed, 1 is a comment zombie (or Garson), 2 is any other owned zombie. The
        // lowest rank wins, then the oldest spawn time. Bosses are never picked, and zombies
        // without a spawn time count as -1, so they go first in their rank.
        Unit sec = null;
        int enOnem = 9;
        float enEski = float.MaxValue;
        foreach (Unit u in g.units)
        {
            if (!u.isZombie || u.dead || u.boss) continue;
            bool sahipli = zombiSahibi.TryGetValue(u, out _);
            kategori.TryGetValue(u, out string kat);
            int onem = !sahipli ? 0 : kat == "Yorum/beğeni" || kat == "Garson (takip)" ? 1 : 2;
            if (!dogum.TryGetValue(u, out float dt)) dt = -1f;
            if (onem < enOnem || (onem == enOnem && dt < enEski)) { sec = u; enOnem = onem; enEski = dt; }
        }
        if (sec == null) return false;
        Fx.I.Burst(new Vector3(sec.x, 1f, sec.z), new Color(0.75f, 0.7f, 0.85f), 10, 3f);
        // The unit is marked dead and hidden rather than destroyed, then passed to g.SaldiriBirak.
        sec.dead = true;
        sec.gameObject.SetActive(false);
        OlcKaybolan++;
        g.SaldiriBirak(sec);
        return true;
    }

    /// Olaydan zombinin ekranda görünmesine kadar geçen süreyi ölçer.
    private void GorunmeOlc()
    {
        // A unit counts as seen when a point 1.6 units above it projects inside the viewport in
        // front of the camera. Units that are dead, destroyed or waiting over 30 s are dropped
        // without a sample.
        if (gorunmeBekleyen.Count == 0 || g.cam == null) return;
        List<Unit> biten = null;
        foreach (var kv in gorunmeBekleyen)
        {
            Unit u = kv.Key;
            double t = kv.Value;
            bool bitti = u == null || u.dead || Saat() - t > 30d;
            if (!bitti)
            {
                Vector3 v = g.cam.WorldToViewportPoint(new Vector3(u.x, 1.6f, u.z));
                if (v.z > 0f && v.x > 0f && v.x < 1f && v.y > 0f && v.y < 1f)
                {
                    GorunmeOlcum.Add((float)(Saat() - t));
                    bitti = true;
                }
            }
            // Removal waits until after the loop because the dictionary is being enumerated.
            if (bitti) (biten ?? (biten = new List<Unit>())).Add(u);
        }
        if (biten != null)
            foreach (Unit u in biten) gorunmeBekleyen.Remove(u);
    }

    /// Tür: 0 izleyici/isimsiz, 2 Pamuk Şekerci, 3 Garson, 4 Dev Makinist, 5 Peluş Ayı.
    private void Dogur(int tur, Izleyici iz, int jeton = 0, double olayT = -1d)
    {
        if (g == null) return;
        // The start is a gate point or, failing that, a random point on a 38-unit circle. Owned
        // zombies are then moved near the player.
        if (!Lunapark.KapiNoktasi(out float x, out float z))
        {
            float aci = UnityEngine.Random.value * Mathf.PI * 2f;
            x = Mathf.Cos(aci) * 38f;
            z = Mathf.Sin(aci) * 38f;
        }
        // Only owned gift zombies (kinds 2, 4, 5) try a visible spot in front and get the arrival
        // burst; other owned zombies enter just off-screen.
        bool gorunur = iz != null && (tur == 2 || tur == 4 || tur == 5);
        if (iz != null && g.player != null)
        {
            if (!gorunur || !GorusIciNokta(ref x, ref z)) KenarNoktasi(ref x, ref z);
        }
        Unit u = g.SpawnZombie(tur, x, z);
        if (u == null) return;
        if (gorunur && Fx.I != null)
        {
            Color c = tur == 5 ? new Color(0.85f, 0.55f, 1f) : tur == 4 ? new Color(1f, 0.35f, 0.3f) : new Color(1f, 0.82f, 0.35f);
            float halka = tur == 5 ? 1.6f : tur == 4 ? 2.4f : 1.1f;
            Fx.I.Burst(new Vector3(x, 1.2f, z), c, tur == 2 ? 18 : 36, 6f);
            Fx.I.Ring(new Vector3(x, 0.08f, z), halka, c, 0.6f);
        }
        // A negative time means no event caused the spawn, so no statistics are recorded.
        if (olayT >= 0d)
        {
            CikisOlcum.Add((float)(Saat() - olayT));
            gorunmeBekleyen[u] = olayT;
        }
        DengeVeri denge = Ayarlar.V.denge;
        float can;
        string kat;
        switch (tur)
        {
            case 4:
                // Health scales by Carpan on the coin value, with lower bounds of 100 for Dev
                // Makinist, 10 for Peluş Ayı and 1 for Pamuk Şekerci.
                can = denge.canDevMakinist * Carpan(jeton, 100, denge.makinistJetonUst);
                kat = "Dev Makinist";
                break;
            case 5:
                can = denge.canPelusAyi * Carpan(jeton, 10, denge.ayiJetonUst);
                kat = "Peluş Ayı";
                break;
            case 2:
                can = denge.canPamukSekerci * Carpan(jeton, 1, denge.pamukJetonUst);
                kat = "Pamuk Şekerci";
                break;
            case 3:
                can = denge.canGarson;
                kat = "Garson (takip)";
                break;
            default:
                can = iz == null ? denge.canIsimsiz : denge.canIzleyici;
                kat = iz == null ? "İsimsiz" : "Yorum/beğeni";
                break;
        }
        u.maxhp = can;
        u.hp = can;
        dogum[u] = Time.time;
        kategori[u] = kat;
        if (iz != null) Ses.Yeni("zombi_dogus", new Vector3(x, 1.5f, z), 0.5f, 0.08f);
        if (tur == 4)
        {
            u.dmg = 90f;
            // The DEV label stays only on unowned Makinists; with an owner it is replaced by the
            // viewer name below.
            u.label = "DEV";
            if (iz != null) DevAnBaslat(iz);
        }
        if (iz != null && g != null)
        {
            // Camera priority 3 for big types and 1 for a fresh comment zombie. Returns from
            // KatilanDonus carry no event time and get no request.
            if (tur == 4 || tur == 5) g.KameraIstek(u, 3);
            else if (tur == 0 && islenenOlayT >= 0d) g.KameraIstek(u, 1);
        }
        if (iz != null && tur == 5) Spiker.Soyle("ayi");
        if (iz != null)
        {
            zombiSahibi[u] = iz;
            iz.zombi++;
            u.label = At(iz.ad);
            // Only kind-0 owned zombies are counted for damage credit and returns.
            if (tur == 0) sayilanZombi.Add(u);
        }
    }

    /// <summary>
    /// True while a top banner is on screen.
    /// </summary>
    public static bool DevAnAcik => I != null && I.devAnT > 0f;

    private void AnBaslat(string s, Color zemin, Color cizgi, Color renk, float sure = 2f)
    {
        // Shows at once when nothing is on screen and nothing waits; otherwise queues, dropping
        // the oldest when 8 are already waiting.
        if (devAnT <= 0f && anSira.Count == 0) { AnGoster(s, zemin, cizgi, renk, sure); return; }
        if (anSira.Count >= 8) anSira.Dequeue();
        anSira.Enqueue((s, zemin, cizgi, renk, sure));
    }

    private void AnGoster(string s, Color zemin, Color cizgi, Color renk, float sure)
    {
        devAnYazi = s;
        devAnT = sure;
        anSure = sure;
        anZemin = zemin;
        anCizgi = cizgi;
        anYazi = renk;
        OlcSerit++;
    }

    /// Sıra kalabalıksa anonslar kısaltılarak gösterilir.
    private void AnSiraTick()
    {
        if (devAnT > 0f || anSira.Count == 0) return;
        var a = anSira.Dequeue();
        // With two or more still waiting after this one, durations shrink to 55% but not below 0.8
        // s: 2 s becomes 1.1 s and 1.6 s becomes 0.88 s.
        AnGoster(a.yazi, a.zemin, a.cizgi, a.renk, anSira.Count >= 2 ? Mathf.Max(0.8f, a.sure * 0.55f) : a.sure);
    }

    private void DevAnBaslat(Izleyici iz)
    {
        OlcDevAn++;
        // This banner lasts 2.2 s and also adds a shake of up to 1.3.
        AnBaslat(At(iz.ad) + " → DEV MAKİNİST!", new Color(0.12f, 0.02f, 0.03f), new Color(1f, 0.3f, 0.25f), new Color(1f, 0.86f, 0.3f), 2.2f);
        Spiker.Soyle("dev");
        if (g != null) g.shake = Mathf.Max(g.shake, 1.3f);
        if (!Ses.YeniUI("dev_gelis", 1f)) Ses.Arayuz("dalga", 1f);
    }

    public void DevAnCizDis()
    {
        // Lets outside callers draw the banner at OnGUI's scale, where k is the shorter screen
        // side over 1080.
        if (aktif && g != null) DevAnCiz(Mathf.Min(Screen.width, Screen.height) / 1080f);
    }

    private void DevAnCiz(float k)
    {
        if (devAnT <= 0f || Bekleme) return;
        float h = Screen.height, w = Screen.width;
        // Fades in over the first 1/8 s and out over the last 1/4 s. The scale starts at 1.25 and
        // settles to 1 within 0.2 s.
        float gecen = anSure - devAnT;
        float a = Mathf.Clamp01(Mathf.Min(gecen * 8f, devAnT * 4f));
        float olcek = 1f + 0.25f * Mathf.Clamp01(1f - gecen * 5f);
        float bw = w * (GuvenSag - GuvenSol);
        float bx = w * GuvenSol;
        float bh = h * 0.062f * olcek;
        float by = h * (GuvenUst + Game.UstKay) + 4f;
        Kutu(new Rect(bx, by, bw, bh), new Color(anZemin.r, anZemin.g, anZemin.b, 0.78f * a));
        Kutu(new Rect(bx, by + bh - 5f * k, bw, 5f * k), new Color(anCizgi.r, anCizgi.g, anCizgi.b, a));
        int boy = Mathf.RoundToInt(h * 0.036f * olcek);
        if (yazi == null) Yaz(new Rect(), "", boy, Color.clear, TextAnchor.MiddleCenter);
        yazi.fontSize = boy;
        float olcu = yazi.CalcSize(new GUIContent(devAnYazi)).x;
        // Long text shrinks to fit the bar, down to 10 points.
        if (olcu > bw - 20f * k) boy = Mathf.Max(10, Mathf.FloorToInt(boy * (bw - 20f * k) / olcu));
        Yaz(new Rect(bx, by, bw, bh), devAnYazi, boy, new Color(anYazi.r, anYazi.g, anYazi.b, a), TextAnchor.MiddleCenter);
    }

    /// Jeton alt sınırı aşınca can çarpanı logaritmik olarak en çok değerine çıkar.
    private static float Carpan(int jeton, int alt, int ust)
    {
        // Example: jeton 1000, lower 100, upper 10000 gives t = ln 10 / ln 100 = 0.5, halfway
        // between 1 and hediyeCarpanEnCok. At or below the lower bound, or with an upper bound not
        // above it, the result is 1; above the upper bound t clamps to 1.
        float enCok = Ayarlar.V.denge.hediyeCarpanEnCok;
        if (jeton <= alt || ust <= alt) return 1f;
        float t = Mathf.Clamp01(Mathf.Log((float)jeton / alt) / Mathf.Log((float)ust / alt));
        return 1f + (enCok - 1f) * t;
    }

    public void ZombiVuruldu(Unit z)
    {
        // Records only the first hit on a zombie that has a category.
        if (z != null && kategori.ContainsKey(z) && !ilkVurus.ContainsKey(z)) ilkVurus[z] = Time.time;
    }

    /// İzleyici fotoğrafını indirir; aynı adresi bekleyenler tek indirmeyi paylaşır, en çok 3 deneme.
    private IEnumerator FotoIndir(Izleyici iz)
    {
        // The address is copied at the start, so a later change to iz.resim does not affect this
        // download.
        string adres = iz.resim;
        if (string.IsNullOrEmpty(adres)) yield break;
        if (fotoOnbellek.TryGetValue(adres, out Texture2D hazir))
        {
            iz.foto = hazir;
            iz.fotoDurum = 2;
            yield break;
        }
        // Another coroutine is already fetching this address, so this viewer joins its list and
        // gets the result from it.
        if (fotoBekleyen.TryGetValue(adres, out List<Izleyici> bek))
        {
            if (!bek.Contains(iz)) bek.Add(iz);
            iz.fotoDurum = 1;
            yield break;
        }
        bek = new List<Izleyici> { iz };
        fotoBekleyen[adres] = bek;
        iz.fotoDurum = 1;
        Texture2D sonuc = null;
        // Waits between tries: 1.5 s after the first failure and 3 s after the second; no wait
        // after the third.
        float[] ara = { 1.5f, 3f, 6f };
        for (int deneme = 0; deneme < 3 && sonuc == null; deneme++)
        {
            if (adres.StartsWith("demo:"))
            {
                string[] p = adres.Split(':');
                // A demo:yok address never produces a picture, so all three tries fail and the
                // state becomes 3.
                if (p[1] == "yok") yield return new WaitForSecondsRealtime(0.8f);
                else
                {
                    yield return new WaitForSecondsRealtime(p[1] == "gec" ? UnityEngine.Random.Range(5f, 9f) : 0.2f);
                    int.TryParse(p.Length > 2 ? p[2] : "0", out int no);
                    sonuc = DemoFoto(no);
                }
            }
            else
            {
                // Relative paths go to the server, server addresses are used as they are, and
                // other addresses go through the server's img endpoint with the address escaped.
                string url = adres.StartsWith("/") ? KKBaglanti.Sunucu + adres
                           : adres.StartsWith(KKBaglanti.Sunucu) ? adres
                           : KKBaglanti.Sunucu + "/img?u=" + Uri.EscapeDataString(adres);
                bool yok = false;
                using (UnityWebRequest r = UnityWebRequestTexture.GetTexture(url, false))
                {
                    r.timeout = 10;
                    yield return r.SendWebRequest();
                    if (r.result == UnityWebRequest.Result.Success)
                    {
                        Texture2D t = DownloadHandlerTexture.GetContent(r);
                        // Textures 8 pixels wide or smaller count as failures. The downloaded
                        // texture is destroyed once the round copy is made.
                        if (t != null && t.width > 8) sonuc = Yuvarlak(t);
                        if (t != null) Destroy(t);
                    }
                    else if (r.responseCode == 404) yok = true;
                }
                // A 404 response sets yok, which stops retrying at once.
                if (yok) break;
            }
            if (sonuc == null && deneme < 2) yield return new WaitForSecondsRealtime(ara[deneme]);
        }
        // The waiting list is removed before viewers are notified. A failed address is not cached,
        // so a later request tries again.
        fotoBekleyen.Remove(adres);
        if (sonuc != null) fotoOnbellek[adres] = sonuc;
        foreach (Izleyici b in bek)
        {
            if (sonuc != null) { b.foto = sonuc; b.fotoDurum = 2; }
            else b.fotoDurum = 3;
        }
    }

    /// Kare kırpılmış, kenarı yumuşak 96x96 yuvarlak resim.
    private static Texture2D Yuvarlak(Texture2D ham)
    {
        // Crops the centred square of the source and samples it bilinearly into 96×96.
        Texture2D t = new Texture2D(96, 96, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        float kenar = Mathf.Min(ham.width, ham.height);
        float ox = (ham.width - kenar) / 2f / ham.width;
        float oy = (ham.height - kenar) / 2f / ham.height;
        float sx = kenar / ham.width;
        float sy = kenar / ham.height;
        Color[] px = new Color[96 * 96];
        for (int y = 0; y < 96; y++)
            for (int x = 0; x < 96; x++)
            {
                float uz = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(48f, 48f)) / 48f;
                // A texture that is not readable cannot be sampled on the CPU, so it gives a grey
                // disc.
                Color c = ham.isReadable ? ham.GetPixelBilinear(ox + (x + 0.5f) / 96f * sx, oy + (y + 0.5f) / 96f * sy) : Color.gray;
                // Alpha is (1 − distance/48) × 48, so only the outer pixel ring fades: at distance
                // 47.5 alpha is 0.5.
                c.a = Mathf.Clamp01((1f - uz) * 96f / 2f);
                px[y * 96 + x] = c;
            }
        t.SetPixels(px);
        t.Apply();
        return t;
    }

    /// Demo izleyicisi için basit yüz resmi.
    private static Texture2D DemoFoto(int n)
    {
        Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        // Hue steps by 0.137 per index, so neighbouring indices get clearly different backgrounds.
        Color ust = Color.HSVToRGB(n * 0.137f % 1f, 0.6f, 0.95f);
        Color alt = Color.HSVToRGB((n * 0.137f + 0.45f) % 1f, 0.5f, 0.55f);
        Color ten = new Color(0.98f, 0.82f, 0.68f);
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                Color c = Color.Lerp(alt, ust, y / 64f);
                float dx = x - 32f, dy = y - 28.8f;
                // A radius-15 skin disc with two dark squares and a red bar, later rounded by
                // Yuvarlak.
                if (dx * dx + dy * dy < 225f) c = ten;
                if ((Mathf.Abs(dx - 5f) < 2f || Mathf.Abs(dx + 5f) < 2f) && Mathf.Abs(dy - 4f) < 2f) c = new Color(0.15f, 0.12f, 0.1f);
                if (dy < -5f && dy > -8f && Mathf.Abs(dx) < 6f) c = new Color(0.6f, 0.2f, 0.2f);
                t.SetPixel(x, y, c);
            }
        t.Apply();
        Texture2D sonuc = Yuvarlak(t);
        // The square source is destroyed once its round copy exists.
        Destroy(t);
        return sonuc;
    }

    public void Hasar(Unit zombi, Unit hedef, int miktar)
    {
        // Credits damage only when a counted viewer zombie hits the player.
        if (zombi == null || hedef == null || !hedef.isPlayer || !sayilanZombi.Contains(zombi) || !zombiSahibi.TryGetValue(zombi, out Izleyici iz)) return;
        iz.hasar += miktar;
    }

    public void ZombiOldu(Unit zombi)
    {
        if (zombi != null && zombi.boss) Spiker.Soyle("dev_dustu");
        // Adds lifetime, and time from first hit to death, to per-category totals. For example,
        // (3, 45) plus a 15 s life gives (4, 60).
        if (zombi != null && dogum.TryGetValue(zombi, out float dt) && kategori.TryGetValue(zombi, out string kat))
        {
            YasamOlcum.TryGetValue(kat, out var y);
            YasamOlcum[kat] = (y.n + 1, y.t + (Time.time - dt));
            if (ilkVurus.TryGetValue(zombi, out float vt))
            {
                CatismaOlcum.TryGetValue(kat, out var c);
                CatismaOlcum[kat] = (c.n + 1, c.t + (Time.time - vt));
                ilkVurus.Remove(zombi);
            }
            dogum.Remove(zombi);
            kategori.Remove(zombi);
        }
        // A joined viewer's own zombie schedules a return 15–25 s later.
        if (zombi != null && sayilanZombi.Contains(zombi) && zombiSahibi.TryGetValue(zombi, out Izleyici iz) && iz.katildi)
            iz.donusT = Time.time + UnityEngine.Random.Range(15f, 25f);
        zombiSahibi.Remove(zombi);
        sayilanZombi.Remove(zombi);
        // Every zombie death reported here counts for the streamer.
        yayinciOldurme++;
    }

    public void YayinciOldu(Unit katil)
    {
        yayinciOlum++;
        Spiker.Soyle("dustu");
        // The cause is the killer's category, a generic label for untracked zombies, or
        // "bilinmiyor" when there is no killer.
        string neden = katil != null && kategori.TryGetValue(katil, out string kat) ? kat
                     : katil != null && katil.isZombie ? "çağrılan/diğer" : "bilinmiyor";
        OlumNedeni.TryGetValue(neden, out int say);
        OlumNedeni[neden] = say + 1;
        if (katil != null && zombiSahibi.TryGetValue(katil, out Izleyici iz))
        {
            iz.oldurme++;
            // A counted viewer zombie that kills the streamer adds a 500-point damage bonus.
            if (sayilanZombi.Contains(katil)) iz.hasar += 500;
            Duyuru(At(iz.ad) + " yayıncıyı yere serdi", new Color(1f, 0.3f, 0.35f), iz);
            return;
        }
        Duyuru("YAYINCI DÜŞTÜ!", new Color(1f, 0.3f, 0.35f), null);
    }

    private static string At(string ad)
    {
        // A missing name becomes @izleyici; an existing @ is not doubled.
        if (string.IsNullOrEmpty(ad)) return "@izleyici";
        return ad.StartsWith("@") ? ad : "@" + ad;
    }

    /// Hediye duyurusu: eylem adı varsa şerit anonsu ve ışık; satırda ad, hediye resmi ve eylem.
    private void HediyeDuyuru(Izleyici iz, int adet, string hediye, string eylem, Color c)
    {
        // Dev Makinist, Şok and Öfke start their own banners, so they are left out here.
        if (eylem.Length > 0 && eylem != "Dev Makinist" && eylem != "Şok" && eylem != "Öfke")
        {
            CultureInfo tr = new CultureInfo("tr-TR");
            AnBaslat(At(iz != null ? iz.ad : "") + (adet > 1 ? " ×" + adet : "") + " → " + eylem.ToUpper(tr) + "!",
                new Color(c.r * 0.12f, c.g * 0.12f, c.b * 0.14f), c, Color.Lerp(c, Color.white, 0.55f), 1.6f);
        }
        if (eylem.Length > 0) HediyeIsigi(iz);
        // The row text packs name, action and count with U+0001 separators, and OnGUI splits them
        // back. A missing gift name becomes an empty string, which still marks the row as a gift
        // row.
        duyurular.Insert(0, (At(iz != null ? iz.ad : "") + "\u0001" + eylem + "\u0001" + Mathf.Max(1, adet), c, 4.5f, iz != null ? iz.foto : null, string.IsNullOrEmpty(hediye) ? "" : hediye));
        // Only the four newest rows are kept.
        if (duyurular.Count > 4) duyurular.RemoveAt(duyurular.Count - 1);
        if (NasilOynanir.I != null && !string.IsNullOrEmpty(hediye)) NasilOynanir.I.HediyeResmi(hediye);
    }

    private void Duyuru(string s, Color c, Izleyici iz)
    {
        // Plain rows have a null gift field, which is how OnGUI tells them from gift rows.
        duyurular.Insert(0, (s, c, 4f, iz != null ? iz.foto : null, null));
        if (duyurular.Count > 4) duyurular.RemoveAt(duyurular.Count - 1);
    }

    private static Texture2D Daire()
    {
        // Built once and reused. Alpha follows the same one-pixel soft edge as Yuvarlak.
        if (daire != null) return daire;
        int n = 64;
        daire = new Texture2D(n, n, TextureFormat.RGBA32, false);
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float uz = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(n / 2f, n / 2f)) / (n / 2f);
                daire.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((1f - uz) * n / 2f)));
            }
        daire.Apply();
        return daire;
    }

    private Color A(Color c)
    {
        // Scales alpha by the current alfa, so dimmed tags fade as a whole.
        c.a *= alfa;
        return c;
    }

    private void Kutu(Rect r, Color c)
    {
        // The white pixel is created on first use and tinted through GUI.color.
        if (beyaz == null)
        {
            beyaz = new Texture2D(1, 1);
            beyaz.SetPixel(0, 0, Color.white);
            beyaz.Apply();
        }
        Color eski = GUI.color;
        GUI.color = A(c);
        GUI.DrawTexture(r, beyaz);
        GUI.color = eski;
    }

    private void Yaz(Rect r, string s, int boy, Color c, TextAnchor h)
    {
        // The style is shared and changed in place, so callers that measure text must set its size
        // first.
        if (yazi == null) yazi = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, wordWrap = false, richText = true };
        yazi.fontSize = boy;
        yazi.alignment = h;
        Color eski = GUI.color;
        // A black shadow is drawn 2 pixels down and right, at 85% of the text's alpha.
        GUI.color = new Color(0f, 0f, 0f, c.a * 0.85f * alfa);
        GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), s, yazi);
        GUI.color = A(c);
        GUI.Label(r, s, yazi);
        GUI.color = eski;
    }

    private void YazKontur(Rect r, string s, int boy, Color c, TextAnchor h)
    {
        if (yazi == null) yazi = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, wordWrap = false, richText = true };
        yazi.fontSize = boy;
        yazi.alignment = h;
        Color eski = GUI.color;
        // Outline thickness is 7% of the font size, at least 1.5 px; 23 points gives 1.61.
        float kal = Mathf.Max(1.5f, boy * 0.07f);
        GUI.color = new Color(0f, 0f, 0f, c.a * 0.55f * alfa);
        GUI.Label(new Rect(r.x + kal * 1.6f, r.y + kal * 1.6f, r.width, r.height), s, yazi);
        GUI.color = new Color(0f, 0f, 0f, c.a * 0.95f * alfa);
        // Eight copies at 45° steps around a circle form the outline.
        for (int i = 0; i < 8; i++)
        {
            float aci = i * Mathf.PI / 4f;
            GUI.Label(new Rect(r.x + Mathf.Cos(aci) * kal, r.y + Mathf.Sin(aci) * kal, r.width, r.height), s, yazi);
        }
        GUI.color = A(c);
        GUI.Label(r, s, yazi);
        GUI.color = eski;
    }

    private void Foto(Rect r, Izleyici iz)
    {
        Color eski = GUI.color;
        Color renk = iz != null ? iz.renk : Color.gray;
        GUI.color = A(renk);
        // A coloured disc 2 pixels larger on each side forms the ring around the picture.
        GUI.DrawTexture(new Rect(r.x - 2f, r.y - 2f, r.width + 4f, r.height + 4f), Daire());
        GUI.color = A(Color.white);
        if (iz != null && iz.foto != null) GUI.DrawTexture(r, iz.foto, ScaleMode.ScaleAndCrop);
        else
        {
            // Without a photo, the fill is the viewer colour at 55% brightness with the name's
            // first letter on top.
            GUI.color = new Color(renk.r * 0.55f, renk.g * 0.55f, renk.b * 0.55f, alfa);
            GUI.DrawTexture(r, Daire());
            Yaz(r, iz != null && iz.ad.Length > 0 ? iz.ad.Substring(0, 1).ToUpper() : "?", Mathf.RoundToInt(r.height * 0.55f), Color.white, TextAnchor.MiddleCenter);
        }
        GUI.color = eski;
    }

    void OnGUI()
    {
        // Draws nothing while inactive, while the HUD is hidden, or without a main camera.
        if (!aktif || g == null || Game.HudGizle) return;
        Camera cam = Camera.main;
        if (cam == null) return;
        // k is 1 at a 1080-pixel shorter side and 0.5 at 540.
        float k = Mathf.Min(Screen.width, Screen.height) / 1080f;
        bool dikey = Screen.height > Screen.width;
        Rect skorPanel = Rect.zero;
        OlayPanelEkran = Rect.zero;
        // The score panel rectangle is computed before the tags so that tags under it can be
        // dimmed; the same formulas are repeated when the panel is drawn.
        if (Ayarlar.Yazi > 0)
        {
            int say = 0;
            foreach (var iz in izleyiciler.Values) if (iz.hasar > 0) say++;
            say = Mathf.Min(dikey ? 3 : 5, say);
            float kat = dikey ? 1.5f : 1f;
            float skx = dikey ? Screen.width * GuvenSol : Screen.width - 380f * k;
            float sky = dikey ? Screen.height * (0.222f + Game.UstKay) : 120f * k;
            float skw = dikey ? Screen.width * 0.45f : 356f * k * kat;
            skorPanel = new Rect(skx, sky, skw, (52f + 46f * Mathf.Max(1, say)) * k * kat);
            SkorPanelEkran = skorPanel;
        }
        // Panellerin altında kalan etiketler soluk çizilir.
        Rect yPanel = Game.YayinciPanelEkran;
        // Returns 0.4 for a rectangle under the score panel or the streamer panel, and 1
        // otherwise.
        Func<Rect, float> saydam = rr => (skorPanel.width > 0f && skorPanel.Overlaps(rr)) || (yPanel.width > 0f && yPanel.Overlaps(rr)) ? 0.4f : 1f;

        foreach (var kv in muttefikler)
        {
            Unit u = kv.Key;
            Muttefik mu = kv.Value;
            if (u == null || u.dead) continue;
            Vector3 sp = cam.WorldToScreenPoint(new Vector3(u.x, 2.35f, u.z));
            if (sp.z < 0.5f || sp.z > 150f) continue;
            // Tag scale follows inverse depth, 14/z, clamped; portrait screens use a larger,
            // narrower range.
            float s = (dikey ? Mathf.Clamp(14f / sp.z, 1f, 1.2f) * 1.9f : Mathf.Clamp(14f / sp.z, 0.6f, 1.3f)) * k;
            float fb = 36f * s, gen = 240f * s, x = sp.x, y = Screen.height - sp.y;
            // Text width is estimated as 0.56 of the font size per character plus padding, capped
            // at the tag width.
            float ag = Mathf.Min(gen, At(mu.iz.ad).Length * 18f * s * 0.56f + 12f);
            alfa = saydam(new Rect(x - Mathf.Max(ag, fb) / 2f, y - fb - 28f * s, Mathf.Max(ag, fb), fb + 36f * s));
            Foto(new Rect(x - fb / 2f, y - fb - 28f * s, fb, fb), mu.iz);
            Yaz(new Rect(x - gen / 2f, y - 26f * s, gen, 24f * s), At(mu.iz.ad), Mathf.RoundToInt(18f * s), new Color(0.55f, 1f, 1f), TextAnchor.MiddleCenter);
            Kutu(new Rect(x - 34f * s, y + 2f, 68f * s, 6f * s), new Color(0f, 0f, 0f, 0.6f));
            Kutu(new Rect(x - 34f * s, y + 2f, 68f * s * Mathf.Clamp01(u.hp / u.maxhp), 6f * s), new Color(0.4f, 1f, 0.5f));
        }
        alfa = 1f;

        // Etiket seçimi: önce dev, sonra yeni doğanlar, sonra oyuncuya en yakınlar.
        if (Time.unscaledTime >= etiketSecT)
        {
            // The selection refreshes every 0.3 s of real time rather than every frame.
            etiketSecT = Time.unscaledTime + 0.3f;
            etiketli.Clear();
            etiketSira.Clear();
            var adaylar = new List<(Unit u, float oncelik)>();
            foreach (var kv in zombiSahibi)
            {
                Unit u = kv.Key;
                if (u == null || u.dead) continue;
                bool yeni = dogum.TryGetValue(u, out float dt) && Time.time - dt < 6f;
                // Priority is -1000 for bosses, -500 plus age for zombies under 6 s (newest
                // first), and otherwise the distance to the player.
                float oncelik = u.boss ? -1000f : yeni ? -500f + (Time.time - dt) : g.player != null ? u.Dist(g.player) : 0f;
                adaylar.Add((u, oncelik));
            }
            adaylar.Sort((a, b) => a.oncelik.CompareTo(b.oncelik));
            // Takes the first 12, plus every boss or new zombie beyond them.
            for (int i = 0; i < adaylar.Count && (i < EtiketSiniri || adaylar[i].oncelik < -100f); i++)
            {
                etiketli.Add(adaylar[i].u);
                etiketSira.Add(adaylar[i].u);
            }
        }
        etiketAlan.Clear();
        foreach (Unit u in etiketSira)
        {
            if (u == null || u.dead || !u.gameObject.activeInHierarchy || !zombiSahibi.TryGetValue(u, out Izleyici iz)) continue;
            bool oncelikli = u.boss;
            float ustY = u.boss ? 5f : u.zd != null && u.zd.id == "dev" ? 3.35f : u.zd != null && u.zd.id == "brute" ? 2.65f : 2.15f;
            Vector3 sp = cam.WorldToScreenPoint(new Vector3(u.x, ustY, u.z));
            if (sp.z < 0.5f || sp.z > 150f) continue;
            float s = (dikey ? Mathf.Clamp(14f / sp.z, 1f, 1.2f) * 1.9f : Mathf.Clamp(14f / sp.z, 0.55f, 1.25f)) * k;
            float fb = 40f * s, gen = 260f * s, x = sp.x, y = Screen.height - sp.y;
            // Tags that would reach into the camera overlay at the top are skipped.
            if (Game.KamAlan && y - fb - 33f * s < Screen.height * Game.KamAlanUst) continue;
            float ag = Mathf.Min(gen, At(iz.ad).Length * 23f * s * 0.56f + 12f);
            Rect alan = new Rect(x - ag / 2f, y - fb - 33f * s, ag, fb + 41f * s);
            bool cakisti = false;
            foreach (Rect r in etiketAlan)
                if (alan.Overlaps(r)) { cakisti = true; break; }
            // Bosses are drawn even when they overlap an earlier tag.
            if (cakisti && !oncelikli) continue;
            etiketAlan.Add(alan);
            alfa = saydam(new Rect(x - Mathf.Max(ag, fb) / 2f, y - fb - 33f * s, Mathf.Max(ag, fb), fb + 41f * s));
            Foto(new Rect(x - fb / 2f, y - fb - 33f * s, fb, fb), iz);
            YazKontur(new Rect(x - gen / 2f, y - 31f * s, gen, 29f * s), At(iz.ad), Mathf.RoundToInt(23f * s), Color.white, TextAnchor.MiddleCenter);
            float oran = Mathf.Clamp01(u.hp / u.maxhp);
            Kutu(new Rect(x - 30f * s, y + 2f, 60f * s, 6f * s), new Color(0f, 0f, 0f, 0.6f));
            Kutu(new Rect(x - 30f * s, y + 2f, 60f * s * oran, 6f * s), iz.renk);
        }
        alfa = 1f;

        // Lists viewers with damage, highest first: 3 rows on portrait screens, 5 on landscape.
        var liste = new List<Izleyici>(izleyiciler.Values);
        liste.RemoveAll(a => a.hasar <= 0);
        liste.Sort((a, b) => b.hasar.CompareTo(a.hasar));
        float o = dikey ? 1.5f : 1f;
        float px = dikey ? Screen.width * GuvenSol : Screen.width - 380f * k;
        float py = dikey ? Screen.height * (0.222f + Game.UstKay) : 120f * k;
        float pw = dikey ? Screen.width * 0.45f : 356f * k * o;
        int satirSay = Mathf.Min(dikey ? 3 : 5, liste.Count);
        int yaziMod = Ayarlar.Yazi;
        if (yaziMod > 0 && !NasilOynanir.KartAcik && !Bekleme)
        {
            Kutu(new Rect(px, py, pw, (52f + 46f * Mathf.Max(1, satirSay)) * k * o), new Color(0.03f, 0.04f, 0.1f, dikey ? 0.45f : 0.62f));
            Yaz(new Rect(px + 14f * k * o, py + 6f * k * o, pw, 40f * k * o), "EN ÇOK VURANLAR", Mathf.RoundToInt(24f * k * o), new Color(1f, 0.82f, 0.3f), TextAnchor.MiddleLeft);
            // With no damage yet, the panel shows the join hint instead of rows.
            if (satirSay == 0)
                Yaz(new Rect(px + 14f * k * o, py + 52f * k * o, pw, 36f * k * o), "Yorum: katıl", Mathf.RoundToInt(22f * k * o), Color.white, TextAnchor.MiddleLeft);
            for (int i = 0; i < satirSay; i++)
            {
                float sy = py + (50f + 46f * i) * k * o;
                Yaz(new Rect(px + 10f * k * o, sy, 30f * k * o, 42f * k * o), (i + 1).ToString(), Mathf.RoundToInt(24f * k * o), i == 0 ? new Color(1f, 0.82f, 0.3f) : Color.white, TextAnchor.MiddleCenter);
                Foto(new Rect(px + 46f * k * o, sy + 4f * k * o, 34f * k * o, 34f * k * o), liste[i]);
                string ad = At(liste[i].ad);
                if (dikey && ad.Length > 11) ad = ad.Substring(0, 10) + "…";
                Yaz(new Rect(px + 90f * k * o, sy, 180f * k * o, 42f * k * o), ad, Mathf.RoundToInt(24f * k * o), Color.white, TextAnchor.MiddleLeft);
                Yaz(new Rect(px + pw - 104f * k * o, sy, 92f * k * o, 42f * k * o), liste[i].hasar.ToString(), Mathf.RoundToInt(24f * k * o), new Color(1f, 0.5f, 0.45f), TextAnchor.MiddleRight);
            }
        }
        // The hint box shows only in text mode 2, and only when the list already has rows.
        if (yaziMod == 2 && !Bekleme && !NasilOynanir.KenarAcik && satirSay > 0)
        {
            float yw = dikey ? Screen.width * 0.45f : 360f * k;
            float yh = 50f * k * (dikey ? 1.3f : 1f);
            float yx = dikey ? Screen.width * GuvenSol : (Screen.width - yw) / 2f;
            float yy = dikey ? py + (52f + 46f * Mathf.Max(1, satirSay)) * k * o + 10f * k : Screen.height * 0.7f;
            Kutu(new Rect(yx, yy, yw, yh), new Color(0.03f, 0.04f, 0.1f, 0.5f));
            Yaz(new Rect(yx, yy, yw, yh), Yonerge[0], Mathf.RoundToInt(26f * k * (dikey ? 1.3f : 1f)), Color.white, TextAnchor.MiddleCenter);
        }

        float dw = dikey ? Screen.width * (GuvenSag - GuvenSol) : 560f * k;
        float dx = dikey ? Screen.width * GuvenSol : 24f * k;
        float dy = dikey ? Screen.height * (0.158f + Game.UstKay) : 300f * k;
        float dh = (dikey ? 56f : 46f) * k;
        // Shows 2 rows on portrait screens and 4 on landscape, hidden under the strip, a card, a
        // banner or the waiting screen.
        for (int sira = 0; sira < duyurular.Count && sira < (dikey ? 2 : 4) && yaziMod > 0 && !NasilOynanir.SeritUstte && !NasilOynanir.KartAcik && devAnT <= 0f && !Bekleme; sira++)
        {
            var du = duyurular[sira];
            // Rows fade over their last half second, and older rows draw at 80%.
            float da = Mathf.Clamp01(du.sure * 2f) * (sira == 0 ? 1f : 0.8f);
            Rect dr = new Rect(dx, dy + sira * (dh + 6f * k), dw, dh);
            // OlayPanelEkran becomes the union of the rows drawn this frame.
            OlayPanelEkran = OlayPanelEkran.width > 0f
                ? Rect.MinMaxRect(Mathf.Min(OlayPanelEkran.xMin, dr.xMin), Mathf.Min(OlayPanelEkran.yMin, dr.yMin), Mathf.Max(OlayPanelEkran.xMax, dr.xMax), Mathf.Max(OlayPanelEkran.yMax, dr.yMax))
                : dr;
            Kutu(dr, new Color(0.03f, 0.04f, 0.1f, 0.55f * da));
            Kutu(new Rect(dr.x, dr.y, 5f * k, dr.height), new Color(du.renk.r, du.renk.g, du.renk.b, da));
            string duz = du.yazi.Replace("\n", "  ");
            // On landscape the font shrinks with length: over 46 characters gives 20, over 36
            // gives 23, otherwise 26.
            int boy = Mathf.RoundToInt((dikey ? 36 : duz.Length > 46 ? 20 : duz.Length > 36 ? 23 : 26) * k);
            Color yr = Color.Lerp(du.renk, Color.white, 0.35f);
            yr.a = da;
            if (du.hediye != null)
            {
                // Hediye satırı: ad, hediye resmi, adet ve eylem.
                string[] parca = du.yazi.Split('\u0001');
                string kim = parca[0];
                string eylem = parca.Length > 1 ? parca[1] : "";
                int adet = 1;
                // A count that fails to parse becomes 0, and no multiplier is shown.
                if (parca.Length > 2) int.TryParse(parca[2], out adet);
                if (yazi == null) Yaz(new Rect(), "", boy, Color.clear, TextAnchor.MiddleLeft);
                yazi.fontSize = boy;
                float cx = dr.x + 14f * k;
                float kimW = yazi.CalcSize(new GUIContent(kim)).x;
                Yaz(new Rect(cx, dr.y, dr.width, dr.height), kim, boy, yr, TextAnchor.MiddleLeft);
                cx += kimW + 8f * k;
                Texture2D hr = NasilOynanir.I != null ? NasilOynanir.I.HediyeResmi(du.hediye) : null;
                if (hr != null)
                {
                    float hs = dr.height * 0.82f;
                    Color eski = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, da);
                    GUI.DrawTexture(new Rect(cx, dr.y + (dr.height - hs) / 2f, hs, hs), hr, ScaleMode.ScaleToFit);
                    GUI.color = eski;
                    cx += hs + 8f * k;
                }
                Yaz(new Rect(cx, dr.y, dr.xMax - cx, dr.height), (adet > 1 ? "×" + adet + "  " : "") + (eylem.Length > 0 ? "→ " + eylem : ""), boy, yr, TextAnchor.MiddleLeft);
            }
            else
            {
                Yaz(new Rect(dr.x + 14f * k, dr.y, dr.width - 20f * k, dr.height), duz, boy, yr, TextAnchor.MiddleLeft);
            }
        }
        // The bubble, info line and strip are drawn last so they sit on top.
        PanelCiz(k, dikey);
        SeritCiz(k, dikey);
    }

    /// Yayıncı tuşları: 1 selamla, 2 teşekkür, 3 efekt, 4 kamera sırası, 5 panel, Y yayını yeniden ara.
    private void PanelTuslari()
    {
        if (!panelYuklendi)
        {
            panelYuklendi = true;
            panelGizli = PlayerPrefs.GetInt("ypanel_kapali", 0) == 1;
        }
        var kb = Keyboard.current;
        // Keys are ignored while the window has no focus.
        if (kb == null || !Application.isFocused) return;
        if (kb.digit1Key.wasPressedThisFrame || kb.numpad1Key.wasPressedThisFrame) Kisiye(true, sonGelenler.Count > 0 ? sonGelenler[0] : null);
        if (kb.digit2Key.wasPressedThisFrame || kb.numpad2Key.wasPressedThisFrame) Kisiye(false, sonDestekci);
        if (kb.digit3Key.wasPressedThisFrame || kb.numpad3Key.wasPressedThisFrame) Efekt();
        if ((kb.digit4Key.wasPressedThisFrame || kb.numpad4Key.wasPressedThisFrame) && g != null) Bilgi(g.KameraSiradaki());
        if ((kb.digit5Key.wasPressedThisFrame || kb.numpad5Key.wasPressedThisFrame) && g != null) g.YayinciPanelAc();
        // Y does nothing in demo mode.
        if (kb.yKey.wasPressedThisFrame && !demo) HazirGonder();
    }

    private void Bilgi(string s)
    {
        bilgi = s;
        bilgiT = 2f;
    }

    /// Kişiye selam ya da teşekkür balonu; aynı kişiye 20 sn içinde tekrar edilmez.
    public void Kisiye(bool selam, Izleyici iz)
    {
        if (iz == null)
        {
            Bilgi(selam ? "Henüz katılan yok" : "Henüz teşekkür edilecek kimse yok");
            return;
        }
        // Greetings and thanks have separate 20 s cool-downs per user.
        string anahtar = (selam ? "s:" : "t:") + iz.kullanici;
        float simdi = Time.unscaledTime;
        if (sonKisi.TryGetValue(anahtar, out float son) && simdi - son < 20f)
        {
            Bilgi(At(iz.ad) + (selam ? " az önce selamlandı" : " az önce teşekkür aldı"));
            return;
        }
        sonKisi[anahtar] = simdi;
        balon = (selam ? "Hoş geldin " : "Teşekkürler ") + At(iz.ad) + "!";
        balonT = 3.2f;
        Spiker.Soyle(selam ? "selamla" : "tesekkur");
        Ses.Arayuz("seviye", 0.7f);
    }

    /// Oyuncunun çevresinde renkli patlama; 10 sn aralıkla ve dakikada en çok 4 kez.
    public void Efekt()
    {
        float t = Time.unscaledTime;
        // Entries older than 60 s are dropped first, then a 10 s spacing and a limit of 4 per
        // rolling minute are enforced.
        efektDakika.RemoveAll(x => t - x > 60f);
        if (t - sonEfekt < 10f)
        {
            Bilgi("Efekt: " + Mathf.CeilToInt(10f - (t - sonEfekt)) + " sn sonra");
            return;
        }
        if (efektDakika.Count >= 4)
        {
            Bilgi("Efekt sınırı: " + Mathf.CeilToInt(60f - (t - efektDakika[0])) + " sn sonra");
            return;
        }
        // The use is recorded even when there is no player or Fx.I to draw with.
        sonEfekt = t;
        efektDakika.Add(t);
        Unit p = g != null ? g.player : null;
        if (p == null || Fx.I == null) return;
        Color[] renkler =
        {
            new Color(1f, 0.3f, 0.4f), new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.85f, 1f),
            new Color(0.5f, 1f, 0.45f), new Color(0.85f, 0.45f, 1f)
        };
        for (int i = 0; i < 10; i++)
        {
            float aci = i / 10f * Mathf.PI * 2f;
            Fx.I.Burst(new Vector3(p.x + Mathf.Cos(aci) * 1.6f, 2.2f + i % 3 * 0.4f, p.z + Mathf.Sin(aci) * 1.6f), renkler[i % renkler.Length], 14, 6f);
        }
        Fx.I.Ring(new Vector3(p.x, 0.15f, p.z), 3.2f, new Color(1f, 0.85f, 0.3f), 0.5f);
        Ses.Arayuz("seviye", 0.8f);
    }

    private void PanelCiz(float k, bool dikey)
    {
        if (balonT > 0f)
        {
            // The bubble fades in over about the first 0.17 s of its 3.2 s and out over the last
            // 0.5 s.
            float a = Mathf.Clamp01(balonT * 2f) * Mathf.Clamp01((3.2f - balonT) * 6f);
            float w = dikey ? Screen.width * (GuvenSag - GuvenSol) : Mathf.Min(Screen.width - 32f * k, 900f * k);
            float h = 84f * k;
            float x = dikey ? Screen.width * GuvenSol : (Screen.width - w) / 2f;
            float y = Screen.height * (dikey ? 0.43f : 0.2f);
            Kutu(new Rect(x, y, w, h), new Color(0.05f, 0.04f, 0.02f, 0.6f * a));
            Kutu(new Rect(x, y + h - 5f * k, w, 5f * k), new Color(1f, 0.8f, 0.3f, a));
            Yaz(new Rect(x, y, w, h), balon, Mathf.RoundToInt(44f * k), new Color(1f, 0.86f, 0.35f, a), TextAnchor.MiddleCenter);
        }
        float s = k * (dikey ? 1.6f : 1.25f);
        // Promo recording hides the info line but not the bubble.
        if (TanitimCekimi) return;
        float taban = Screen.height * 0.7f;
        if (bilgiT > 0f)
        {
            float bw = 380f * s;
            float ba = Mathf.Clamp01(bilgiT * 3f);
            Kutu(new Rect(Screen.width - bw - 8f * s, taban - 46f * s, bw, 38f * s), new Color(0.07f, 0.09f, 0.18f, 0.85f * ba));
            Yaz(new Rect(Screen.width - bw, taban - 46f * s, bw - 16f * s, 38f * s), bilgi, Mathf.RoundToInt(18f * s), new Color(1f, 0.82f, 0.4f, ba), TextAnchor.MiddleRight);
        }
    }

    public class Olay
    {
        public Tur tur;
        public string kullanici;
        public string ad;
        public string resim;
        public string metin;
        public string hediye;
        public string hediyeResim;
        public string hediyeId;
        /// <summary>
        /// Events built without a value or count default to 1.
        /// </summary>
        public int jeton = 1;
        public int adet = 1;
        /// <summary>
        /// Set when the object is created, which can be on the socket thread inside Coz.
        /// </summary>
        public double t = Saat();
    }

    public class Izleyici
    {
        public string kullanici;
        public string ad;
        public string resim;
        public Texture2D foto;
        public Color renk;
        public int hasar;
        public int oldurme;
        public int zombi;
        public int destek;
        public bool katildi;
        /// 0 yok, 1 iniyor, 2 hazır, 3 alınamadı.
        public int fotoDurum;
        /// <summary>
        /// Set when the viewer joins or returns.
        /// </summary>
        public float sonZombi = -99f;
        /// <summary>
        /// -1 means no return is pending; KatilanDonus picks viewers whose time has passed.
        /// </summary>
        public float donusT = -1f;
    }

    private class Muttefik
    {
        public Izleyici iz;
        /// <summary>
        /// Seconds left, counted down in MuttefikTick and reset when the same role is gifted again.
        /// </summary>
        public float kalan;
        public Destek tur;
    }

    [Serializable]
    public class JKisi
    {
        public string id;
        public string name;
        public string avatar;
        public string foto;
    }

    [Serializable]
    public class JHediye
    {
        public string giftName;
        public string giftImage;
    }

    [Serializable]
    public class JEsleme
    {
        /// <summary>
        /// Older mapping format, kept next to the newer hediyeler list; SunucuAyarlari accepts
        /// either.
        /// </summary>
        public HediyeEsleme[] hediyeEslemesi;
        public JAksiyon[] hediyeler;
        public string bilinmeyenHediye;
    }

    [Serializable]
    public class JAksiyon
    {
        public string hediye;
        public string hediyeId;
        public string aksiyon;
    }

    [Serializable]
    public class JMesaj
    {
        public string type;
        public string text;
        public string durum;
        public string giftName;
        /// <summary>
        /// A string even for numeric ids, because JsonDuzelt quotes them before parsing.
        /// </summary>
        public string giftId;
        public string giftImage;
        public JHediye[] gifts;
        public bool ok;
        public bool demo;
        public bool spiker;
        public int count;
        public int diamonds;
        public JKisi user;
        public JEsleme ayarlar;
        /// <summary>
        /// Raw message text, excluded from serialization. SunucuAyarlari searches it to see which
        /// fields were present.
        /// </summary>
        [NonSerialized]
        public string ham;
    }
}

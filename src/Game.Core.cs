using UnityEngine;
using UnityEngine.Rendering;

public partial class Game : MonoBehaviour
{
    public static Game I;

    // Sahne boş başlar: dünya kodla kurulur, Game kendi nesnesinde doğar.
    [RuntimeInitializeOnLoadMethod]
    static void Olustur()
    {
        new GameObject("Game").AddComponent<Game>();
    }

    void Awake()
    {
        I = this;
        // Efektler parçacıklarını kendi nesnesinin altında kurar; dünya kurulmadan önce hazır olmalı.
        gameObject.AddComponent<Fx>();
    }

    void Start()
    {
        BuildWorld();
        ShowMenu();
    }

    // ---------- sabitler ----------
    const float KamEgim = 21f;          // varsayılan kamera eğimi (derece)
    public const float KamAlanUst = 0.3f;      // kamera alanının kapladığı üst pay (ekran boyunun oranı)
    const float Hassasiyet = 0.12f;     // fare bakış hassasiyeti (derece / piksel)
    const float KamAlanKayma = 0.16f;   // kamera alanı açıkken görüntünün ve arayüzün aşağı kayması
    const float StudyoX = 400f;         // menü stüdyosunun dünya x'i
    const float StageX = 200f;          // menü sahnesinin dünya x'i
    const float OmuzYukseklik = 1.5f;   // kameranın baktığı omuz yüksekliği

    // ---------- maç ----------
    public Unit player;
    public Camera cam;
    public float shake;
    public bool tiktok, zombieMode;
    public int wave;

    public static bool KamAlan, HudGizle, EscAcik;
    public static Rect YayinciPanelEkran;
    public static System.Action TestKare;

    // ölçüm sayaçları
    public static int OlcSaldiri, OlcZombiDogan, OlcZombiOlen, OlcYardimciOlen, OlcYakinSayisi, OlcAlinanVurus;
    public static int OlcSaldiranSimdi, OlcSaldiranEnCok, OlcAlinanHasar, OlcVerilenHasar;
    public static float OlcYakinSure, OlcGenelSure;

    State state;
    Transform matchRoot, previewRoot, arenaKok;
    Rig previewRig;
    int view, combo, zkills, seri, earned, sekme, lookSkip;
    float t, time, spawnT, inter, stopT, comboT, flash, banT, salT, kasaT, camYaw, kalpT, pickT;
    bool salgin, salginIstek, tiktokIstek, demoIstek, sonDuyuru, duzRenk;
    bool duraklatildi, locked, aimOk;
    Vector3 aim;
    Unit sonKalan;

    // TikTok kamera yönetmeni
    Unit kamBekleyen, kamSonOnemli, kamHedef;
    int kamBekleyenOnc, kamPlan;
    float kamBekleyenT, kamPlanBas, kamYayilimT, kamGenelHedefEk, kamGenelEk;

    // dünya
    Volume postFx;
    Material studyoMat, studyoHale;
    bool sisVar;
    Color gokRenk;

    // arayüz
    float VW, gs;
    GUIStyle st, golgeSt, dilekSt, yuvB, yuvK, parlakSt, onaySt, kodSt, kodMesajSt;
    static Texture2D gradUst;
    string onayMod;
    bool kodEkrani, kodBekle, kodYuklendi, ayarAcik, rehberAcik, dilekAcik, hakkindaAcik, onayGidiyor;
    float kodTekrarT, dilekT;
    bool hataDinle, hataEkrani;
    string hataSon = "";

    // Açı: +x'ten +z'ye radyan (Unit.ang gibi); camYaw ise +z'den saat yönüne derece.
    public float CamAng { get { return (90f - camYaw) * Mathf.Deg2Rad; } }

    // Girişi (x = yan, y = ileri) kameranın yönüne göre dünya x/z'sine çevirir.
    public Vector2 CamRelative(Vector2 move)
    {
        float a = CamAng;
        float fx = Mathf.Cos(a), fz = Mathf.Sin(a);
        return new Vector2(fz * move.x + fx * move.y, -fx * move.x + fz * move.y);
    }

    // Fare kilidi; duraklat ile oyun durur (Esc menüsü). Kilitlemek duraklamayı da bitirir.
    void Kilit(bool kilitle, bool duraklat = false)
    {
        if (duraklatildi && !duraklat) ZamanSifirla();
        locked = kilitle;
        Cursor.lockState = kilitle ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !kilitle;
        // kilitlenince gelen ilk fare sıçraması bakışı savurmasın
        if (kilitle) lookSkip = 3;
        duraklatildi = duraklat;
        if (duraklat)
        {
            EscAcik = true;
            Time.timeScale = 0f;
            AudioListener.pause = true;
        }
    }

    // Üçüncü şahıs kamera: dt 0 ise anında yerine oturur.
    void CamPlace(float dt)
    {
        if (player == null) return;
        // Kamera alanı (yayıncı kamerası üstte) yalnız yayında geçerli.
        KamAlan = tiktok && Ayarlar.V.kameraAlani;
        if (tiktok) KameraYonet(dt);
        bool dikey = cam.aspect < 1f;
        // yakın planda hedef birim, yoksa oyuncu
        Unit odak = tiktok && kamPlan == 1 && kamHedef != null && !kamHedef.dead ? kamHedef : player;
        float boy = odak.rig != null ? odak.rig.scale : 1f;
        float uzak = dikey ? DikeyUzak : camDist;
        if (tiktok) uzak = kamPlan == 1 ? uzak * 0.75f * boy : uzak + kamGenelEk;
        camCur = dt <= 0f ? uzak : Mathf.Lerp(camCur, uzak, 1f - Mathf.Exp(-5f * dt));
        float egim = dikey ? DikeyEgim + camPitch - KamEgim : camPitch;
        float yaw = camYaw + (dikey ? DikeyYan : 0f);
        Vector3 merkez = odak.Pos + Vector3.up * (OmuzYukseklik * boy + (dikey ? DikeyYukseklik : 0f));
        Quaternion q = Quaternion.Euler(egim, yaw, 0f);
        Vector3 pos = merkez - q * Vector3.forward * camCur;
        pos.y = Mathf.Max(pos.y, 0.2f);   // yerin altına inmesin
        if (shake > 0f)
        {
            pos += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shake * 0.12f;
            shake = Mathf.Max(0f, shake - dt * 2.2f);
        }
        cam.fieldOfView = dikey ? DikeyFov : 60f;
        cam.transform.position = pos;
        cam.transform.rotation = q;
        // Kamera alanı açıkken görüntü ekran boyunun UstKay kadarı aşağı kayar.
        cam.ResetProjectionMatrix();
        if (KamAlan)
        {
            Matrix4x4 p = cam.projectionMatrix;
            p.m12 = UstKay * 2f;
            cam.projectionMatrix = p;
        }
        // kamera ile odak arasına giren arena parçaları saydamlaşır
        KameraSaydam.Guncelle(cam.transform.position, odak.Pos, state == State.Play);
    }

    // Yeşil sahne: oyunda arka plan düz yeşil, sis kapalı, arena gizli; kapatınca geri gelir.
    void YesilEkran()
    {
        bool yesil = Ayarlar.V.yesilEkran && state != State.Menu;
        if (arenaKok != null && arenaKok.gameObject.activeSelf == yesil) arenaKok.gameObject.SetActive(!yesil);
        if (yesil)
        {
            cam.backgroundColor = Yesil;
            RenderSettings.fog = false;
        }
        else if (cam.backgroundColor == Yesil)
        {
            cam.backgroundColor = gokRenk;
            // menüde sis kapalı kalır (ShowMenu)
            if (state != State.Menu) RenderSettings.fog = sisVar;
        }
    }

    // Hatalar ve istisnalar zamanlanır: 10 sn içinde 10 tanesi hata ekranını açar.
    void HataDinle(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Error && type != LogType.Exception) return;
        float tn = Time.unscaledTime;
        hataZaman.Enqueue(tn);
        while (hataZaman.Count > 0 && tn - hataZaman.Peek() > 10f) hataZaman.Dequeue();
        if (hataZaman.Count < 10) return;
        hataEkrani = true;
        string ilk = (condition ?? "").Split('\n')[0];
        hataSon = ilk.Length > 120 ? ilk.Substring(0, 120) : ilk;
    }

    void HataGUI()
    {
        Fill(new Rect(0, 0, VW, 1080), new Color(0.05f, 0.02f, 0.03f, 0.9f));
        Lbl(new Rect(0, 330, VW, 90), "BİR HATA OLUŞTU", 60, new Color(1f, 0.42f, 0.35f));
        Lbl(new Rect(0, 430, VW, 40), "Oyun art arda hata veriyor. Sürerse oyunu yeniden başlat.", 24, Color.white);
        if (hataSon.Length > 0) Lbl(new Rect(20, 480, VW - 40, 34), hataSon, 18, new Color(1, 1, 1, 0.6f));
        if (Dugme(new Rect(VW / 2f - 150f, 560, 300, 70), "DEVAM ET", KA.Hex("3a4660"), KA.Hex("262e42"), 26))
        {
            hataEkrani = false;
            hataZaman.Clear();
        }
    }

    // ortalanmış etiket
    void Lbl(Rect r, string s, int size, Color c)
    {
        Lbl(r, s, size, c, TextAnchor.MiddleCenter);
    }
}

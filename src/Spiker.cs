using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Oyun-içi olaylarda kayıtlı anonsları çalar. Liste ve kayıtlar oyunun yanındaki spiker/
/// klasöründen, yoksa sunucudan gelir. TikTok modunda uzun süre olay olmazsa bir kez "bosta"
/// anonsu istenir. Anons oyun sesiyle karışmasın diye çalarken Ses.Kis düşürülür,
/// bittiğinde geri alınır.
/// </summary>
public class Spiker : MonoBehaviour
{
    public static Spiker I;
    public static bool Izin;
    public static float SonOlayT = -99f;
    public static bool Acik
        => Izin || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-spiker") >= 0;

    /// <summary>Oyun "olay oldu" der; boşta sayacı buradan sıfırlanır.</summary>
    public static void Olay() { SonOlayT = Time.unscaledTime; }

    Dictionary<string, List<string>> liste;
    readonly Dictionary<string, AudioClip> klip = new Dictionary<string, AudioClip>();
    readonly Dictionary<string, float> sonCalma = new Dictionary<string, float>();
    readonly Dictionary<string, List<string>> karisik = new Dictionary<string, List<string>>();
    readonly Dictionary<string, float> dosyaSon = new Dictionary<string, float>();
    readonly Queue<(string anahtar, float zaman)> bekleyen = new Queue<(string, float)>();
    public const float AnonsArasi = 8f;
    public const float TekrarYok = 900f; // 15 dk — bir kayıt o aralığa girmeden kendisi tekrar edilmiyor
    public const float BostaOlaysiz = 30f; // bu kadar olaysız kalırsa "konuş" denir
    public const float BostaAra = 60f;     // iki boşta anonsu arası en az bu kadar
    float sonBitis = -99f, sonBaslama = -99f, sonBosta = -99f;
    AudioSource kaynak;
    bool caliyor;

    // --- ÖLÇÜM: hangi klip ne zaman oynatıldı ---
    public static int OlcCalinan, OlcSessiz, OlcBosta;
    public static readonly List<string> OlcSira = new List<string>();

    public static void Kur()
    {
        if (!I)
        {
            // Survives scene loads; one instance serves the whole session.
            var go = new GameObject("Spiker"); DontDestroyOnLoad(go);
            I = go.AddComponent<Spiker>();
        }
    }

    void Awake()
    {
        kaynak = gameObject.AddComponent<AudioSource>();
        kaynak.playOnAwake = false; kaynak.spatialBlend = 0f; // oyunun sesiyle karışmasın
        // Keeps playing while AudioListener.pause is set.
        kaynak.ignoreListenerPause = true; // animasyon donmuşken de devam
    }

    public static void Soyle(string anahtar)
    {
        if (!Acik || string.IsNullOrEmpty(anahtar)) return;
        Kur(); I.Iste(anahtar);
    }

    void Iste(string anahtar)
    {
        float t = Time.unscaledTime;
        // An idle request must not count as an event, or it would reset its own timer.
        if (anahtar != "bosta") SonOlayT = t; // oyun kendi sesini yollarken de "olay var" say
        // Aynı anahtar art arda gelmesin
        float s;
        // Selamla/teşekkür daha sık çalabilir: 5 saniye; diğerleri 20 saniye.
        float arasi = (anahtar == "selamla" || anahtar == "tesekkur") ? 5f : 20f;
        // Throttled per key from enqueue time: 5 s for greetings and thanks, 20 s otherwise.
        if (sonCalma.TryGetValue(anahtar, out s) && t - s < arasi) return;
        foreach (var k in bekleyen) if (k.anahtar == anahtar) return;
        // At most two waiting lines; extra requests are dropped, not delayed.
        if (bekleyen.Count >= 2) return;
        // Stamped even if the line is later dropped as stale or turns out silent.
        sonCalma[anahtar] = t; // kuyruğa alırken tutan = gerçekten çalan (aksi halde kare başı aynısı dolardı)
        bekleyen.Enqueue((anahtar, t));
        // The list loads lazily on the first request; yukleniyor prevents a second load.
        if (liste == null && !yukleniyor) StartCoroutine(ListeYukle());
    }

    bool yukleniyor;
    void Update()
    {
        float t = Time.unscaledTime;
        // "Bosta" — uzun süre hiç olay yokken BİR kez "konuş" denir
        if (Acik && !caliyor && bekleyen.Count == 0 && TikTokMod.I != null && TikTokMod.I.aktif
            && t - Mathf.Max(SonOlayT, sonBitis) >= BostaOlaysiz && t - sonBosta >= BostaAra)
        {
            sonBosta = t; OlcBosta++;
            Iste("bosta");
        }
        // Bayatlamış istekler, çalma yokken ve son başlangıçtan beri yeterince zaman geçmişse atılır.
        while (bekleyen.Count > 0 && t - bekleyen.Peek().zaman > 6f && !caliyor && t >= sonBaslama + AnonsArasi) bekleyen.Dequeue();
        if (caliyor || liste == null || bekleyen.Count == 0) return;
        if (t < sonBitis + 1.5f) return; // klipler arası nefes
        if (t < sonBaslama + AnonsArasi) return;
        var k = bekleyen.Dequeue();
        StartCoroutine(Cal(k.anahtar));
    }

    /// <summary>Bir anahtarın kayıtları DESTE halinde karıştırılır; TekrarYok içinde çalınmamış
    /// ilk kayıt seçilip destenin sonuna alınır. Hepsi yakın zamanda çaldıysa yalnız
    /// selamla/teşekkür için en eski olan zorlanır; diğerlerinde hiçbiri seçilmez.</summary>
    string KayitSec(string anahtar, List<string> l)
    {
        List<string> deste;
        // The deck is reshuffled (Fisher–Yates) when the list length changes.
        if (!karisik.TryGetValue(anahtar, out deste) || deste.Count != l.Count)
        {
            deste = new List<string>(l);
            for (int i = deste.Count - 1; i > 0; i--) { int j = UnityEngine.Random.Range(0, i + 1); string tmp = deste[i]; deste[i] = deste[j]; deste[j] = tmp; }
            karisik[anahtar] = deste;
        }
        float t = Time.unscaledTime;
        for (int i = 0; i < deste.Count; i++)
        {
            float s; if (!dosyaSon.TryGetValue(deste[i], out s) || t - s >= TekrarYok)
            { string d = deste[i]; deste.RemoveAt(i); deste.Add(d); return d; }
        }
        // Tümü pencere-içi → selamla/teşekkür için en eski olanı zorla seç.
        if (anahtar == "selamla" || anahtar == "tesekkur")
        {
            int enEski = 0; float enSon = float.MaxValue;
            for (int i = 0; i < deste.Count; i++)
            { float s; float y = dosyaSon.TryGetValue(deste[i], out s) ? s : -1f; if (y < enSon) { enSon = y; enEski = i; } }
            string d = deste[enEski];
            deste.RemoveAt(enEski); deste.Add(d);
            return d;
        }
        return null;
    }

    System.Collections.IEnumerator Cal(string anahtar)
    {
        List<string> l;
        if (!liste.TryGetValue(anahtar, out l) || l.Count == 0) { OlcSessiz++; yield break; }
        string dosya = KayitSec(anahtar, l);
        if (dosya == null) { OlcSessiz++; yield break; }
        // Set before the download so Update does not start another line meanwhile.
        caliyor = true; sonBaslama = Time.unscaledTime;
        AudioClip c;
        if (!klip.TryGetValue(dosya, out c))
        {
            // Local files get no query; server requests carry the code. Any extension other than
            // .ogg or .wav is fetched as MPEG.
            string yol = taban + Uri.EscapeDataString(dosya) + (taban.StartsWith("file:") ? "" : "?kod=" + Uri.EscapeDataString(KKBaglanti.Kod));
            using (var r = UnityWebRequestMultimedia.GetAudioClip(yol,
                        dosya.EndsWith(".ogg") ? AudioType.OGGVORBIS : (dosya.EndsWith(".wav") ? AudioType.WAV : AudioType.MPEG)))
            {
                r.timeout = 12;
                yield return r.SendWebRequest();
                c = null;
                if (r.result == UnityWebRequest.Result.Success)
                {
                    try { c = DownloadHandlerAudioClip.GetContent(r); }
                    catch (Exception) { c = null; }
                }
                // A failed file stays cached as null and is not retried this session.
                klip[dosya] = c; // başarısızlık da önbelleğe — her tur yeniden denenmesin
            }
        }
        if (!c) { caliyor = false; OlcSessiz++; yield break; }
        Ses.KisUygula(0.45f);
        // Tracks the master slider: Genel 0.6 plays at full volume, and higher values clamp to 1.
        kaynak.volume = Mathf.Clamp01(Ses.Genel / 0.6f);
        kaynak.clip = c; kaynak.Play();
        OlcCalinan++; dosyaSon[dosya] = Time.unscaledTime;
        OlcSira.Add(dosya + "@" + Time.unscaledTime.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        // A 0.3 s tail before the game sound comes back up.
        yield return new WaitForSecondsRealtime(c.length + 0.3f);
        Ses.KisUygula(1f);
        sonBitis = Time.unscaledTime; caliyor = false;
    }

    // Liste biçimi: "anahtar": ["dosya1.ogg", "dosya2.ogg"]
    static readonly Regex DiziSatir = new Regex(@"""([^""]+)""\s*:\s*\[([^\]]*)\]");
    static readonly Regex Tirnak = new Regex(@"""([^""]+)""");
    string taban;

    System.Collections.IEnumerator ListeYukle()
    {
        yukleniyor = true;
        // Oyunun yanındaki spiker/ klasöründe liste varsa o, yoksa sunucu.
        string elden = System.IO.Path.Combine(System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..")), "spiker");
        string json = null;
        if (System.IO.File.Exists(System.IO.Path.Combine(elden, "liste.json")))
            try { json = System.IO.File.ReadAllText(System.IO.Path.Combine(elden, "liste.json")); taban = new Uri(elden + System.IO.Path.DirectorySeparatorChar).AbsoluteUri; }
            catch (Exception) { json = null; }
        if (json == null)
        {
            taban = KKBaglanti.Sunucu + "/oyna/lunapark/spiker/";
            using (var r = UnityWebRequest.Get(taban + "liste.json?kod=" + Uri.EscapeDataString(KKBaglanti.Kod)))
            {
                r.timeout = 10; yield return r.SendWebRequest();
                if (r.result == UnityWebRequest.Result.Success) json = r.downloadHandler.text;
            }
        }
        // Set even after a failed load, so later requests play nothing and count as silent instead
        // of reloading.
        liste = new Dictionary<string, List<string>>();
        if (!string.IsNullOrEmpty(json))
            foreach (Match m in DiziSatir.Matches(json))
            {
                var d = new List<string>();
                foreach (Match t in Tirnak.Matches(m.Groups[2].Value)) d.Add(t.Groups[1].Value);
                // Empty arrays are skipped; a repeated key keeps the last one.
                if (d.Count > 0) liste[m.Groups[1].Value] = d;
            }
        yukleniyor = false;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tüm oyunun oynadığı sesler. Bir grubun birden çok klibi varsa herhangi birini çalar;
/// grup yoksa sessiz kalır — yani SesYeni/ klasöründe dosya olmadan bile
/// Luna bozulmadan çalışır.
///
/// Eklemek için yalnızca:  SesYeni/grup_1.ogg … _3.ogg   (aynı seste varyant)
///                          SesYeni/grup.ogg              (tek varyantsa)
/// </summary>
public static class Ses
{
    /// <summary>
    /// Group name to its clip variants; a group with one file holds a single clip.
    /// </summary>
    static readonly Dictionary<string, List<AudioClip>> gruplar = new Dictionary<string, List<AudioClip>>();
    static readonly List<AudioSource> havuz = new List<AudioSource>();
    /// <summary>
    /// Entries are never removed; a source keeps the last group it played, so counts below also
    /// check isPlaying.
    /// </summary>
    static readonly Dictionary<AudioSource, string> kaynakGrup = new Dictionary<AudioSource, string>(); // hangi grubun sesi
    static AudioSource muzik;
    static Transform kok;
    static int sira;

    public static float Genel = 0.6f;      // kullanıcı kaydırıcısı — iki set de buna uyar
    public static float MuzikSes = 0.55f;  // temanın kendi seviyesi
    public static float Kis = 1f;          // otomatik kısma (spiker konuşurken oyun sesi) 0–1
    /// <summary>
    /// Volume is base × master × music slider / 0.6 × duck. With the defaults, 0.5 × 0.6 × 0.6 /
    /// 0.6 × 1 = 0.3, and a duck of 0.45 gives 0.135.
    /// </summary>
    public static void KisUygula(float k) { Kis = k; if (muzik) muzik.volume = muzikTaban * Genel * MuzikCarpan / 0.6f * Kis; }
    /// <summary>
    /// Divided by 0.6 elsewhere, so the default slider value gives a factor of exactly 1.
    /// </summary>
    public static float MuzikCarpan = 0.6f; // kullanıcı müzik kaydırıcısı — tema uzunluğu/seviyesi değişse de orantı sabit
    public static bool MuzikAcik = true;
    static string calanMuzik = "";
    static float muzikTaban = 0.5f;

    /// <summary>SesYeni klasörü yüklenip içinde "yumruk" varsa açılır. Ayarla ya da -sesyeni ile istenir.</summary>
    public static bool YeniSet { get; private set; }

    /// <summary>Kullanıcının kaydırıcıları — bir kez, her iki set için de.</summary>
    public static void Duzey(float genel, float muzikC)
    {
        Genel = Mathf.Clamp01(genel);
        MuzikCarpan = Mathf.Clamp01(muzikC);
        if (muzik) { KisUygula(Kis); muzik.mute = !MuzikAcik; }
    }

    /// <summary>Aynı gruptan en fazla bu kadar ses aynı anda çalar — çok sesin üst üste
    /// gelmesine karşı.</summary>
    public const int AyniAnda = 3;

    /// <summary>Adın sonundaki numarayı ayıklar: "zombi_yeme_2" → grup "zombi_yeme".
    /// Çok-varyantlı kayıtlar için — bütünü bir grup sayılırsa hepsi çakışıp tek ses gibi duyuluyordu.</summary>
    static void Yukle(string klasor, bool ustuneYaz)
    {
        var ham = new Dictionary<string, List<AudioClip>>();
        foreach (var c in Resources.LoadAll<AudioClip>(klasor))
        {
            string ad = c.name, grup = ad;
            int son = ad.LastIndexOf('_');
            // Only a numeric suffix after an underscore that is not the first character is
            // stripped: "zombi_yeme_2" → "zombi_yeme", while "zombi_yeme" stays whole because
            // "yeme" is not a number.
            if (son > 0 && int.TryParse(ad.Substring(son + 1), out _)) grup = ad.Substring(0, son);
            if (!ham.TryGetValue(grup, out var l)) ham[grup] = l = new List<AudioClip>();
            l.Add(c);
        }
        foreach (var kv in ham)
            if (ustuneYaz || !gruplar.ContainsKey(kv.Key)) gruplar[kv.Key] = kv.Value;
    }

    public static void Kur(Transform host)
    {
        kok = new GameObject("Sesler").transform; kok.SetParent(host, false);
        gruplar.Clear(); havuz.Clear(); kaynakGrup.Clear();
        // Tek, ortak kaynak: Ses/
        Yukle("Ses", true);
        // Yeni set ayrı bir klasörden gelir; o klasörde aynı ad varsa öncelik onda.
        if (Ayarlar.V.sesSeti == "yeni" || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-sesyeni") >= 0)
        {
            Yukle("SesYeni", true);
            // The check runs on the merged dictionary, so a "yumruk" group from either folder
            // turns the new set on.
            YeniSet = gruplar.ContainsKey("yumruk");
        }
        // Fixed pool of 32; when every source is busy, the next one in round-robin order is taken
        // over.
        for (int i = 0; i < 32; i++) // kaynak HAVUZU — aynı an birçok ses
        {
            var s = new GameObject("Kaynak").AddComponent<AudioSource>();
            s.transform.SetParent(kok, false); s.playOnAwake = false;
            s.spatialBlend = 0.55f; // hafif konumsal — uzaktaki olaylar daha uzaktan; sol/sağ algısı
            s.rolloffMode = AudioRolloffMode.Linear;
            // Doppler is off so a moving camera does not bend the pitch.
            s.minDistance = 4f; s.maxDistance = 45f; s.dopplerLevel = 0f;
            havuz.Add(s);
        }
        muzik = new GameObject("Muzik").AddComponent<AudioSource>();
        muzik.transform.SetParent(kok, false); muzik.loop = true; muzik.playOnAwake = false;
        muzik.spatialBlend = 0f; // müzik her yerden aynı duyulur
        MuzikAcik = Ayarlar.V.muzikAcik;
        muzik.mute = !MuzikAcik;
    }

    public static bool Var(string grup) => gruplar.ContainsKey(grup);

    /// <summary>Yeni sette yeniGrup varsa onu çalar; yoksa (verilmişse) eskiGrup'u.</summary>
    public static bool Ya(string yeniGrup, string eskiGrup, Vector3 konum, float ses = 1f, float perde = 1f, float yayilim = 0.08f)
    {
        // New-set clips always play at their recorded pitch; perde only applies to the old group.
        if (YeniSet && gruplar.ContainsKey(yeniGrup)) return Cal(yeniGrup, konum, ses, 1f, yayilim);
        return eskiGrup != null && Cal(eskiGrup, konum, ses, perde, yayilim);
    }

    /// <summary>Yalnız YENİ set açıkken çalar; yeni set yoksa sessiz kalır.</summary>
    public static bool Yeni(string grup, Vector3 konum, float ses = 1f, float yayilim = 0.08f)
        => YeniSet && Cal(grup, konum, ses, 1f, yayilim);

    /// <summary>grup adındaki sesi verilen konumdan çalar. Döner: çaldı mı.</summary>
    public static bool Cal(string grup, Vector3 konum, float ses = 1f, float perde = 1f, float yayilim = 0.08f)
    {
        // Yeni sette karşılığı olan eski adlar yeni sese yönlendirilir.
        if (YeniSet && Yonlendir.TryGetValue(grup, out var yeniAd) && gruplar.ContainsKey(yeniAd))
        { grup = yeniAd; perde = 1f; }
        // False before Kur has run, or for an unknown or empty group.
        if (havuz.Count == 0 || !gruplar.TryGetValue(grup, out var l) || l.Count == 0) return false;
        // Without a main camera, distances are measured from the world origin.
        Vector3 dinleyici = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
        // AYNI gruptan en fazla AyniAnda ses — doluysa en uzak olan susturulur,
        // yeni ses ondan da uzaksa sessizce atlanır.
        int n = 0; AudioSource enUzak = null; float enUzakD = -1f;
        foreach (var kv in kaynakGrup)
        {
            if (kv.Value != grup || !kv.Key.isPlaying) continue;
            n++;
            // Squared distances are enough for comparing and save the square root.
            float u = (kv.Key.transform.position - dinleyici).sqrMagnitude;
            if (u > enUzakD) { enUzakD = u; enUzak = kv.Key; }
        }
        AudioSource s = null;
        if (n >= AyniAnda)
        {
            // On a tie or when the new sound is farther, the new sound is dropped rather than
            // cutting one off.
            if (enUzak == null || (konum - dinleyici).sqrMagnitude >= enUzakD) return false;
            s = enUzak; s.Stop();
        }
        // Search starts at sira and moves sira past the chosen source, spreading reuse across the
        // pool.
        if (s == null) for (int i = 0; i < havuz.Count; i++) { var b = havuz[(sira + i) % havuz.Count]; if (!b.isPlaying) { s = b; sira = (sira + i + 1) % havuz.Count; break; } }
        // Every source is busy: the one at sira is taken over whatever its group, and its group
        // entry is overwritten below.
        if (s == null) { s = havuz[sira]; sira = (sira + 1) % havuz.Count; }
        s.transform.position = konum;
        s.clip = l[Random.Range(0, l.Count)];
        // ±10% loudness jitter. With ses 1, Genel 0.6 and Kis 1, the volume lands between 0.54 and
        // 0.6.
        s.volume = Mathf.Clamp01(ses * Genel * Kis * Random.Range(0.9f, 1f));
        // Sık tekrarlanan seslerde (ayak sesi, pat) peş peşe aynı tınlama gelmesin diye
        // perde hafifçe oynatılıyor; yayilim ne kadar oynayacağını belirler.
        float dev = Mathf.Max(0.06f, yayilim);
        s.pitch = perde * Random.Range(1f - dev, 1f + dev);
        s.spatialBlend = 0.55f;
        s.Play();
        kaynakGrup[s] = grup;
        return true;
    }

    /// <summary>
    /// Used only by Cal, only with the new set on, and only when the target group exists; Ya's
    /// new-set path skips it.
    /// </summary>
    static readonly Dictionary<string, string> Yonlendir = new Dictionary<string, string> {
        {"vurus","yumruk_agir"}, {"vurus_hafif","yumruk"}, {"inilti","zombi_hasar"}, {"olum","zombi_olum"},
        {"boss_vurus","dev_vurus"}, {"seviye","can_dolma"}, {"yetenek","gucluadam"}
    };

    /// <summary>Yeni sette o ses yoksa HİÇ çalma — yedek olarak eski setten oynatma YAPILMIYOR.</summary>
    public static bool YeniUI(string grup, float ses = 0.6f)
        => YeniSet && Arayuz(grup, ses);

    /// <summary>Arayüz sesi: dinleyici konumundan çalar.</summary>
    public static bool Arayuz(string grup, float ses = 0.6f)
    {
        Vector3 p = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
        return Cal(grup, p, ses, 1f, 0.02f);
    }

    public static void Muzik(string ad, float ses = -1f)
    {
        if (!muzik) return;
        if (ses < 0f) ses = MuzikSes; // temanın kendi seviyesi
        // Aynı müzik zaten çalıyorsa klibi yeniden atayıp başa sarma; yalnız seviyeyi güncelle.
        muzikTaban = ses; muzik.mute = !MuzikAcik;
        if (calanMuzik == ad && muzik.isPlaying) { KisUygula(Kis); return; }
        // A missing theme stops the music and clears the name, so a later call for it starts
        // fresh.
        if (!gruplar.TryGetValue(ad, out var l) || l.Count == 0) { muzik.Stop(); calanMuzik = ""; return; }
        calanMuzik = ad;
        // Music always uses the first variant; there is no random pick.
        muzik.clip = l[0];
        KisUygula(Kis);
        muzik.Play();
    }
}

/*
 * Validates a game code tied to this device against a server and keeps the result in static fields
 * that other code reads. The flow is: Yukle restores a saved code and the time of the last good
 * check, then Dogrula runs as a coroutine and sets D, Mesaj and the user fields from the reply. A
 * successful check is written back to disk by Kaydet, and that saved time lets Dogrula treat the
 * code as valid for up to CevrimdisiSaat hours when the server cannot be reached. Sunucu and Cihaz
 * are computed once and cached; AkisAdresi and RehberOnay reuse them along with the current Kod.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

// Oyun kodu: cihaza bağlı, sunucuda doğrulanır.
// Son başarılı doğrulamadan sonra CevrimdisiSaat boyunca internet olmadan da aynı kodla devam edilir.

public static class KKBaglanti
{
    public const string VarsayilanSunucu = "https://canli.oyunsunucu.example";
    public const string OyunKimligi = "lunapark";
    public const float CevrimdisiSaat = 72f;        // bu süre boyunca internet gerekmez

    /// <summary>
    /// Copied from the demo flag of the last successful Dogrula reply; it stays false until one
    /// arrives.
    /// </summary>
    public static bool SunucuDemo;
    /// <summary>
    /// Lazy caches for Sunucu and Cihaz. Once filled they are never recomputed for the rest of the
    /// process.
    /// </summary>
    private static string sunucu;
    private static string cihaz;

    // ----------------------------------------------------------------- ayarlar

    public static string Sunucu
    {
        // Reads the command line once. The loop stops one short of the end so a trailing "-sunucu"
        // with no value is ignored, and if the flag appears more than once the last value wins.
        // Only a value taken from the flag is trimmed of trailing slashes.
        get
        {
            if (sunucu != null) return sunucu;
            sunucu = VarsayilanSunucu;
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "-sunucu") sunucu = args[i + 1].TrimEnd('/');
            return sunucu;
        }
    }

    public static string AkisAdresi
    {
        get
        {
            string s = Sunucu;
            string ws = s.StartsWith("https://") ? "wss://" + s.Substring(8)
                     : s.StartsWith("http://")  ? "ws://" + s.Substring(7) : s;
            return ws + "/ws?kod=" + Uri.EscapeDataString(Kod) + "&cihaz=" + Cihaz
                        + "&oyun=lunapark&surum=" + Uri.EscapeDataString("1.1.5");
        }
    }

    public static string Cihaz
    {
        // SHA-256 of a fixed prefix plus the device identifier, keeping only the first 16 of the
        // 32 bytes. The result is always 32 lowercase hex characters, so it can go into URLs
        // unescaped and does not change between runs on the same device.
        get
        {
            if (cihaz != null) return cihaz;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] b = sha.ComputeHash(Encoding.UTF8.GetBytes("lk-cihaz|" + SystemInfo.deviceUniqueIdentifier));
                var sb = new StringBuilder();
                for (int i = 0; i < 16; i++) sb.Append(b[i].ToString("x2"));
                cihaz = sb.ToString();
            }
            return cihaz;
        }
    }

    // ------------------------------------------------------------ doğrulama

    public enum Durum { Yok, Kontrol, Gecerli, Gecersiz, Ulasilamadi }

    /// <summary>
    /// Shared results of the last check. KalanGun stays -1 until a successful reply supplies a
    /// value.
    /// </summary>
    public static Durum D = Durum.Yok;
    public static string Kod = "";
    public static string Mesaj = "";
    public static string Kullanici = "";
    public static int KalanGun = -1;

    /// <summary>
    /// JsonUtility target for every server reply. Here kod carries the error code that HataMetni
    /// turns into text, not the game code.
    /// </summary>
    [Serializable]
    private class Yanit
    {
        public bool ok, demo, sinirsiz, spiker;
        public string mesaj, oyun, kullanici, kod;
        public int kalanGun = -1;
    }

    // Kodu LK-XXXX-XXXX biçimine getirir (bağlantı gerekmez)
    public static string KodDuzelt(string k)
    {
        // YALNIZ A-Z ve 0-9 kalsın
        const string Alfabe = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // Null becomes empty. Upper-casing happens before filtering, so "lk ab12-cd34" becomes
        // "LKAB12CD34"; it has 10 characters starting with two letters, so it is returned as
        // "LK-AB12-CD34". Dashes and spaces in the input are always dropped.
        var sb = new System.Text.StringBuilder();
        string up = (k ?? "").ToUpperInvariant();
        for (int i = 0; i < up.Length; i++)
        {
            char ch = up[i];
            if (ch < 128 && Alfabe.IndexOf(ch) >= 0) sb.Append(ch);
        }
        string s = sb.ToString();

        // 10 karakter ve iki harfle başlıyorsa tireleri ekle
        if (s.Length == 10 && !char.IsDigit(s[0]) && !char.IsDigit(s[1]))
            return s.Substring(0, 2) + "-" + s.Substring(2, 4) + "-" + s.Substring(6);
        // Any other length, or a code that starts with a digit, is returned without dashes.
        return s;
    }

    public static bool BicimDogru(string k)
    {
        // Because the filter removes every dash, a 12-character result with dashes at 2 and 7 can
        // only come from the 10-character branch of KodDuzelt.
        k = KodDuzelt(k);
        return k.Length == 12 && k[2] == '-' && k[7] == '-';
    }

    // --------------------------------------------------------- kayıtlı kod

    private static string Yol => System.IO.Path.Combine(Application.persistentDataPath, "kod.json");

    [Serializable] private class Kayit { public string kod; public long sonDogrulama; }

    /// <summary>
    /// A missing, unreadable or malformed file leaves Kod and sonDogrulama as they were, because
    /// every exception is swallowed. A saved code is normalised again on load.
    /// </summary>
    public static void Yukle()
    {
        try
        {
            if (!System.IO.File.Exists(Yol)) return;
            var kayit = JsonUtility.FromJson<Kayit>(System.IO.File.ReadAllText(Yol));
            if (kayit != null && !string.IsNullOrEmpty(kayit.kod))
            {
                Kod = KodDuzelt(kayit.kod);
                sonDogrulama = kayit.sonDogrulama;
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Writes the current Kod together with the time of the last successful check. Write errors are
    /// ignored silently.
    /// </summary>
    private static void Kaydet()
    {
        try
        {
            var kayit = new Kayit { kod = Kod, sonDogrulama = sonDogrulama };
            System.IO.File.WriteAllText(Yol, JsonUtility.ToJson(kayit));
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Clears the in-memory code and status and deletes the saved file.
    /// </summary>
    public static void Unut()
    {
        Kod = ""; D = Durum.Yok;
        try { if (System.IO.File.Exists(Yol)) System.IO.File.Delete(Yol); } catch (Exception) { }
    }

    // ----------------------------------------------------------- sunucuyla

    private static long sonDogrulama;             // DateTime.ToBinary: son başarılı doğrulama

    /// <summary>
    /// Must be run as a coroutine. D is Kontrol while the request is pending, and Mesaj is cleared
    /// first so that a successful check leaves it empty.
    /// </summary>
    public static IEnumerator Dogrula(string kod)
    {
        Kod = KodDuzelt(kod);
        Mesaj = ""; D = Durum.Kontrol;

        // A badly formatted code fails at once, without a network request.
        if (!BicimDogru(Kod))
        {
            D = Durum.Gecersiz;
            Mesaj = "Kod LK-XXXX-XXXX biçiminde olmalı.";
            yield break;
        }

        string url = Sunucu + "/durum?kod=" + Uri.EscapeDataString(Kod) + "&cihaz=" + Cihaz
                   + "&oyun=lunapark&surum=" + Uri.EscapeDataString("1.1.5");
        using (UnityWebRequest r = UnityWebRequest.Get(url))
        {
            r.timeout = 10;
            yield return r.SendWebRequest();

            // Only transport failures, unreadable data and 5xx codes count as offline. A 4xx reply
            // falls through to JSON parsing, so the server's own error body decides the result.
            bool internetYok = r.result == UnityWebRequest.Result.ConnectionError
                            || r.result == UnityWebRequest.Result.DataProcessingError
                            || r.responseCode >= 500;
            // Offline grace period: a check that succeeded 70 hours ago still yields Gecerli,
            // while one 73 hours ago yields Ulasilamadi. A sonDogrulama of 0 means no check has
            // ever succeeded.
            if (internetYok)
            {
                // 72 saat içinde bir kez doğrulandıysa aynı kodla devam
                bool enson = sonDogrulama > 0
                             && (DateTime.UtcNow - DateTime.FromBinary(sonDogrulama)).TotalHours < CevrimdisiSaat
                             && KodDuzelt(kod) == Kod;
                D = enson ? Durum.Gecerli : Durum.Ulasilamadi;
                Mesaj = "İnternet bağlantısı yok, yeniden deneniyor…";
                yield break;
            }

            Yanit y = null;
            // A body that cannot be parsed is reported as unreachable rather than invalid.
            try { y = JsonUtility.FromJson<Yanit>(r.downloadHandler.text); }
            catch (Exception) { }
            if (y == null)
            {
                D = Durum.Ulasilamadi; Mesaj = "Sunucudan beklenmeyen yanıt.";
                yield break;
            }
            if (!y.ok)
            {
                D = Durum.Gecersiz;
                // The server's message is preferred; without one, the error code is mapped by
                // HataMetni.
                Mesaj = string.IsNullOrEmpty(y.mesaj) ? HataMetni(y.kod) : y.mesaj;
                yield break;
            }
            // A reply with no game id is accepted; only a different id is rejected.
            if (!string.IsNullOrEmpty(y.oyun) && y.oyun != OyunKimligi)
            {
                D = Durum.Gecersiz;
                Mesaj = "Bu kod başka bir oyuna ait. Lunapark Kıyameti için LK- ile başlayan oyun kodunu yaz.";
                yield break;
            }
            D = Durum.Gecerli;
            SunucuDemo = y.demo;
            Spiker.Izin = y.spiker;
            Kullanici = y.kullanici ?? "";
            KalanGun = y.kalanGun;
            // Only this success path updates the offline timestamp and persists the code.
            sonDogrulama = DateTime.UtcNow.ToBinary();
            Kaydet();
        }
    }

    /// Rehber onayını sunucuya kaydeder; sonucu geri çağırmayla bildirir.
    /// Coroutine: oyun thread'ini kilitlemez; hata/timeout'ta sade mesajla başarısız döner.
    public static IEnumerator RehberOnay(string mod, System.Action<bool, string> sonuc)
    {
        // Double quotes are removed from both values so neither can end its JSON string early.
        string govde = "{\"kod\":\"" + Kod.Replace("\"", "") + "\",\"oyun\":\"" + OyunKimligi
                     + "\",\"mod\":\"" + (mod ?? "").Replace("\"", "") + "\"}";
        using (UnityWebRequest r = new UnityWebRequest(Sunucu + "/api/rehber-onay", "POST"))
        {
            r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(govde));
            r.downloadHandler = new DownloadHandlerBuffer();
            r.SetRequestHeader("Content-Type", "application/json");
            r.timeout = 10;
            yield return r.SendWebRequest();
            bool ok = false;
            string hata = "";
            // Only a transfer that succeeded with a parsed reply whose ok is true counts as
            // success. A 4xx or 5xx reply is not Success, so its body is never read.
            if (r.result == UnityWebRequest.Result.Success)
            {
                Yanit y = null;
                try { y = JsonUtility.FromJson<Yanit>(r.downloadHandler.text); } catch (Exception) { }
                ok = y != null && y.ok;
                hata = y?.mesaj ?? "";
            }
            else hata = r.responseCode > 0 ? "sunucu " + r.responseCode : "bağlantı yok";
            // The callback always runs exactly once. On failure the text is the server message,
            // "sunucu" plus the HTTP code, "bağlantı yok" when there was no HTTP response, or
            // "kaydedilemedi" as the last fallback.
            sonuc(ok, ok ? "" : (string.IsNullOrEmpty(hata) ? "kaydedilemedi" : hata));
        }
    }

    public static string HataMetni(string kod)
    {
        // Unknown codes and null both produce the generic invalid-code text.
        switch (kod)
        {
            case "SURESI_DOLDU":  return "Oyun kodunun süresi doldu.";
            case "BASKA_CIHAZ":   return "Bu kod başka bir cihazda açık.";
            case "CIHAZ_SINIRI":  return "Bu kod en fazla cihaz sayısına ulaştı.";
            case "BAKIM":         return "Sunucu bakımda, biraz sonra dene.";
            default:              return "Oyun kodu geçersiz.";
        }
    }
}

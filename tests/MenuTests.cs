using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using static Oyun;

// The menu jobs as the player clicks them: settings, the settings file, the guide, wish and about
// pages, the in-match Esc menu and the end screen.
public class MenuTests
{
    // Each settings row changes what it names; KAPAT closes the page; the file holds every change;
    // camera area and green background show in the match started next.
    [Fact]
    public void AyarlarSatirlari() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Tik("AYARLAR");
        Tik("720x1280");
        Assert.Equal((720, 1280), (Screen.width, Screen.height));
        Tik("Az");
        Assert.Equal(1, Ayarlar.Yazi);
        Tik("Açık");
        Assert.True(Ayarlar.V.kameraAlani);
        Tik("−");
        Tik("+", 1);
        Tik("Müzik: Kapalı");
        Assert.Equal((0.5f, 0.7f, true), (Ses.Genel, Ses.MuzikCarpan, Ses.MuzikAcik));
        Tik("Oynat: Kapalı");
        Tik("Devralma: Açık");
        Tik("OTO simgesi: Kapalı");
        Assert.Equal((true, false, true), (OtoOynat.Acik, Ayarlar.V.devralma, Ayarlar.V.otoSimge));
        Assert.Equal(8, Ayarlar.AyniAndaSaldiran);
        Tik("Kolay");
        Assert.Equal(6, Ayarlar.AyniAndaSaldiran);
        Tik("Zor");
        Assert.Equal(11, Ayarlar.AyniAndaSaldiran);
        Tik("Yeşil");
        Tik("Orta");
        Assert.Equal(1f, QualitySettings.lodBias);
        Tik("30");
        Assert.Equal(30, Application.targetFrameRate);
        Tik("Sınırsız");
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.Equal(JsonUtility.ToJson(Ayarlar.V, true), File.ReadAllText(Path.Combine(Oyun.Klasor, "Ayarlar.json")));

        Tik("KAPAT");
        Assert.Null(Oyun.Bul("Pencere boyutu"));
        Tik("CANLI YAYINI BAŞLAT");
        Tik("ÜCRETSİZ DENE (DEMO)");
        Host.RunFrames(3);
        Assert.True(Game.KamAlan);
        Assert.Equal(new Color(0f, 1f, 0f), Game.I.cam.backgroundColor);
    });

    // First run writes the defaults; on the next start the file's values win, missing keys keep
    // their defaults and the old default gift mapping becomes the new one (an edited one stays); a
    // file that can't be read is not overwritten; -pencere on the player's command line wins over
    // the file.
    [Fact]
    public void AyarDosyasi() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        string yol = Path.Combine(Oyun.Klasor, "Ayarlar.json");
        Assert.Equal(JsonUtility.ToJson(new AyarVeri(), true), File.ReadAllText(yol));

        var eski = new[] { "Finger Heart", "Can", "Parmak Kalp", "Can", "Hand Hearts", "CanTam", "El Kalpleri", "CanTam",
            "Confetti", "Silah", "Konfeti", "Silah", "Sunglasses", "Zirh", "Güneş Gözlüğü", "Zirh", "Doughnut", "Jonglor",
            "Donut", "Jonglor", "Perfume", "Sihirbaz", "Parfüm", "Sihirbaz", "Corgi", "Palyaco", "Money Gun", "GucluAdam",
            "Para Tabancası", "GucluAdam", "Hat and Mustache", "Akrobat", "Şapka ve Bıyık", "Akrobat" };
        string Esleme(string[] e) => "[" + string.Join(",", Enumerable.Range(0, e.Length / 2)
            .Select(i => "{\"hediye\":\"" + e[2 * i] + "\",\"etki\":\"" + e[2 * i + 1] + "\"}")) + "]";
        File.WriteAllText(yol, "{\"zorluk\":\"zor\",\"pencere\":\"540x960\",\"hediyeEslemesi\":" + Esleme(eski) + "}");
        // the next start: a fresh process has no settings loaded yet
        typeof(Ayarlar).GetField("veri", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Host.Reset(Oyun.Klasor);
        Host.Boot(typeof(Game).Assembly);
        Host.RunFrames(5);
        Assert.Equal((540, 960), (Screen.width, Screen.height));
        Assert.Equal(11, Ayarlar.AyniAndaSaldiran);
        Assert.Equal(0.6f, Ayarlar.V.ses);
        Assert.Equal(JsonUtility.ToJson(new AyarVeri(), true).Replace("\"zorluk\": \"normal\"", "\"zorluk\": \"zor\"")
            .Replace("\"pencere\": \"otomatik\"", "\"pencere\": \"540x960\""), File.ReadAllText(yol));

        eski[1] = "CanTam";
        File.WriteAllText(yol, "{\"hediyeEslemesi\":" + Esleme(eski) + "}");
        Ayarlar.Yukle();
        Assert.Equal(("Finger Heart", "CanTam", 17), (Ayarlar.V.hediyeEslemesi[0].hediye, Ayarlar.V.hediyeEslemesi[0].etki, Ayarlar.V.hediyeEslemesi.Length));

        // a file with a syntax error runs on the defaults and is left as written
        File.WriteAllText(yol, "{\"zorluk\":\"zor\",,}");
        Ayarlar.Yukle();
        Assert.Equal(8, Ayarlar.AyniAndaSaldiran);
        Assert.Equal("{\"zorluk\":\"zor\",,}", File.ReadAllText(yol));

        // the player process itself, with the file asking for 540x960
        string dir = Path.Combine(Oyun.Klasor, "oyuncu");
        Directory.CreateDirectory(Path.Combine(dir, "run"));
        File.WriteAllText(Path.Combine(dir, "run", "Ayarlar.json"), "{\"pencere\":\"540x960\"}");
        var p = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "-pencere", "720x1280" },
            WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        });
        p.StandardInput.Write("frames 3\nscreen\nquit\n");
        p.StandardInput.Close();
        string cikti = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000));
        Assert.Contains(cikti.Split('\n'), l => l.EndsWith(" " + OyunBilgi.Baslik) && l.Split(' ')[2] == "720");
    });

    // The guide page: Kapalı and the gift-action switch save at once; Sabit asks first: Vazgeç keeps
    // the old mode, Anladım saves it with the code (SunucuTests sees it reach the server).
    [Fact]
    public void RehberSayfasi() => Kutu.Calistir(() =>
    {
        Oyun.SunucuAdresi("http://127.0.0.1:5581");
        Oyun.Baslat();
        // the player types a code (no server answers) and goes back
        Tik("CANLI YAYINI BAŞLAT");
        Host.Type("LKABCDEFGH");
        Host.Key("return");
        for (int i = 0; i < 200 && KKBaglanti.D == KKBaglanti.Durum.Kontrol; i++) Host.Wait(0.05f);
        Tik("GERİ");

        Tik("AYARLAR");
        Tik("Nasıl oynanır  ›");
        Tik("Kapalı");
        Tik("Kapalı (acil durum)");
        Assert.Equal(("kapali", false), (Dosya().rehberModu, Dosya().hediyeEylemleri));
        Tik("Sabit");
        Assert.NotNull(Oyun.Bul("TikTok kısıtlamalarında iade yapılmaz."));
        Tik("Vazgeç");
        Assert.Null(Oyun.Bul("TikTok kısıtlamalarında iade yapılmaz."));
        Assert.Equal("kapali", Dosya().rehberModu);
        Tik("Sabit");
        Tik("Anladım");
        Assert.Equal(("sabit", "LK-ABCD-EFGH"), (Dosya().rehberModu, Dosya().rehberOnayKod));
        Tik("GERİ");
        Assert.NotNull(Oyun.Bul("Pencere boyutu"));
    });

    // The wish page lists the six wishes and copies their text to the clipboard.
    [Fact]
    public void DilekSayfasi() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Tik("AYARLAR");
        Tik("İzleyici Dilekleri listesini göster");
        var d = Game.DilekListesi();
        Assert.Equal(6, d.GetLength(0));
        for (int i = 0; i < 6; i++) { Assert.True(Var(d[i, 0])); Assert.True(Var(d[i, 1])); }
        Assert.Equal(3, Host.Screen().Count(s => s.EndsWith(" zombi tarafı")));
        Assert.Equal(3, Host.Screen().Count(s => s.EndsWith(" yayıncının tarafı")));
        Tik("Metni panoya kopyala");
        Assert.Equal(Game.DilekMetni(), GUIUtility.systemCopyBuffer);
        Assert.StartsWith("Gül: Zombi ol, saldır!\nCorgi: Zombileri öfkelendir!\n", GUIUtility.systemCopyBuffer);
        Assert.True(Var("Kopyalandı ✓"));
        Tik("GERİ");
        Assert.NotNull(Oyun.Bul("Pencere boyutu"));
    });

    // The about page and its KAPAT.
    [Fact]
    public void HakkindaSayfasi() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Tik("HAKKINDA");
        Assert.True(Var("Sürüm 1.1.5"));
        Assert.True(Var("Bu oyun TikTok ile bağlantılı değildir."));
        Tik("KAPAT");
        Assert.False(Var("Sürüm 1.1.5"));
        Assert.True(Var("CANLI YAYINI BAŞLAT"));
    });

    // In the demo match: Esc pauses; difficulty and camera area rows change those settings; DEVAM ET
    // and Esc resume; KODU DEĞİŞTİR lands on the code screen; MENÜYE DÖN ends the match.
    [Fact]
    public void EscMenusu() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Tik("CANLI YAYINI BAŞLAT");
        Tik("ÜCRETSİZ DENE (DEMO)");
        Host.RunFrames(30);
        Host.Key("escape");
        Assert.True(Var("MENÜ"));
        Assert.Equal(0f, Time.timeScale);
        Tik("Zor");
        Tik("Açık", 1);
        Assert.Equal((11, true), (Ayarlar.AyniAndaSaldiran, Dosya().kameraAlani));
        Tik("DEVAM ET");
        Assert.False(Var("MENÜ"));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Game.KamAlan);
        Host.Key("escape");
        Assert.True(Var("MENÜ"));
        Host.Key("escape");
        Assert.False(Var("MENÜ"));
        Assert.Equal(1f, Time.timeScale);

        Host.Key("escape");
        Tik("KODU DEĞİŞTİR");
        Assert.True(Var("OYUN KODU"));
        Assert.Equal("Menu", Durum());
        Tik("ÜCRETSİZ DENE (DEMO)");
        Host.RunFrames(30);
        Host.Key("escape");
        Tik("MENÜYE DÖN");
        Assert.True(Var("MAÇTAN ÇIKILDI"));
        Assert.Equal("End", Durum());
    });

    // The end screen after a demo match the auto-player played: its text, gold and best wave kept in
    // PlayerPrefs and read back on the next start (no new record then), TEKRAR OYNA starts the demo
    // again and GÜÇLENDİR / MENÜ returns to the menu.
    [Fact]
    public void BitisEkrani() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Tik("Otomatik oynat: Kapalı");
        Tik("CANLI YAYINI BAŞLAT");
        Tik("ÜCRETSİZ DENE (DEMO)");
        for (int i = 0; i < 3600 && Alan<int>("zkills") < 3; i++) Host.RunFrames(1);   // auto-play kills a few
        Host.Key("escape");
        Tik("MENÜYE DÖN");
        int zk = Alan<int>("zkills"), altin = Alan<int>("earned");
        Assert.True(zk > 0 && altin >= 4 * zk, zk + " " + altin);
        Assert.True(Var(@"Ulaşılan dalga: 1  (yeni rekor)\nÖldürülen zombi: " + zk + @"\nKazanılan altın: " + altin), string.Join("\n", Host.Screen()));
        Tik("GÜÇLENDİR / MENÜ");
        Assert.True(Var("CANLI YAYINI BAŞLAT"), string.Join("\n", Host.Screen()));

        Host.Reset(Oyun.Klasor);
        Host.Boot(typeof(Game).Assembly);
        Host.RunFrames(5);
        Assert.Equal((300 + altin, 1), (KA.Gold, KA.Best));
        Tik("CANLI YAYINI BAŞLAT");
        Tik("ÜCRETSİZ DENE (DEMO)");
        Host.RunFrames(600);
        Host.Key("escape");
        Tik("MENÜYE DÖN");
        int altin2 = Alan<int>("earned");
        Assert.True(Var(@"Ulaşılan dalga: 1\nÖldürülen zombi: " + Alan<int>("zkills") + @"\nKazanılan altın: " + altin2), string.Join("\n", Host.Screen()));
        Assert.Equal(300 + altin + altin2, KA.Gold);
        Tik("TEKRAR OYNA");
        Assert.Equal(("Play", true, true), (Durum(), Game.I.tiktok, TikTokMod.I.demo));
        Assert.True(Var("CANLI YAYIN BAŞLADI"), string.Join("\n", Host.Screen()));
    });

    static string Metin(string satir) => satir.Split(' ', 5)[4];
    static bool Var(string metin) => Host.Screen().Any(l => Metin(l) == metin);
    static AyarVeri Dosya()
    {
        var v = new AyarVeri();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Oyun.Klasor, "Ayarlar.json")), v);
        return v;
    }
    static T Alan<T>(string ad) => Oyun.Alan<T>(Game.I, ad);
    static string Durum() => Alan<object>("state").ToString();
}

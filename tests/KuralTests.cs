using System.Reflection;
using UnityEngine;
using Xunit;

// The rules the game's own new parts add: auto-play (toggle, takeover), the pause lock, the error
// screen, the boxer's uppercut and the juggler's club rain.
public class KuralTests
{
    const BindingFlags Her = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static object Al(string ad) => Oyun.Alan<object>(Game.I, ad);

    // Starts the game with the server pointed at 127.0.0.1 (as -sunucu would), on the main menu.
    static Game Baslat()
    {
        Oyun.SunucuAdresi("http://127.0.0.1:5281");
        return Oyun.Baslat();
    }

    // The demo stream from the menu, as the player starts it: the streamer is the boxer.
    static void Demo()
    {
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Oyun.Tikla("ÜCRETSİZ DENE (DEMO)");
        Host.RunFrames(10);
    }

    // Every other unit to the far wall and the streamer unhurt for 3 s, so no blow stuns it and
    // nothing but its own skill reaches the zombie put beside it; a stun already running ends.
    static void Uzaklastir(Game g)
    {
        foreach (Unit u in g.units) if (u != g.player) u.x = -38f;
        g.player.inv = 3f;
        Host.RunFrames(30);
    }

    [Fact]
    public void OtoOynatMenudenVeF10IleAcilipKapanirVeKaydedilir() => Kutu.Calistir(() =>
    {
        Baslat();
        Oyun.Tikla("Otomatik oynat: Kapalı");
        Assert.NotNull(Oyun.Bul("Otomatik oynat: Açık"));
        Ayarlar.Yukle();                       // the settings file holds it
        Assert.True(Ayarlar.V.otomatikOynat);
        Demo();
        Assert.True(In.Oto && In.Bot);         // the bot drives the streamer
        Host.Key("f10");
        Assert.False(OtoOynat.Acik || In.Oto || In.Bot);
        Ayarlar.Yukle();
        Assert.False(Ayarlar.V.otomatikOynat);
        Host.Key("f10");
        Assert.True(In.Oto && In.Bot);
    });

    [Fact]
    public void DevralmaInsanGirdisiyleOyuncuyaGecer8SnSonraBotaDoner() => Kutu.Calistir(() =>
    {
        Baslat();
        Oyun.Tikla("Otomatik oynat: Kapalı");
        Demo();
        Host.Hold("w", 3);
        Assert.True(In.Elle);
        Assert.False(In.Bot);
        Host.RunFrames(60 * 7);
        Assert.False(In.Bot);                  // still the player's before 8 s
        Host.RunFrames(70);
        Assert.True(In.Bot);
        Assert.False(In.Elle);
        // with takeover off a key press leaves the bot driving
        Ayarlar.V.devralma = false;
        Host.Hold("w", 3);
        Assert.True(In.Bot);
    });

    [Fact]
    public void EscDuraklatirKilitVeZamanSifirlaGeriAlir() => Kutu.Calistir(() =>
    {
        Baslat();
        Demo();
        Assert.True((bool)Al("locked"));
        Host.Key("escape");
        Assert.True((bool)Al("duraklatildi") && Game.EscAcik && AudioListener.pause);
        Assert.Equal(0f, Time.timeScale);
        Assert.False((bool)Al("locked"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Host.Key("escape");                    // Kilit(true) ends the pause
        Assert.False((bool)Al("duraklatildi") || Game.EscAcik || AudioListener.pause);
        Assert.Equal(1f, Time.timeScale);
        Assert.True((bool)Al("locked"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    });

    [Fact]
    public void HataEkraniYalnizArtArdaHatalardaAcilir() => Kutu.Calistir(() =>
    {
        Baslat();
        for (int i = 0; i < 12; i++) { Debug.LogError("seyrek " + i); Host.RunFrames(90); }
        Assert.Null(Oyun.Bul("BİR HATA OLUŞTU"));
        for (int i = 0; i < 10; i++) Debug.LogError("art arda " + i);
        Host.RunFrames(1);
        Assert.NotNull(Oyun.Bul("BİR HATA OLUŞTU"));
        Assert.NotNull(Oyun.Bul("art arda 9"));
        Oyun.Tikla("DEVAM ET");
        Assert.Null(Oyun.Bul("BİR HATA OLUŞTU"));
    });

    [Fact]
    public void BoksorunBecerisiAparkatlaZombiyiHavayaKaldirir() => Kutu.Calistir(() =>
    {
        Game g = Baslat();
        Demo();
        Host.Key("f7");
        Unit p = g.player;
        Assert.Equal("boksor", p.ch.id);
        Uzaklastir(g);
        Unit z = g.SpawnZombie(2, p.x, p.z + 1.5f);   // a brute next to the streamer
        Host.Key("q");
        float enYuksek = 0f;
        for (int i = 0; i < 40; i++) { Host.RunFrames(1); enYuksek = Mathf.Max(enYuksek, z.y); }
        Assert.True(z.hp < z.maxhp);
        Assert.True(enYuksek > 1.5f, "zombi kalkmadı: " + enYuksek);
    });

    [Fact]
    public void JonglorunLobutYagmuruYakindakiDusmaniVurur() => Kutu.Calistir(() =>
    {
        Game g = Baslat();
        typeof(Game).GetMethod("StartMatch", Her).Invoke(g, new object[] { true });   // zombie waves
        Host.RunFrames(5);
        g.Hurt(g.player, 1e6f, null, false);
        Host.RunFrames(2);
        Assert.NotNull(Oyun.Bul("ROLÜNÜ SEÇ"));
        Host.Key("digit1");                                  // the first card: Jonglör
        Host.RunFrames(60 * 6);
        Unit p = g.player;
        Assert.False(p.dead);
        Assert.Equal("basketbolcu", p.ch.id);
        Uzaklastir(g);
        Unit z = g.SpawnZombie(2, p.x, p.z - 6f);            // behind, out of its reach
        int once = Game.OlcVerilenHasar;
        Host.Key("q");
        Host.RunFrames(60);
        Assert.True(z.hp < z.maxhp);
        Assert.True(Game.OlcVerilenHasar > once);
    });
}

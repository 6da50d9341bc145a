using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static Oyun;

// Play from the player: the streamer's controls, stream shortcuts, demo keys, auto-play, the
// announcer, the gift table and the leaderboard. Demo matches start from the menu buttons; live
// matches call StartTikTok(false) (no code passes the licence check) against the server stand-in,
// which the test starts on 127.0.0.1.
public class OyunTests
{
    // Mouse movement turns the camera while locked and W then walks the new way, the wheel zooms,
    // the left button and the right button's charged hold hurt a zombie in reach, E puts a carried
    // box over the nearest zombie, Space jumps, Q the skill; a zombie finished off falls one way.
    [Fact]
    public void YayinciKontrolleri() => Kutu.Calistir(() =>
    {
        Game g = Demo();
        Unit p = g.player;
        Uzaklastir(g);
        Host.RunFrames(30);       // a blow from before has passed
        Host.MouseMove(750, 0);   // a quarter turn right: forward is now +x
        float x = p.x, z = p.z;
        Host.Hold("w", 30);
        Assert.True(p.x - x > 1f && Math.Abs(p.z - z) < p.x - x);
        float uzak = Alan<float>(g, "camDist");
        Host.Scroll(120);
        Assert.True(Alan<float>(g, "camDist") < uzak);

        Host.Key("f1");
        Unit zm = Onune(g); float can = zm.hp;
        Host.Hold("mouse.left", 10);
        Assert.True(zm.hp < can);
        Host.RunFrames(60);
        zm = Onune(g); can = zm.hp;
        Host.Hold("mouse.right", 70);
        Host.RunFrames(30);
        Assert.True(zm.hp < can);

        Onune(g);
        g.esya[0] = 3;
        Host.Key("e");
        Assert.True(g.units.Any(u => u.isZombie && u.kutuT > 0f) && g.esya[0] == -1);
        Host.Key("space");
        Assert.True(p.y > 0f);
        Host.Key("q");
        Assert.True(p.scd > 0f);

        // a zombie finished off leaves a pushed corpse that stays fallen the same way as it slows
        zm = Onune(g);
        g.Hurt(zm, 1e6f, p, false);
        Transform ceset = Alan<Transform>(g, "matchRoot").GetComponentsInChildren<Ceset>().Last().transform;
        Host.RunFrames(30);       // past the hit-stop, fallen, still sliding
        Vector3 dusus = ceset.up;
        Host.RunFrames(60);
        Assert.True(Vector3.Angle(dusus, ceset.up) < 5f, "ceset döndü: " + Vector3.Angle(dusus, ceset.up));
    });

    // In a live match with a viewer and a gifter: 1 greets, 2 thanks, 3 plays the effect (a second
    // press waits), 4 cuts to a close shot that the director ends, 5 shows the streamer card, Y
    // sends "hazir" again, F9 turns the portrait screen to landscape.
    [Fact]
    public void YayinKisayollari() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5681);
        Game g = Canli(s);
        s.Yaz("{\"type\":\"chat\",\"user\":{\"id\":\"u1\",\"name\":\"ayse\"},\"text\":\"selam\"}");
        s.Yaz("{\"type\":\"gift\",\"user\":{\"id\":\"u2\",\"name\":\"mert\"},\"giftName\":\"Rose\",\"diamonds\":1,\"count\":1}");
        Oyun.Bekle(() => Oyun.Bul("@mert") != null, 5f);   // the gift came, so the chat before it too

        Host.Key("digit1");
        Gor("Hoş geldin @ayse!");
        Host.Key("digit2");
        Gor("Teşekkürler @mert!");
        Host.Key("digit3");
        Assert.Null(Oyun.Bul("Efekt:"));
        Host.Key("digit3");
        Gor("Efekt: 10 sn sonra");
        Host.Key("digit4");
        Gor("Kamera: yakın plan");
        Host.RunFrames(5 * 60 + 10);
        Assert.Equal(0, Alan<int>(g, "kamPlan"));
        Assert.Null(Satir("YAYINCI"));
        Host.Key("digit5");
        Assert.NotNull(Satir("YAYINCI"));
        Host.Key("y");
        Gor("Yayın yeniden aranıyor…");
        Oyun.Bekle(() => s.Hazir == 2, 3f);
        Assert.True(Screen.width < Screen.height);
        Host.Key("f9");
        Host.RunFrames(2);
        Assert.True(Screen.width > Screen.height);
    });

    // Demo keys: F7 stops the automatic fake viewers, F1 a viewer joins as a zombie, F3 a small
    // gift brings Şekerci, F4 a mid gift the bear, F5 a big gift the Dev Makinist, F8 a support
    // gift; F12 saves a screenshot with test keys on.
    [Fact]
    public void DemoTuslari() => Kutu.Calistir(() =>
    {
        Game g = Demo();
        Assert.False(Alan<bool>(TikTokMod.I, "otomatik"));
        var izleyiciler = Alan<Dictionary<string, TikTokMod.Izleyici>>(TikTokMod.I, "izleyiciler");
        int Say(string id) => g.units.Count(u => u.isZombie && !u.dead && u.zd.id == id && u.label.StartsWith("@"));
        int katilan = izleyiciler.Values.Count(i => i.katildi);
        // A viewer who already joined does not join again: F1 names a random fake viewer.
        for (int i = 0; i < 3 && izleyiciler.Values.Count(v => v.katildi) == katilan; i++) Host.Key("f1");
        Assert.Equal(katilan + 1, izleyiciler.Values.Count(i => i.katildi));
        int ayi = Say("dev"), dev = Say("boss"), destek = izleyiciler.Values.Sum(i => i.destek);
        Host.Key("f8");
        var once = g.units.ToList();
        Host.Key("f3");   // Şekerci come at once (a helper from F8 may kill them soon after)
        Assert.Contains(g.units, u => !once.Contains(u) && u.zd.id == "brute" && u.label.StartsWith("@"));
        Host.Key("f4");
        Host.Key("f5");
        // Big gifts and some supports wait in the action queue, behind the demo's first automatic
        // event if that was one too (up to 4 + 2.5 + 1.5 s).
        var sira = Alan<System.Collections.ICollection>(TikTokMod.I, "buyukSira");
        for (int i = 0; i < 10 * 60 && sira.Count > 0; i++) Host.RunFrames(1);
        Assert.Equal(dev + 1, Say("boss"));
        // F8's gift is a support, or Şapka ve Bıyık, which the default mapping makes a bear.
        Assert.Equal(ayi + 2, Say("dev") + izleyiciler.Values.Sum(i => i.destek) - destek);

        Ayarlar.V.testTuslari = true;
        Host.Key("f12");
        Assert.Single(Directory.GetFiles(Path.Combine(Oyun.Klasor, "EkranGoruntuleri"), "ka_*.png"));
    });

    // "Otomatik oynat" on the menu: the demo match plays itself (the streamer moves and attacks);
    // F10 and the takeover are KuralTests'.
    [Fact]
    public void OtomatikOynat() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        Oyun.Tikla("Otomatik oynat: Kapalı");
        Game g = Demo(true);
        Unit p = g.player;
        float x = p.x, z = p.z;
        // within 20 s of play, as the viewers' zombies come in, the streamer walks and swings
        for (int i = 0; i < 20 * 60 && (Game.OlcSaldiri == 0 || Mathf.Abs(p.x - x) + Mathf.Abs(p.z - z) <= 1f); i++) Host.RunFrames(1);
        Assert.True(In.Bot);
        Assert.True(Mathf.Abs(p.x - x) + Mathf.Abs(p.z - z) > 1f);
        Assert.True(Game.OlcSaldiri > 0);
    });

    // The announcer with its permission set by the test and a recording beside the game: a stream
    // event (a small gift: "sekerci") plays it on the announcer's source and ducks the game sound
    // until it ends.
    [Fact]
    public void SpikerAnonsu() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        string klasor = Path.Combine(Oyun.Klasor, "spiker");
        Directory.CreateDirectory(klasor);
        File.WriteAllText(Path.Combine(klasor, "liste.json"), "{\"sekerci\": [\"seker1.wav\"]}");
        File.WriteAllBytes(Path.Combine(klasor, "seker1.wav"), Wav(1f));
        Spiker.Izin = true;
        Demo();
        Host.Key("f3");
        var kaynak = Alan<AudioSource>(Spiker.I, "kaynak");
        Oyun.Bekle(() => kaynak.isPlaying, 3f);
        Assert.Equal("seker1", kaynak.clip.name);
        Assert.Equal(0.45f, Ses.Kis);
        Oyun.Bekle(() => !kaynak.isPlaying, 3f);
        Host.RunFrames(30);
        Assert.Equal(1f, Ses.Kis);
    });

    // The gift table in a live match: rows for the mapped gifts whose images come through the
    // server (stubs/Sunucu/hediye-resimleri.json), a restart mid-download included; the stream's
    // "ayarlar" remaps them, a mapped gift with no image (Lion) has no row, and "giftlist" adds its
    // image.
    [Fact]
    public void HediyeTablosu() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5682);
        Game g = Canli(s);
        // the stream restarted while the images are still on their way: they come all the same
        var iniyor = Alan<HashSet<string>>(NasilOynanir.I, "iniyor");
        for (int i = 0; i < 2000 && iniyor.Count == 0; i++) { Host.RunFrames(1); System.Threading.Thread.Sleep(5); }
        Assert.NotEmpty(iniyor);
        g.StartTikTok(false);
        Oyun.Bekle(() => Satir("ZOMBİ OL") != null && Satir("CAN") != null && Satir("ŞOK") != null, 8f);   // Rose, Finger Heart, Confetti

        s.Yaz("{\"type\":\"ayarlar\",\"ayarlar\":{\"hediyeler\":[{\"hediye\":\"Lion\",\"aksiyon\":\"Can\"},{\"hediye\":\"Rose\",\"aksiyon\":\"Sok\"}]}}");
        Oyun.Bekle(() => Satir("ZOMBİ OL") == null, 4f);
        Assert.NotNull(Satir("ŞOK"));
        Assert.Null(Satir("CAN"));

        s.Yaz("{\"type\":\"giftlist\",\"gifts\":[{\"giftName\":\"Lion\",\"giftImage\":\"https://hediye.example/lion.png\"}]}");
        Oyun.Bekle(() => Satir("CAN") != null, 6f);
    });

    // The leaderboard in a live match: a viewer's zombie hitting the streamer counts under their
    // name, and knocking the streamer down adds 500 and a row.
    [Fact]
    public void EnCokVuranlar() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5683);
        Game g = Canli(s);
        Gor("Yorum: katıl");
        s.Yaz("{\"type\":\"chat\",\"user\":{\"id\":\"u1\",\"name\":\"ayse\"},\"text\":\"selam\"}");
        Oyun.Bekle(() => Puan("@ayse") > 0, 10f);
        int puan = Puan("@ayse");
        g.player.hp = 1f;
        Oyun.Bekle(() => Oyun.Bul("@ayse yayıncıyı yere serdi") != null, 10f);
        Assert.True(Puan("@ayse") >= puan + 500);
    });

    // ---- helpers ----

    // The demo as the user starts it (CANLI YAYINI BAŞLAT, then ÜCRETSİZ DENE (DEMO)), with the
    // automatic fake viewers turned off (F7) unless asked for, so the test's own events stand out.
    static Game Demo(bool sahteIzleyici = false)
    {
        if (Game.I == null) Oyun.Baslat();
        Oyun.SunucuAdresi("http://127.0.0.1:5689");
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Oyun.Tikla("ÜCRETSİZ DENE (DEMO)");
        if (!sahteIzleyici) Host.Key("f7");
        Host.RunFrames(30);
        return Game.I;
    }

    // A live match against the server stand-in, once the stream is connected (status "bagli").
    static Game Canli(Sunucu s)
    {
        Game g = Oyun.Baslat();
        g.StartTikTok(false);
        Oyun.Bekle(() => s.Hazir == 1 && !TikTokMod.BeklemeEkrani, 5f);
        return g;
    }

    // The living zombie nearest the streamer, not a boss (its blow stuns), put one unit in front of
    // the camera's heading, stunned so it stays there; the rest are sent off.
    static Unit Onune(Game g)
    {
        Unit p = g.player;
        Unit z = g.units.Where(u => u.isZombie && !u.dead && !u.boss).OrderBy(u => u.Dist(p)).First();
        z.x = p.x + Mathf.Cos(g.CamAng); z.z = p.z + Mathf.Sin(g.CamAng);
        z.stun = 3f;
        Uzaklastir(g, z);
        return z;
    }

    // For 3 s only the streamer's own actions count: every unit but him and z goes to the far wall
    // and he takes no hits. A stunned zombie still strikes, a hit on him ends a charge, a boss's blow
    // stuns him (Q refused) and throws him aside, and helpers would hit z too.
    static void Uzaklastir(Game g, Unit z = null)
    {
        foreach (Unit u in g.units) if (u != g.player && u != z) u.x = -38f;
        g.player.inv = 3f;
    }

    // Fails, showing the last frame, unless a text containing metin was drawn in it.
    static void Gor(string metin)
    {
        if (Oyun.Bul(metin) == null) throw new Exception("ekranda yok: " + metin + "\n" + string.Join("\n", Host.Screen()));
    }

    // A text drawn whole in the last frame (not as part of a longer one).
    static string Satir(string metin) => Host.Screen().FirstOrDefault(l => l.EndsWith(" " + metin));

    // The leaderboard's number on the row of the given name, or 0.
    static int Puan(string ad)
    {
        var ekran = Host.Screen();
        int b = ekran.FindIndex(l => l.EndsWith(" EN ÇOK VURANLAR"));
        int i = b < 0 ? -1 : ekran.FindIndex(b + 1, l => l.EndsWith(" " + ad));
        return i >= 0 && i + 1 < ekran.Count && int.TryParse(ekran[i + 1].Split(' ').Last(), out int n) ? n : 0;
    }

    // A silent mono 16-bit 8 kHz WAV of the given length.
    static byte[] Wav(float saniye)
    {
        int n = (int)(8000 * saniye) * 2;
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n); w.Write(new byte[n]);
        return m.ToArray();
    }
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game against the server stand-in (stubs/Sunucu), which each test starts on its own
// 127.0.0.1 port, feeds through its standard input and stops.
public class SunucuTests
{
    // The code screen with a well-formed code: the stand-in refuses and the screen says so.
    [Fact]
    public void KodReddedilir() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5381);
        KodGir();
        Assert.Equal(KKBaglanti.Durum.Gecersiz, KKBaglanti.D);
        Assert.NotNull(Oyun.Bul("Oyun kodu geçersiz."));
        Assert.Null(TikTokMod.I);
    });

    // A live match started directly behind the check: the stand-in answers "hazir" and the waiting
    // screen goes; a chat line brings the viewer's named zombie; "Rose" brings what the mapping
    // says (Şekerci, even at 100 coins, where an unmapped gift would bring the Dev Makinist);
    // "Confetti" shocks every zombie.
    [Fact]
    public void CanliMacOlaylari() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5382);
        Oyun.Baslat().StartTikTok(false);
        Oyun.Bekle(() => !TikTokMod.BeklemeEkrani);
        Oyun.Bekle(() => s.Hazir > 0);

        s.Yaz("{\"type\":\"chat\",\"user\":{\"id\":\"u1\",\"name\":\"ayse\"},\"text\":\"selam\"}");
        Oyun.Bekle(() => Zombi("@ayse") != null);
        Assert.Same(KA.Z[0], Zombi("@ayse").zd);

        s.Yaz("{\"type\":\"gift\",\"user\":{\"id\":\"u2\",\"name\":\"mert\"},\"giftName\":\"Rose\",\"diamonds\":100,\"count\":1}");
        Oyun.Bekle(() => Zombi("@mert") != null);
        Assert.Same(KA.Z[2], Zombi("@mert").zd);

        var sahada = Game.I.units.Where(u => u.isZombie && !u.dead).ToList();
        s.Yaz("{\"type\":\"gift\",\"user\":{\"id\":\"u2\",\"name\":\"mert\"},\"giftName\":\"Confetti\",\"diamonds\":1,\"count\":1}");
        Oyun.Bekle(() => TikTokMod.OlcSok > 0);
        Assert.All(sahada.Where(u => !u.dead), u => Assert.True(u.stun > 0f));
    });

    // The server's "ayarlar" message overrides the local gift mapping: "Rose" now shocks.
    [Fact]
    public void SunucuEslemesiUstunGelir() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5383);
        Oyun.Baslat().StartTikTok(false);
        Oyun.Bekle(() => !TikTokMod.BeklemeEkrani);
        s.Yaz("{\"type\":\"ayarlar\",\"ayarlar\":{\"hediyeler\":[{\"hediye\":\"Rose\",\"aksiyon\":\"Sok\"}]}}");
        Oyun.Bekle(() => TikTokMod.OlcAyarlar.StartsWith("sunucu"));

        s.Yaz("{\"type\":\"gift\",\"user\":{\"id\":\"u2\",\"name\":\"mert\"},\"giftName\":\"Rose\",\"diamonds\":1,\"count\":1}");
        Oyun.Bekle(() => TikTokMod.OlcSok > 0);
        Assert.Null(Zombi("@mert"));
    });

    // The guide page's "Sabit" confirmation, after a code was typed, reaches /api/rehber-onay.
    [Fact]
    public void RehberOnayiSunucuyaGider() => Kutu.Calistir(() =>
    {
        using var s = Sunucu.Baslat(5384);
        KodGir();
        foreach (var t in new[] { "GERİ", "AYARLAR", "Nasıl oynanır  ›", "Kapalı", "Sabit", "Anladım" })
        {
            Oyun.Tik(t);
            Host.RunFrames(3);
        }
        Oyun.Bekle(() => s.Satirlar().Any(l => l.StartsWith("rehber-onay ")));
        Assert.Contains(s.Satirlar(), l => l == "rehber-onay {\"kod\":\"LK-ABCD-1234\",\"oyun\":\"lunapark\",\"mod\":\"sabit\"}");
        Host.Wait(0.5f);
        Assert.Equal("", Oyun.Alan<string>(Game.I, "onayHata"));
    });

    // The code screen as the player fills it: a well-formed code and Enter, until the check ends.
    static void KodGir()
    {
        Oyun.Baslat();
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Host.RunFrames(3);
        Host.Type("LK-ABCD-1234");
        Host.RunFrames(2);
        Host.Key("return");
        Oyun.Bekle(() => KKBaglanti.D != KKBaglanti.Durum.Kontrol);
        Host.RunFrames(2);
    }

    static Unit Zombi(string etiket) => Game.I.units.FirstOrDefault(u => u.isZombie && !u.dead && u.label == etiket);
}

/*
 * Each test starts the game inside Kutu.Calistir and drives it through the Oyun and Host helpers.
 * The first checks the main-menu labels, and the second types a badly formed code at the game-code
 * prompt. The third plays a one-minute demo and checks zombies, hits and logged errors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BaslangicTests
{
    [Fact]
    public void AnaMenuAcilir() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        foreach (var s in new[] { OyunBilgi.Baslik, "CANLI YAYINI BAŞLAT", "Otomatik oynat", "AYARLAR", "HAKKINDA" })
            Assert.NotNull(Oyun.Bul(s));
    });

    [Fact]
    public void KodBicimiDenetlenir() => Kutu.Calistir(() =>
    {
        Oyun.SunucuAdresi("http://127.0.0.1:5182");
        Oyun.Baslat();
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Assert.NotNull(Oyun.Bul("OYUN KODU"));
        Host.Type("abc");
        Host.Key("return");
        Assert.NotNull(Oyun.Bul("Kod LK-XXXX-XXXX biçiminde olmalı."));
    });

    // Demo: a minute of play. Viewers' first comments bring their zombies (TikTokMod.sayilanZombi),
    // which walk to the player, who stands still, and hit it again and again.
    [Fact]
    public void DemoMaciOynanir() => Kutu.Calistir(() =>
    {
        Oyun.SunucuAdresi("http://127.0.0.1:5182");
        var g = Oyun.Baslat();
        var hatalar = new List<string>();
        // Registered after Baslat, so only errors and exceptions logged from then on are
        // collected, by message text alone.
        Application.logMessageReceived += (m, iz, t) => { if (t == LogType.Exception || t == LogType.Error) hatalar.Add(m); };
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Oyun.Tikla("ÜCRETSİZ DENE (DEMO)");
        bool katildi = false;
        for (int i = 0; i < 60; i++)
        {
            // Sixty rounds of 60 frames give 3600 frames, which is 60 s of game time at the host's
            // fixed 1/60 s step.
            Host.RunFrames(60);
            // The flag latches: one round in which a counted viewer zombie is among g.units is
            // enough.
            katildi |= g.units.Any(Oyun.Alan<HashSet<Unit>>(TikTokMod.I, "sayilanZombi").Contains);
        }
        Assert.Contains(Host.Screen(), s => s.EndsWith(" DEMO"));
        Assert.True(katildi);
        Assert.True(Game.OlcAlinanVurus >= 20, "vuruş " + Game.OlcAlinanVurus);
        Assert.False(Oyun.Alan<bool>(g, "hataEkrani"));
        Assert.Empty(hatalar);
    });
}

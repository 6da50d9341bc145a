using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The blank placeholder art under Resources/ (Lunapark/*.prefab, Ses/*.wav, SesYeni/*.wav) lets the
// fun-fair arena be built and the sounds be started.
public class SanatTests
{
    const BindingFlags Gizli = BindingFlags.NonPublic | BindingFlags.Static;

    // Menu → code screen → free demo; requests (none expected in demo) stay on this machine.
    static void DemoBaslat()
    {
        Oyun.SunucuAdresi("http://127.0.0.1:9");
        Oyun.Tikla("CANLI YAYINI BAŞLAT");
        Host.RunFrames(2);
        Oyun.Tikla("ÜCRETSİZ DENE (DEMO)");
    }

    [Fact]
    public void LunaparkKurulurZombilerKapidanGirer() => Kutu.Calistir(() =>
    {
        var g = Oyun.Baslat();
        // Lunapark.Kur ran: the posts 4.3 m either side of its four gates (2×2 m, 7 m high) are obstacles.
        Assert.Equal(8, g.obs.Count(o => o.h == 7f && Mathf.Abs(o.x1 - o.x0 - 2f) < 0.01f));
        DemoBaslat();
        Host.Key("f7");   // no more fake viewers: their zombies crowd out the nameless ones
        // Nameless walkers enter 2.5 m inside a gate (37.8 m out on an axis, at most 2.6 m across);
        // a Dev Makinist's summoned runners appear around it.
        var goruldu = new HashSet<Unit>();
        // owned zombies of viewers who came before F7 lower the nameless target, redrawn every 20 s
        for (int i = 0; i < 6000 && goruldu.Count < 3; i++)
        {
            Host.RunFrames(1);
            foreach (var u in g.units)
                if (u.isZombie && u.label == "Zombi" && u.zd.id == "walker" && goruldu.Add(u))
                {
                    float ax = Mathf.Abs(u.x), az = Mathf.Abs(u.z);
                    Assert.True(Mathf.Abs(Mathf.Max(ax, az) - 37.8f) < 1f && Mathf.Min(ax, az) < 3.5f, $"kapı dışında: {u.x} {u.z}");
                }
        }
        Assert.Equal(3, goruldu.Count);
    });

    [Fact]
    public void MenuMuzigiVeVurusSesiCalar() => Kutu.Calistir(() =>
    {
        Oyun.Baslat();
        var muzik = (AudioSource)typeof(Ses).GetField("muzik", Gizli).GetValue(null);
        Assert.Equal("muzik_menu", muzik.clip?.name);
        Assert.True(muzik.isPlaying);
        // Auto-play fights in the demo; a player's hit plays a hit sound (the new set's yumruk for vurus).
        Oyun.Tikla("Otomatik oynat");
        DemoBaslat();
        var havuz = (List<AudioSource>)typeof(Ses).GetField("havuz", Gizli).GetValue(null);
        var vurus = new[] { "vurus", "vurus_hafif", "yumruk", "yumruk_agir" };
        bool caldi = false;
        for (int i = 0; i < 3000 && !caldi; i++)
        {
            Host.RunFrames(1);
            caldi = havuz.Any(s => s.isPlaying && vurus.Contains(s.clip.name));
        }
        Assert.True(caldi);
    });
}

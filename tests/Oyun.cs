using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Starts the game as the player does, in a temporary run folder, and reads or clicks what the last
// frame drew ("x y w h text" lines of Host.Screen).
public static class Oyun
{
    public static string Klasor;

    public static Game Baslat()
    {
        Klasor = Path.Combine(Path.GetTempPath(), "lk-test-" + Guid.NewGuid().ToString("N"));
        Host.Reset(Klasor);
        Host.Boot(typeof(Game).Assembly);
        Host.RunFrames(5);
        return Game.I;
    }

    public static string Bul(string metin) => Host.Screen().FirstOrDefault(s => s.Contains(metin));

    public static void Tikla(string metin)
    {
        string s = Bul(metin);
        if (s == null) throw new Exception("ekranda yok: " + metin + "\n" + string.Join("\n", Host.Screen()));
        var p = s.Split(' ');
        Host.Click(int.Parse(p[0]) + int.Parse(p[2]) / 2f, int.Parse(p[1]) + int.Parse(p[3]) / 2f);
    }

    // Points the game at this machine, as -sunucu does, so no request reaches the default address.
    public static void SunucuAdresi(string adres) =>
        typeof(KKBaglanti).GetField("sunucu", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, adres);

    // Real-time frames until the condition holds; fails, showing the last frame, after the given seconds.
    public static void Bekle(Func<bool> kosul, float saniye = 15f)
    {
        var sw = Stopwatch.StartNew();
        while (!kosul())
        {
            if (sw.Elapsed.TotalSeconds > saniye) throw new TimeoutException("beklenen olmadı\n" + string.Join("\n", Host.Screen()));
            Host.Wait(0.1f);
        }
    }
}

using System;
using System.IO;
using System.Linq;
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
}

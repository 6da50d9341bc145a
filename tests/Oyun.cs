using System;
using System.Collections.Generic;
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

    public static void Tikla(string metin) => Ortala(Bul(metin), metin);

    // Clicks the centre of the n-th control drawn with exactly this text.
    public static void Tik(string metin, int sira = 0) =>
        Ortala(Host.Screen().Where(l => l.Split(' ', 5)[4] == metin).Skip(sira).FirstOrDefault(), metin);

    static void Ortala(string s, string metin)
    {
        if (s == null) throw new Exception("ekranda yok: " + metin + "\n" + string.Join("\n", Host.Screen()));
        var p = s.Split(' ');
        Host.Click(int.Parse(p[0]) + int.Parse(p[2]) / 2f, int.Parse(p[1]) + int.Parse(p[3]) / 2f);
    }

    // Points the game at this machine, as -sunucu does, so no request reaches the default address.
    public static void SunucuAdresi(string adres) =>
        typeof(KKBaglanti).GetField("sunucu", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, adres);

    // A field of o, private or public.
    public static T Alan<T>(object o, string ad) =>
        (T)o.GetType().GetField(ad, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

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

// The server stand-in process (stubs/Sunucu) on its own 127.0.0.1 port, fed through its standard
// input; the game is pointed at it as -sunucu does.
public sealed class Sunucu : IDisposable
{
    Process p;
    readonly List<string> satirlar = new List<string>();

    public static Sunucu Baslat(int port)
    {
        var s = new Sunucu();
        s.p = new Process
        {
            StartInfo = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Dll(), "--urls", "http://127.0.0.1:" + port },
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            }
        };
        s.p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (s.satirlar) s.satirlar.Add(e.Data); };
        s.p.Start();
        s.p.BeginOutputReadLine();
        var sw = Stopwatch.StartNew();
        while (!s.Satirlar().Any(l => l.Contains("Now listening")))
        {
            if (sw.Elapsed.TotalSeconds > 30 || s.p.HasExited) { s.Dispose(); throw new Exception("sunucu açılmadı"); }
            System.Threading.Thread.Sleep(50);
        }
        Oyun.SunucuAdresi("http://127.0.0.1:" + port);
        return s;
    }

    public List<string> Satirlar() { lock (satirlar) return satirlar.ToList(); }
    // How many "hazir" messages the game has sent.
    public int Hazir => Satirlar().Count(l => l.StartsWith("ws< ") && l.Contains("\"hazir\""));
    public void Yaz(string satir) { p.StandardInput.WriteLine(satir); p.StandardInput.Flush(); }
    public void Dispose() { try { p.Kill(true); p.WaitForExit(5000); } catch (Exception) { } p.Dispose(); }

    // Sunucu.dll as `dotnet build` leaves it, beside the repo (bin/Debug) or under an artifacts path.
    static string Dll()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            foreach (var yol in new[] { Path.Combine(d.FullName, "stubs", "Sunucu", "bin", "Debug", "net10.0", "Sunucu.dll"),
                                        Path.Combine(d.FullName, "Sunucu", "debug", "Sunucu.dll") })
                if (File.Exists(yol)) return yol;
        throw new FileNotFoundException("Sunucu.dll");
    }
}

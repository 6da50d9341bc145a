using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class KodTests
{
    // The code check as the game runs it, against a server the test starts on 127.0.0.1:5181 that
    // refuses every code; the unreachable case points the game at 5182, where nothing listens.
    [Fact]
    public void DogrulamaYollari() => Kutu.Calistir(() =>
    {
        Oyun.SunucuAdresi("http://127.0.0.1:5181");
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:5181/");
        http.Start();
        int istek = 0;
        Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var c = await http.GetContextAsync();
                Interlocked.Increment(ref istek);
                byte[] b = Encoding.UTF8.GetBytes("{\"ok\":false,\"kod\":\"BASKA_CIHAZ\"}");
                c.Response.ContentType = "application/json";
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        });
        try
        {
            Oyun.Baslat();

            Dogrula("abc");
            Assert.Equal(KKBaglanti.Durum.Gecersiz, KKBaglanti.D);
            Assert.Equal("Kod LK-XXXX-XXXX biçiminde olmalı.", KKBaglanti.Mesaj);
            Assert.Equal(0, istek);

            Dogrula("LK-ABCD-EFGH");
            Assert.Equal(KKBaglanti.Durum.Gecersiz, KKBaglanti.D);
            Assert.Equal(KKBaglanti.HataMetni("BASKA_CIHAZ"), KKBaglanti.Mesaj);
            Assert.Equal(1, istek);

            Oyun.SunucuAdresi("http://127.0.0.1:5182");
            Dogrula("LK-ABCD-EFGH");
            Assert.Equal(KKBaglanti.Durum.Ulasilamadi, KKBaglanti.D);
        }
        finally { http.Close(); }
    });

    // Runs the check on Game as a coroutine, with real-time frames until it leaves Kontrol.
    static void Dogrula(string kod)
    {
        Game.I.StartCoroutine(KKBaglanti.Dogrula(kod));
        Oyun.Bekle(() => KKBaglanti.D != KKBaglanti.Durum.Kontrol, 12f);
    }
}

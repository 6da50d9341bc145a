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
}

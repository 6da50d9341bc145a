// Oyun bilgisi: adı ana menüde, hakkında sayfasında ve yayının bekleme ekranında yazılır.
public static class OyunBilgi
{
    public const string Baslik = "Lunapark Kıyameti";
}

// Stand-in for the game's server (not a rebuild of it): a plain stand-in that answers what the client calls.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

var builder = WebApplication.CreateBuilder(args);
// Keep stdout readable: only the start-up lines and warnings from ASP.NET itself.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();

// Gift key (TikTokMod.Anahtar form) → https image address. The client only takes https: values and
// fetches any address outside its server base through this server's /img?u=, so every image is the
// blank placeholder below.
string hediyeResimleri = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hediye-resimleri.json"));
// 64x64 fully transparent RGBA PNG (the client drops images narrower than 4 px, photos up to 8 px).
byte[] bosPng = Convert.FromBase64String(
    "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAJ0lEQVR42u3BAQ0AAADCoPdPbQ43oAAAAAAAAAAAAAAAAAAAAIB3A0BAAAGveg7oAAAAAElFTkSuQmCC");
var soketler = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

void Yaz(string s) { Console.WriteLine(s); Console.Out.Flush(); }

async Task Gonder(WebSocket ws, SemaphoreSlim kilit, string metin)
{
    await kilit.WaitAsync();
    try { await ws.SendAsync(Encoding.UTF8.GetBytes(metin), WebSocketMessageType.Text, true, CancellationToken.None); }
    catch (Exception) { }
    finally { kilit.Release(); }
}

// Every stdin line (one JSON message) goes to every open socket; at end of input the server keeps serving.
_ = Task.Run(async () =>
{
    string? satir;
    while ((satir = Console.In.ReadLine()) != null)
    {
        if (satir.Trim().Length == 0) continue;
        foreach (var (ws, kilit) in soketler)
            if (ws.State == WebSocketState.Open) await Gonder(ws, kilit, satir);
    }
});

// Licence check: always refused (KKBaglanti.Dogrula shows mesaj, which is also HataMetni's default).
app.MapGet("/durum", () => Results.Json(new { ok = false, mesaj = "Oyun kodu geçersiz." }));

app.MapGet("/ws", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
    var kilit = new SemaphoreSlim(1, 1);
    soketler[ws] = kilit;
    Yaz("ws+ " + ctx.Request.QueryString);
    var tampon = new byte[65536];
    var sb = new StringBuilder();
    try
    {
        while (ws.State == WebSocketState.Open)
        {
            var r = await ws.ReceiveAsync(tampon, CancellationToken.None);
            if (r.MessageType == WebSocketMessageType.Close) break;
            sb.Append(Encoding.UTF8.GetString(tampon, 0, r.Count));
            if (!r.EndOfMessage) continue;
            string ham = sb.ToString();
            sb.Clear();
            Yaz("ws< " + ham);
            // TikTokMod.SunucuMesajlari: only durum "bagli" removes the waiting screen.
            if (ham.Replace(" ", "").Contains("\"type\":\"hazir\""))
                await Gonder(ws, kilit, "{\"type\":\"status\",\"ok\":true,\"durum\":\"bagli\"}");
        }
        await kilit.WaitAsync();
        try { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None); }
        finally { kilit.Release(); }
    }
    catch (Exception) { }
    finally { soketler.TryRemove(ws, out _); Yaz("ws- " + ctx.Request.QueryString); }
    return Results.Empty;
});

app.MapGet("/api/hediye-resimleri", () => Results.Text(hediyeResimleri, "application/json"));
app.MapGet("/img", () => Results.Bytes(bosPng, "image/png"));
app.MapPost("/api/rehber-onay", async (HttpRequest req) =>
{
    Yaz("rehber-onay " + await new StreamReader(req.Body).ReadToEndAsync());
    return Results.Json(new { ok = true });
});

app.Run();

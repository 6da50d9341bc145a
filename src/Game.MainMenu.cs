/*
 * Draws the game's main menu with immediate-mode GUI on a virtual canvas VW wide and 1080 high.
 * SadeMenuGUI is the entry point, and MenuGUI passes straight through to it. On each call it runs
 * KodBaslat and retries code verification if the server was unreachable. It then draws one screen,
 * picked by the flags hakkindaAcik, ayarAcik (with rehberAcik or dilekAcik), kodEkrani, or the
 * main buttons. KodGUI edits kodGirdi and starts KodDogrulaBasla, and kodBekle blocks a second
 * start while it runs; the demo button calls StartTikTok(true).
 */
using UnityEngine;
using UnityEngine.InputSystem;

public partial class Game : MonoBehaviour
{
    // ------------------------------ SADE MENÜ ------------------------------

    void KodGUI()
    {
        // Koyu katman
        Fill(new Rect(0, 0, VW, 1080), new Color(0.02f, 0.03f, 0.08f, 0.88f));
        // The panel is at most 560 wide, keeps a 20 px margin on each side and is centred; for
        // example, VW=480 gives w=440 and x=20.
        float w = Mathf.Min(VW - 40, 560), x = (VW - w) / 2f;
        Lbl(new Rect(0, 120, VW, 60), "OYUN KODU", 40, Color.white, TextAnchor.MiddleCenter, true);
        Lbl(new Rect(0, 182, VW, 34), "Satın aldığında sana verilen kodu yaz", 20, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter, true);

        // Giriş kutusu
        if (kodSt == null) { kodSt = new GUIStyle(GUI.skin.textField) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold }; if (st != null) kodSt.font = st.font; }
        kodSt.fontSize = 36;
        // The name lets the focus check below target this field.
        GUI.SetNextControlName("kodGir");
        // Input is limited to 16 characters.
        var h = GUI.TextField(new Rect(x, 240f, w, 76), kodGirdi, 16, kodSt);
        // The text is normalised only when it changes: it is upper-cased with the invariant
        // culture and spaces are removed, so "lk-ab 12" becomes "LK-AB12".
        if (h != kodGirdi) kodGirdi = h.ToUpperInvariant().Replace(" ", "");
        // Focus moves to the field only when no control has focus, so focus is never taken from
        // another control.
        if (string.IsNullOrEmpty(GUI.GetNameOfFocusedControl())) GUI.FocusControl("kodGir");
        Lbl(new Rect(0, 322, VW, 30), "Örnek: LK-XXXX-XXXX", 18, new Color(1, 1, 1, 0.5f), TextAnchor.MiddleCenter, true);

        // Doğrula
        bool enter = Event.current.type == EventType.KeyDown && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
        // Because of short-circuit evaluation, Dugme is not even drawn while kodBekle is set.
        // Neither the button nor Enter can start a second coroutine, and the "checking" label
        // takes the button's place.
        if (!kodBekle && (Dugme(new Rect(x, 370, w, 80), "DOĞRULA VE BAŞLA", KA.Hex("ff5a45"), KA.Hex("c4281c"), 28) || enter))
            StartCoroutine(KodDogrulaBasla(kodGirdi));
        if (kodBekle) Lbl(new Rect(0, 370, VW, 80), "Kontrol ediliyor…", 26, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleCenter, true);
        else if (KKBaglanti.D == KKBaglanti.Durum.Gecersiz || KKBaglanti.D == KKBaglanti.Durum.Ulasilamadi)
        {
            if (kodMesajSt == null) kodMesajSt = new GUIStyle(st) { wordWrap = true, alignment = TextAnchor.MiddleCenter, fontSize = 19 };
            var prev = GUI.color; GUI.color = new Color(1f, 0.45f, 0.4f);
            // The error message is at most 640 wide, centred and word-wrapped. GUI.color is
            // restored afterwards so the red tint does not affect later controls.
            GUI.Label(new Rect(VW / 2f - Mathf.Min(VW - 30, 640) / 2f, 452, Mathf.Min(VW - 30, 640), 64), KKBaglanti.Mesaj, kodMesajSt); GUI.color = prev;
        }

        // Demo ayrımı
        Lbl(new Rect(0, 530, VW, 34), "Kodun yok mu?", 20, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter, true);
        // The demo leaves the code screen and starts the live mode with true, without checking any
        // code.
        if (Dugme(new Rect(x, 570, w, 70), "ÜCRETSİZ DENE (DEMO)", KA.Hex("3fae5a"), KA.Hex("2a7c3e"), 24)) { kodEkrani = false; StartTikTok(true); }
        Lbl(new Rect(0, 646, VW, 30), "Demo gerçek yayına bağlanmaz; sahte izleyicilerle her şeyi dener.", 16, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleCenter, true);
        // Back only clears kodEkrani; SadeMenuGUI then draws the main menu on the next call.
        if (Dugme(new Rect(VW / 2f - 120, 720, 240, 60), "GERİ", KA.Hex("3a4660"), KA.Hex("262e42"), 22)) kodEkrani = false;
    }

    /// <summary>
    /// Draws the credits screen over a dark layer.
    /// </summary>
    void HakkindaGUI()
    {
        Fill(new Rect(0, 0, VW, 1080), new Color(0.02f, 0.03f, 0.08f, 0.9f));
        Lbl(new Rect(0, 90, VW, 70), OyunBilgi.Baslik, 48, Color.white, TextAnchor.MiddleCenter, true);
        Lbl(new Rect(0, 158, VW, 30), "Sürüm 1.1.5", 18, new Color(1, 1, 1, .6f), TextAnchor.MiddleCenter, true);
        string[] satir = {
            "<b>DRAVOLIN Game Lab</b>",
            "Oyun tasarımı ve geliştirme",
            "",
            "<b>Araçlar</b>",
            "Unity  ·  Blender  ·  Meshy (karakter modelleri)",
            "Mixamo (animasyonlar)",
            "",
            "<b>Teşekkürler</b>",
            "Kenney: ses efektleri (CC0)",
            "Pixabay: müzik ve birkaç ses efekti",
            "Quaternius: Universal Animation Library (CC0)",
            "",
            "Bu oyun TikTok ile bağlantılı değildir.",
        };
        // A line that starts with "<b>" is a heading, drawn at size 24 and full opacity; other
        // lines use size 20 at 0.8 opacity. Rows are 36 px apart from y=220, so the 13th row ends
        // at 686, above the close button at 700.
        for (int i = 0; i < satir.Length; i++)
            Lbl(new Rect(20, 220 + i * 36, VW - 40, 34), satir[i], satir[i].StartsWith("<b>") ? 24 : 20,
                new Color(1, 1, 1, satir[i].StartsWith("<b>") ? 1 : .8f), TextAnchor.MiddleCenter, true);
        // Clearing the flag returns to whatever SadeMenuGUI picks next.
        if (Dugme(new Rect(VW / 2f - 120, 700, 240, 64), "KAPAT", KA.Hex("ff5a45"), KA.Hex("c4281c"), 24))
            hakkindaAcik = false;
    }

    void SadeMenuGUI()
    {
        KodBaslat();
        // The check uses unscaled time, so pausing does not delay it. A retry at t=30 allows the
        // next one at t=40 at the earliest, and only if a stored code exists and no check is
        // running.
        if (KKBaglanti.D == KKBaglanti.Durum.Ulasilamadi && KKBaglanti.Kod.Length > 0 && !kodBekle && Time.unscaledTime > kodTekrarT)
        { kodTekrarT = Time.unscaledTime + 10f; StartCoroutine(KKBaglanti.Dogrula(KKBaglanti.Kod)); }
        // The order sets priority: About covers everything, and the guide and wish pages open only
        // from inside settings. Each return keeps the main menu from being drawn underneath.
        if (hakkindaAcik) { HakkindaGUI(); return; }
        if (ayarAcik && rehberAcik) { RehberAyarGUI(); return; }
        if (ayarAcik && dilekAcik) { DilekGUI(); return; }
        if (ayarAcik) { AyarlarGUI(); return; }
        if (kodEkrani) { KodGUI(); return; }

        float cx = VW / 2f;
        // VW=600 gives 456, and VW=1920 gives VW-60, capped at 560.
        float W = Mathf.Min(VW < 1000f ? VW * 0.76f : VW - 60f, 560f); // dar ekranda küçültülür
        bool dar = VW < 1000f;

        // Üst bölüm: adı yukarıda, oyun alanı ortada.
        float ustY = dar ? 175f : 70f;    // isim konumu ekran genişliğine göre
        float butonY = dar ? 590f : 880f; // butonlar oyun alanının altında, başlıktan bağımsız

        Lbl(new Rect(0, ustY, VW, 90), OyunBilgi.Baslik, dar ? 50 : 72, Color.white, TextAnchor.MiddleCenter, true);

        // PRİMARY ACTION — en belirgin, en uzun buton
        if (Dugme(new Rect(cx - W/2, butonY, W, 100), "CANLI YAYINI BAŞLAT", KA.Hex("ff5a45"), KA.Hex("c4281c"), dar ? 32 : 40))
        {
            // With a valid code the live mode starts at once; otherwise the code screen opens with
            // the stored code already filled in.
            if (KKBaglanti.D == KKBaglanti.Durum.Gecerli) StartTikTok(false);
            else { kodEkrani = true; kodGirdi = KKBaglanti.Kod; }
        }

        // KOD satırı: geçerliyken ana butonun üstünde durum etiketi ve değiştir butonu
        string kodBilgi = KKBaglanti.D == KKBaglanti.Durum.Gecerli ? "Kod: " + KKBaglanti.Kod + " ✓"
            : KKBaglanti.D == KKBaglanti.Durum.Kontrol ? "Kod kontrol ediliyor…" : "";
        if (KKBaglanti.D == KKBaglanti.Durum.Gecerli)
        {
            // The status takes the left 60% of the row and the change button the right 38%.
            // Changing the code opens the code screen with an empty field.
            Lbl(new Rect(cx - W/2, butonY - 44, W * 0.6f, 36), kodBilgi, 18, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft, true);
            if (Dugme(new Rect(cx + W/2 - W*0.38f, butonY - 46, W*0.38f, 38), "Kodu değiştir", KA.Hex("3a4660"), KA.Hex("262e42"), 16)) { kodEkrani = true; kodGirdi = ""; }
        }
        else if (kodBilgi.Length > 0)
            Lbl(new Rect(0, butonY - 38, VW, 30), kodBilgi, 18, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter, true);

        // Otomatik oynat
        bool oto = OtoOynat.Acik;
        // The button is green when the setting is on and grey-blue when it is off, and a click
        // flips it.
        if (Dugme(new Rect(cx - W/2, butonY + 118, W, 64), "Otomatik oynat: " + (oto ? "Açık" : "Kapalı"), oto ? KA.Hex("3fae5a") : KA.Hex("3a4660"), oto ? KA.Hex("2a7c3e") : KA.Hex("262e42"), dar ? 24 : 26))
            OtoOynat.Acik = !oto;
        if (Dugme(new Rect(cx - W/2, butonY + 192, W, 64), "AYARLAR", KA.Hex("3a4660"), KA.Hex("262e42"), dar ? 24 : 26)) ayarAcik = true;
        if (Dugme(new Rect(cx - 110, butonY + 270, 220, 48), "HAKKINDA", KA.Hex("2c344a"), KA.Hex("1e2434"), 18)) hakkindaAcik = true;

        // The message row sits below the About button.
        if (!string.IsNullOrEmpty(msg)) Lbl(new Rect(0, butonY + 324, VW, 44), msg, 24, msgCol, TextAnchor.MiddleCenter, true);
        // A white overlay is drawn at half of flash as its opacity.
        if (flash > 0) Fill(new Rect(0, 0, VW, 1080), new Color(1, 1, 1, flash * 0.5f));
        // The timer runs at half real-time speed, so a draw of 6–10 means 12–20 s between victory
        // animations. It only advances on the repaint pass of this menu, once a frame.
        if (Event.current.type == EventType.Repaint) zaferT -= Time.unscaledDeltaTime * .5f; if (zaferT <= 0f) { zaferT = Random.Range(6f, 10f); if (previewRig != null) previewRig.Tetik("Zafer"); }
    }

    /// <summary>
    /// Passes straight through to SadeMenuGUI.
    /// </summary>
    void MenuGUI() { SadeMenuGUI(); }
}

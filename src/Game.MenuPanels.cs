/*
 * Draws the menu widgets and full-screen panels (settings, viewer wishes list, guide page,
 * guide-mode confirmation) for the Game partial class with Unity's immediate-mode GUI, so every
 * method here runs again on each GUI event. The widget helpers stack rounded shapes from Golge,
 * Yuvar and Grad, then hand the final rectangle to Tik, which turns an invisible GUI.Button into a
 * click result and plays a UI sound. The panels build rows with SecenekSatiri and Dugme and write
 * changes into Ayarlar.V. A local flag collects changes so Ayarlar.Kaydet runs once at the end of
 * a pass. A guide-mode change is staged in onayMod, read by OnayGUI, and saved and optionally
 * reported through KKBaglanti by OnayGonder.
 */
using UnityEngine;

public partial class Game : MonoBehaviour
{
    /// <summary>
    /// Card background: shadow, base fill, then a 10% white gradient capped at 130 px tall, so a
    /// 300 px card gets a 130 px highlight band and an 80 px card is highlighted over its whole
    /// height.
    /// </summary>
    void Kart(Rect r, Color c, float rad) {
        Golge(r, 0.55f);                                 // derinlik için yumuşak gölge
        Yuvar(r, c, rad);
        Yuvar(new Rect(r.x, r.y, r.width, Mathf.Min(r.height, 130f)), new Color(1, 1, 1, 0.10f), rad, Grad());
    }
    /// <summary>
    /// Tints and draws a cached texture from Resources "Arayuz2/&lt;ad&gt;", keeping its aspect
    /// ratio; GUI.color is restored afterwards so the tint does not leak into later draws.
    /// </summary>
    void Ikon(Rect r, string ad, Color c) {
        // Only Repaint draws anything, so layout and input events skip the dictionary lookup and
        // the texture work.
        if (Event.current.type != EventType.Repaint)
            return;
        Texture2D tx; string anahtar = "2/" + ad;
        if (!dokular.TryGetValue(anahtar, out tx)) {
            tx = Resources.Load<Texture2D>("Arayuz2/" + ad);   // bulunamazsa null önbellek edilir
            dokular[anahtar] = tx;
        }
        // Because a failed load is cached as null, a missing icon draws nothing on every pass and
        // the load is not retried.
        if (tx == null) return;
        Color eski = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, tx, ScaleMode.ScaleToFit, true);
        GUI.color = eski;
    }
    bool Ustunde(Rect r) { return r.Contains(Event.current.mousePosition); }

    /// <summary>
    /// GUI.Button is evaluated before etkin is checked, so a disabled control still takes the click
    /// but reports false and plays no sound.
    /// </summary>
    bool Tik(Rect r, bool etkin = true) {
        bool b = GUI.Button(r, GUIContent.none, GUIStyle.none) && etkin;
        if (b) Ses.Arayuz("tik", 0.5f);
        return b;
    }
    /// <summary>
    /// Shared pill button: when enabled and hovered it grows 2 px on every side, disabled buttons
    /// get fixed grays, and the click is tested on the final (possibly enlarged) rectangle.
    /// </summary>
    bool Dugme(Rect r, string yazi, Color ust, Color alt, int boyut, bool etkin = true) {
        bool um = etkin && Ustunde(r);
        if (um)   // "Kenarı kalın, alanı aynı": kalın kontur DEĞİL; konum sabit, büyüme iki yandan
            r = new Rect(r.x - 2f, r.y - 2f, r.width + 4f, r.height + 4f);
        // Radius is half the height capped at 30; a hovered 52 px button becomes 56 px tall,
        // giving min(28, 30) = 28.
        float rad = Mathf.Min(r.height * 0.5f, 30f);
        if (!etkin) { ust = new Color(0.50f, 0.54f, 0.64f); alt = new Color(0.34f, 0.38f, 0.48f); }
        // katmanlar: gölge + alt + üst + hafif parıltı
        Golge(r, 0.32f);
        Yuvar(r, alt, rad);
        // Hover lightens the top gradient by moving it 20% toward white.
        Yuvar(r, um ? Color.Lerp(ust, Color.white, 0.2f) : ust, rad, Grad());
        // Gloss strip inset 6 px from each side and 4 px from the top, covering 42% of the height.
        Yuvar(new Rect(r.x + 6f, r.y + 4f, r.width - 12f, r.height * 0.42f),
              new Color(1, 1, 1, 0.17f), rad * 0.8f, Grad());
        Lbl(r, yazi, boyut, etkin ? Color.white : new Color(0.85f, 0.87f, 0.92f), TextAnchor.MiddleCenter, true);
        return Tik(r, etkin);
    }

    /// <summary>
    /// Round icon button that grows 3 px per side on hover; when hovered the fill turns nearly
    /// white and the icon switches to KoyuYazi to keep contrast.
    /// </summary>
    bool OkDugme(Rect r, string ikon) {
        bool um = Ustunde(r);
        if (um) r = new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6);
        Golge(r, 0.4f);
        Yuvar(r, um ? new Color(1, 1, 1, 0.95f) : CamKoyu, r.height * 0.5f);
        // The icon sits in the middle 44% of the button, leaving a 28% margin on each side.
        Ikon(new Rect(r.x + r.width * 0.28f, r.y + r.height * 0.28f, r.width * 0.44f, r.height * 0.44f),
             ikon, um ? KoyuYazi : Color.white);
        return Tik(r);
    }
    // Sağ üstteki TikTok adı kutusu: ikon solda, ADIN TAMAMI görünür (kırpılmaz)
    float Cep(float sag, string yazi, string ikon, Color ikonRenk) {
        // st.fontSize must be set before CalcSize because the measured width depends on it; this
        // also leaves the shared style at 26.
        st.fontSize = 26;
        // 80 px of padding covers the icon and margins: with 200 px of text, gen is 280, so sag
        // 1900 gives r.x 1620.
        float gen = st.CalcSize(new GUIContent(yazi)).x + 80f;
        Rect r = new Rect(sag - gen, 40f, gen, 56f);
        Yuvar(r, CamKoyu, 28f);
        Ikon(new Rect(r.x + 14f, r.y + 11f, 34f, 34f), ikon, ikonRenk);
        Lbl(new Rect(r.x + 58f, r.y, gen - 66f, 56f), yazi, 26, Color.white, TextAnchor.MiddleLeft, true);
        // Returns the left edge minus a 14 px gap, so the caller can place the next box to its
        // left (1606 in the example above).
        return r.x - 14f;
    }
    /// <summary>
    /// Section heading: 40 pt title, a 72x6 yellow underline 54 px below it, and a dimmed 19 pt
    /// subtitle at y + 64.
    /// </summary>
    void Baslik(float x, float y, string ad, string alt) {
        Lbl(new Rect(x, y, 660f, 50f), ad, 40, Color.white, TextAnchor.MiddleLeft, true);
        Yuvar(new Rect(x, y + 54f, 72f, 6f), Sari, 3f);
        Lbl(new Rect(x, y + 64f, 660f, 30f), alt, 19, new Color(1, 1, 1, 0.78f), TextAnchor.MiddleLeft);
    }
    // kategori kartı: üzerine gelince iki yandan büyür
    bool ModKart(Rect r, string ad, string acik, string ikon, Color ust, Color alt, bool etkin) {
        bool um = etkin && Ustunde(r);
        if (um)
            r = new Rect(r.x - 4f, r.y - 3f, r.width + 8f, r.height + 6f);
        if (!etkin) { ust = new Color(0.46f, 0.5f, 0.6f); alt = new Color(0.28f, 0.32f, 0.42f); }
        Golge(r, 0.5f);
        Yuvar(r, alt, 26f);
        Yuvar(r, um ? Color.Lerp(ust, Color.white, 0.16f) : ust, 26f, Grad());
        Yuvar(new Rect(r.x + 8f, r.y + 6f, r.width - 16f, r.height * 0.4f),
              new Color(1, 1, 1, 0.13f), 20f, Grad());
        // dev silik sembol (başlığın arkasında, çok soluk)
        Ikon(new Rect(r.xMax - 262f, r.y + 6f, r.height - 12f, r.height - 12f), ikon, new Color(1, 1, 1, 0.08f));
        // ön plan sembolü: koyu daire içinde beyaz
        float s = Mathf.Min(100f, r.height - 10f);
        Yuvar(new Rect(r.x + 22f, r.y + r.height / 2f - s / 2f, s, s), new Color(0, 0, 0, 0.22f), s / 2f);
        Ikon(new Rect(r.x + 42f, r.y + r.height / 2f - 30f, 60f, 60f), ikon, Color.white);
        Lbl(new Rect(r.x + 144f, r.y + r.height / 2f - 52f, r.width - 310f, 56f),
            ad, 40, Color.white, TextAnchor.MiddleLeft, true);
        Lbl(new Rect(r.x + 144f, r.y + r.height / 2f + 8f, r.width - 310f, 34f),
            acik, 19, new Color(1, 1, 1, 0.9f), TextAnchor.MiddleLeft);
        Rect b = new Rect(r.xMax - 152f, r.y + r.height / 2f - 30f, 126f, 60f);
        Yuvar(b, new Color(1, 1, 1, um ? 0.96f : 0.24f), 30f);
        // Disabled cards show "kilit" in place of "oyna"; hovered cards turn the pill nearly
        // opaque white and draw its icon and text in the alt color.
        Ikon(new Rect(b.x + 18f, b.y + 18f, 24f, 24f), etkin ? "oyna" : "kilit",
             um ? alt : Color.white);
        Lbl(new Rect(b.x + 48f, b.y, 74f, 60f), "OYNA", 22,
            um ? alt : Color.white, TextAnchor.MiddleLeft);
        // The whole card is clickable, not only the pill.
        return Tik(r, etkin);
    }
    // tuş: gölgeli yuvarlatılmış hap
    float Tus(float x, float y, string yazi) {
        st.fontSize = 15;
        float gen = st.CalcSize(new GUIContent(yazi)).x + 22f;
        Yuvar(new Rect(x, y + 3, gen, 25), new Color(0.55f, 0.6f, 0.72f, 0.95f), 7f);
        Yuvar(new Rect(x, y, gen, 25), AcikSatir, 7f);
        Lbl(new Rect(x, y, gen, 25), yazi, 15, KoyuYazi, TextAnchor.MiddleCenter);
        return gen;
    }
    /// <summary>
    /// Color picker row: yy moves 40 px for the header, then 92 px for the 64 px swatches and
    /// spacing, so callers stack rows by passing the same yy along. adlar must have an entry at
    /// secili.
    /// </summary>
    bool RenkSec(float x, ref float yy, float w,
                         string baslik, string[] adlar, Color[] renkler, ref int secili)
    {
        bool d = false;
        Lbl(new Rect(x, yy, 300f, 32f), baslik, 20, Sari, TextAnchor.MiddleLeft);
        Lbl(new Rect(x + 300f, yy, w - 300f, 32f), adlar[secili], 22, Color.white,
            TextAnchor.MiddleRight);
        yy += 40f;
        // Swatches are at most 96 px wide with 12 px gaps: w 600 and 5 colors give (600 - 48) / 5
        // = 110.4, capped to 96.
        float gen = Mathf.Min(96f, (w - (renkler.Length - 1) * 12f) / renkler.Length);
        for (int i = 0; i < renkler.Length; i++)
        {
            Rect kr = new Rect(x + i * (gen + 12f), yy, gen, 64f);
            bool ustu = Ustunde(kr);
            // The selected swatch gets a solid white ring 5 px out; a hovered unselected one gets
            // a fainter 3 px ring.
            if (i == secili)
                Yuvar(new Rect(kr.x - 5, kr.y - 5, kr.width + 10, kr.height + 10),
                      Color.white, 21f);
            else if (ustu)
                Yuvar(new Rect(kr.x - 3, kr.y - 3, kr.width + 6, kr.height + 6),
                      new Color(1, 1, 1, 0.5f), 19f);
            Yuvar(kr, Color.Lerp(renkler[i], Color.black, 0.22f), 16f);
            Yuvar(kr, renkler[i], 16f, Grad());
            Yuvar(new Rect(kr.x + 5, kr.y + 4, kr.width - 10, 24f),
                  new Color(1, 1, 1, 0.22f), 12f, Grad());
            // The check mark turns dark on light swatches (grayscale above 0.55) so it stays
            // visible.
            if (i == secili)
                Ikon(new Rect(kr.x + kr.width / 2f - 15, kr.y + 17, 30, 30), "onay",
                     renkler[i].grayscale > 0.55f ? KoyuYazi : Color.white);
            // Clicking the already selected swatch plays the click sound but does not set d; the
            // method returns true only when the selection actually changes.
            if (Tik(kr) && i != secili)
            {
                secili = i; d = true;
            }
        }
        yy += 92f;
        return d;
    }
    // karakter değiştirince önizleme yeniden kurulur
    void KarakterDegis(int yon)
    {
        // Adding the length before the modulo keeps the index non-negative: view 0, yon -1 and 8
        // characters give (0 - 1 + 8) % 8 = 7.
        view = (view + yon + KA.Chars.Length) % KA.Chars.Length;
        msg = "";
        // Only an owned character becomes the selection; browsing onto one that is not owned
        // leaves KA.Sel unchanged while the preview shows view.
        if (KA.Owned(view)) KA.Sel = view;
        RebuildPreview();
    }
    // ayar satırı: etiket + seçenek düğmeleri
    int SecenekSatiri(float y, float x0, float gen, string etiket, string[] secenek,
                      int secili, int boyut)
    {
        Lbl(new Rect(x0, y, gen, 34f), etiket, 22, new Color(1, 1, 1, 0.9f), TextAnchor.MiddleLeft, true);
        // Equal widths with 8 px gaps: gen 620 and 3 options give (620 - 16) / 3 ≈ 201.3 px each,
        // with the buttons placed 38 px below the label.
        float w = (gen - 8f * (secenek.Length - 1)) / secenek.Length;
        int d = -1;
        for (int i = 0; i < secenek.Length; i++)
            if (Dugme(new Rect(x0 + i * (w + 8f), y + 38f, w, 52f), secenek[i],
                      i == secili ? KA.Hex("ff5a45") : KA.Hex("3a4660"),
                      i == secili ? KA.Hex("c4281c") : KA.Hex("262e42"), boyut))
                d = i;
        return d;
    }
    void AyarlarGUI()
    {
        // Every row writes into v and sets d; the single save at the end depends on d being set by
        // each change.
        AyarVeri v = Ayarlar.V; bool d = false;
        Fill(new Rect(0, 0, VW, 1080f), new Color(0.02f, 0.03f, 0.08f, 0.86f));
        // The panel is at most 620 px wide and centered; on a 500 px view it becomes 460 px with
        // x0 = 20.
        float gen = Mathf.Min(VW - 40f, 620f), x0 = (VW - gen) / 2f;
        Lbl(new Rect(0, 60f, VW, 60f), "AYARLAR", 40, Color.white, TextAnchor.MiddleCenter, true);
        // An unknown stored window mode gives -1 from IndexOf and falls back to highlighting the
        // first option.
        int em = System.Array.IndexOf(PencereMod, v.pencere); if (em < 0) em = 0;
        int s = SecenekSatiri(150f, x0, gen, "Pencere boyutu", PencereYazi, em, 17);
        if (s >= 0 && s != em)
        {
            v.pencere = PencereMod[s]; Ayarlar.PencereUygula(v.pencere); d = true;
        }
        // The display order reverses the stored level: Yazi 2 shows "Normal", 1 shows "Az", and
        // anything else shows "Kapalı"; the choice is stored as a string in v.ekranYazilari.
        int ys = Ayarlar.Yazi == 2 ? 0 : Ayarlar.Yazi == 1 ? 1 : 2;
        s = SecenekSatiri(255f, x0, gen * 0.56f, "Ekran yazıları",
                          new[] { "Normal", "Az", "Kapalı" }, ys, 18);
        if (s >= 0 && s != ys)
        {
            v.ekranYazilari = s == 0 ? "normal" : s == 1 ? "az" : "kapali";
            d = true;
        }
        int kadr = v.kameraAlani ? 1 : 0;
        // This row shares y = 255 with the previous one: the text row uses 0–56% of the width and
        // this one uses 60–100%.
        s = SecenekSatiri(255f, x0 + gen * 0.60f, gen * 0.40f, "Kamera alanı",
                          new[] { "Kapalı", "Açık" }, kadr, 18);
        if (s >= 0 && s != kadr)
        {
            v.kameraAlani = s == 1; d = true;
        }
        // ses/müzik: −/+ ile %10 adım; değer ortada
        string[] ad = { "Ses", "Müzik" };
        // Row 0 (sound) shows a plain label, while row 1 puts the music on/off toggle in that
        // label column; both rows get the same −/+ volume controls 70 px apart.
        for (int sira = 0; sira < 2; sira++)
        {
            float yy = 360f + sira * 70f;
            float deger = sira == 0 ? v.ses : v.muzik;
            if (sira == 0)
                Lbl(new Rect(x0, yy, gen * 0.40f, 52f), ad[sira], 22,
                    new Color(1, 1, 1, 0.9f), TextAnchor.MiddleLeft, true);
            else if (Dugme(new Rect(x0, yy, gen * 0.38f, 52f),
                           v.muzikAcik ? "Müzik: Açık" : "Müzik: Kapalı",
                           v.muzikAcik ? KA.Hex("3fae5a") : KA.Hex("3a4660"),
                           v.muzikAcik ? KA.Hex("2a7c3e") : KA.Hex("262e42"), 18))
            { v.muzikAcik = !v.muzikAcik; Ayarlar.SesUygula(); d = true; }
            float gx = x0 + gen * 0.4f, gw = gen * 0.6f;
            bool eksi = Dugme(new Rect(gx, yy, 64f, 52f), "−", KA.Hex("3a4660"), KA.Hex("262e42"), 26);
            Lbl(new Rect(gx + 64f, yy, gw - 128f, 52f), "%" + Mathf.RoundToInt(deger * 100f),
                24, Color.white, TextAnchor.MiddleCenter, true);
            bool arti = Dugme(new Rect(gx + gw - 64f, yy, 64f, 52f), "+", KA.Hex("3a4660"),
                              KA.Hex("262e42"), 26);
            if (eksi || arti)
            {
                // Steps by 0.1, rounds to tenths and clamps: 0.73 plus + gives 0.83, which rounds
                // to 0.8; 1.0 plus + gives 1.1, which clamps to 1.
                deger = Mathf.Clamp01(Mathf.Round((deger + (arti ? 0.1f : -0.1f)) * 10f) / 10f);
                if (sira == 0) v.ses = deger; else v.muzik = deger;
                Ayarlar.SesUygula(); d = true;
            }
        }
        // otomatik oynatma: üç aç/kapa düğmesi tek satırda
        Lbl(new Rect(x0, 510f, gen, 34f), "Otomatik oynat (F10)", 22,
            new Color(1, 1, 1, 0.9f), TextAnchor.MiddleLeft, true);
        // Three equal buttons with two 8 px gaps, so each is (gen - 16) / 3 wide.
        float aw = (gen - 16f) / 3f;
        string[] etk = { "Oynat: " + (OtoOynat.Acik ? "Açık" : "Kapalı"),
                         "Devralma: " + (v.devralma ? "Açık" : "Kapalı"),
                         "OTO simgesi: " + (v.otoSimge ? "Açık" : "Kapalı") };
        bool[] yak = { OtoOynat.Acik, v.devralma, v.otoSimge };
        for (int j = 0; j < 3; j++)
            if (Dugme(new Rect(x0 + j * (aw + 8f), 548f, aw, 52f), etk[j],
                      yak[j] ? KA.Hex("3fae5a") : KA.Hex("3a4660"),
                      yak[j] ? KA.Hex("2a7c3e") : KA.Hex("262e42"), 15))
            {
                // Autoplay state is toggled on OtoOynat.Acik itself, while the other two toggles
                // live in v.
                if (j == 0) OtoOynat.Acik = !OtoOynat.Acik;
                else if (j == 1) v.devralma = !v.devralma;
                else v.otoSimge = !v.otoSimge;
                d = true;
            }
        Lbl(new Rect(x0, 604f, gen, 26f), "Devralma: dokununca kontrol sende; 8 sn sonra oyun yine oynar.",
            15, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleLeft, true);
        // A null difficulty reads as "normal"; prefix matching maps "kol…" to Easy, "zor…" to
        // Hard, and anything else to Normal.
        string zor = (v.zorluk ?? "normal").ToLowerInvariant();
        int zs = zor.StartsWith("kol") ? 0 : zor.StartsWith("zor") ? 2 : 1;
        s = SecenekSatiri(636f, x0, gen, "Zorluk (sana aynı anda saldıran zombi: 6 / 8 / 11)",
                          new[] { "Kolay", "Normal", "Zor" }, zs, 20);
        if (s >= 0 && s != zs)
        {
            v.zorluk = s == 0 ? "kolay" : s == 1 ? "normal" : "zor"; d = true;
        }
        // yeşil sahne: arka plan seçimi
        int asil = v.yesilEkran ? 1 : 0;
        s = SecenekSatiri(734f, x0, gen * 0.40f, "Arka plan", new[] { "Lunapark", "Yeşil" }, asil, 18);
        if (s >= 0 && s != asil) { v.yesilEkran = s == 1; d = true; }
        // kalite seviyesi
        int kl = Kalite.Seviye;
        // Kalite.Seviye indexes Kalite.Ad and Kalite.Kod; the chosen code is stored first so that
        // Kalite.Uygula applies the new value.
        s = SecenekSatiri(734f, x0 + gen * 0.44f, gen * 0.56f, "Kalite (PC Pro)", Kalite.Ad, kl, 18);
        if (s >= 0 && s != kl) { v.kalite = Kalite.Kod[s]; Kalite.Uygula(); d = true; }
        // Maps the stored limit to the row: 30 → 0, 0 (no limit) → 2, and any other value → 1,
        // shown as 60.
        int fl = v.fpsSiniri == 30 ? 0 : v.fpsSiniri == 0 ? 2 : 1;
        s = SecenekSatiri(832f, x0, gen, "FPS sınırı (yayında 60 önerilir)",
                          new[] { "30", "60", "Sınırsız" }, fl, 20);
        if (s >= 0 && s != fl)
        {
            v.fpsSiniri = s == 0 ? 30 : s == 1 ? 60 : 0;
            Ayarlar.FpsUygula();
            d = true;
        }
        // TikTok adı yazılı değilse bunun yerine uyarı gösterilir
        string ya = Ayarlar.YayinciAdi;
        // Drawn between the title and the first row at y = 112.
        Lbl(new Rect(0, 112f, VW, 30f),
            "TikTok adı: " + (ya.Length > 0 ? "@" + ya : "Ayarlar.json'da yazılı değil"),
            16, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter, true);
        // "Nasıl oynanır?" kenar tablosu: ayrı tam ekran sayfa
        if (Dugme(new Rect(x0, 932f, gen * 0.42f, 44f), "Nasıl oynanır  \u203A",
                  KA.Hex("3a4660"), KA.Hex("262e42"), 18))
            rehberAcik = true;
        if (Dugme(new Rect(x0 + gen * 0.44f, 932f, gen * 0.56f, 44f),
                  "\u0130zleyici Dilekleri listesini g\u00f6ster", KA.Hex("3fae5a"),
                  KA.Hex("2a7c3e"), 16))
            dilekAcik = true;
        // Kapat en altta
        if (Dugme(new Rect(VW / 2f - 150f, 990f, 300f, 60f), "KAPAT", KA.Hex("ff5a45"),
                  KA.Hex("c4281c"), 28))
            ayarAcik = false;
        // One save and one sound per pass, however many settings changed.
        if (d) { Ayarlar.Kaydet(); Ses.YeniUI("ayar", 0.5f); }
    }
    // TikTok'taki 6 dilek ve tam aynı Türkçe açıklamaları (metni kopyala/yapıştır)
    public static string[,] DilekListesi()
    {
        return new[,]
        {
            { "Gül", "Zombi ol, saldır!", "z" },
            { "Corgi", "Zombileri öfkelendir!", "z" },
            { "Galaksi", "DEV MAKİNİST ol!", "z" },
            { "Donut", "Yardımcı ol, takıma katıl!", "y" },
            { "Konfeti", "Zombileri şokla!", "y" },
            { "Kuğu", "Güçlü Adam ol, takıma katıl!", "y" },
        };
    }
    /// <summary>
    /// Joins the rows as "name: description" lines separated by newlines with no trailing newline;
    /// the first line is "Gül: Zombi ol, saldır!".
    /// </summary>
    public static string DilekMetni()
    {
        var d = DilekListesi();
        var b = new System.Text.StringBuilder();
        for (int i = 0; i < d.GetLength(0); i++)
            b.Append(d[i, 0]).Append(": ").Append(d[i, 1]).Append(i < d.GetLength(0) - 1 ? "\n" : "");
        return b.ToString();
    }
    void DilekGUI()
    {
        Fill(new Rect(0, 0, VW, 1080f), new Color(0.02f, 0.03f, 0.08f, 0.90f));
        float gen = Mathf.Min(VW - 40f, 620f), x0 = (VW - gen) / 2f;
        Lbl(new Rect(0, 56f, VW, 56f), "İzleyici Dilekleri", 38, Color.white, TextAnchor.MiddleCenter, true);
        Lbl(new Rect(x0, 116f, gen, 28f), "Yayından ÖNCE LIVE Studio > Araçlar > İzleyici Dilekleri'ne gir.",
            17, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleCenter, true);
        Lbl(new Rect(x0, 142f, gen, 28f), "Bu 6 seçeneği ekle, açıklamaları aynen yaz.", 17,
            new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, true);
        string[,] d = DilekListesi();
        for (int i = 0; i < d.GetLength(0); i++)
        {
            // Rows are 70 px apart from y = 190, so six 60 px rows end at 600, just above the text
            // area at 616.
            float y = 190 + i * 70f;
            bool z = d[i, 2] == "z";
            Yuvar(new Rect(x0, y, gen, 60f), z
                  ? new Color(1f, 0.30f, 0.30f, 0.12f) : new Color(0.30f, 1f, 0.5f, 0.08f), 14f);
            Lbl(new Rect(x0 + 16f, y - 9f, gen * 0.38f, 40f), d[i, 0], 21, Color.white,
                TextAnchor.MiddleLeft, true);
            Lbl(new Rect(x0 + 16f, y + 26f, gen * 0.38f, 26f), z ? "zombi tarafı" : "yayıncının tarafı",
                14, z ? new Color(1f, 0.55f, 0.5f) : new Color(0.55f, 1f, 0.65f), TextAnchor.MiddleLeft, true);
            Lbl(new Rect(x0 + gen * 0.38f, y, gen * 0.62f - 12f, 60f), d[i, 1], 19,
                z ? new Color(1f, 0.8f, 0.75f) : new Color(0.75f, 1f, 0.8f), TextAnchor.MiddleLeft, true);
        }
        // kopyalanabilir metin alanı; TR karakterler için ana stilin fontu
        if (dilekSt == null)
        {
            // Created lazily inside the GUI pass, because Unity's GUI.skin can only be read during
            // OnGUI; after that the style is reused.
            dilekSt = new GUIStyle(GUI.skin.textArea); dilekSt.wordWrap = true; dilekSt.fontSize = 15;
            if (st != null) dilekSt.font = st.font;
        }
        // The value TextArea returns is ignored, so edits do not stick and each pass shows the
        // generated text again.
        GUI.TextArea(new Rect(x0, 616f, gen, 132f), DilekMetni(), dilekSt);
        if (Dugme(new Rect(x0, 760f, gen * 0.58f, 58f), "Metni panoya kopyala",
                  KA.Hex("3fae5a"), KA.Hex("2a7c3e"), 20))
        { GUIUtility.systemCopyBuffer = DilekMetni(); dilekKopyalandi = "Kopyaland\u0131 \u2713"; dilekT = Time.unscaledTime; }
        if (dilekKopyalandi.Length > 0 && Time.unscaledTime - dilekT < 2.5f)
            Lbl(new Rect(x0 + gen * 0.6f, 760f, gen * 0.4f, 58f), dilekKopyalandi, 20,
                new Color(0.6f, 1f, 0.7f), TextAnchor.MiddleCenter, true);
        Lbl(new Rect(x0, 826f, gen, 26f), "Zombi tarafı büyüdükçe zombi büyür.", 15,
            new Color(1, 1, 1, 0.55f), TextAnchor.MiddleCenter, true);
        if (Dugme(new Rect(VW / 2f - 150f, 880f, 300f, 66f), "GERİ", KA.Hex("3a4660"),
                  KA.Hex("262e42"), 28))
            dilekAcik = false;
    }
    // "Nasıl oynanır?" kenar tablosu: tam ekran rehber sayfası
    void RehberAyarGUI()
    {
        // Hosts NasilOynanirSatirlari at y = 200; its two rows at 200 and 318 end around 408,
        // which leaves room for the back button at 560.
        Fill(new Rect(0, 0, VW, 1080f), new Color(0.02f, 0.03f, 0.08f, 0.86f));
        float gen = Mathf.Min(VW - 40f, 620f), x0 = (VW - gen) / 2f;
        Lbl(new Rect(0, 60f, VW, 60f), "Nasıl oynanır", 40, Color.white, TextAnchor.MiddleCenter, true);
        Lbl(new Rect(x0, 122f, gen, 28f), "Kenar tablosu: hediye resmi ve altında kısa eylem adı.",
            17, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, true);
        Lbl(new Rect(x0, 150f, gen, 28f), "Sabit (varsayılan): hep görünür.",
            17, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, true);
        NasilOynanirSatirlari(200f, x0, gen);
        if (Dugme(new Rect(VW / 2f - 150f, 560f, 300f, 66f), "GERİ", KA.Hex("3a4660"), KA.Hex("262e42"), 28))
            rehberAcik = false;
    }
    // rehber düzenleme satırları
    void NasilOynanirSatirlari(float y, float x0, float gen)
    {
        AyarVeri v = Ayarlar.V; bool d = false;
        // Cleaning the stored mode first lets EtkinMod reflect a valid value; if it is still not
        // found in ModKod, s is -1 and no option is highlighted.
        NasilOynanir.ModTemiz(v.rehberModu);  // elle bozulmuş mod temizlenir
        string em = NasilOynanir.EtkinMod;
        int s = System.Array.IndexOf(NasilOynanir.ModKod, em);
        int es = SecenekSatiri(y, x0, gen, "Nasıl oynanır (kenar tablosu)", NasilOynanir.ModAd, s, 20);
        if (es >= 0 && es != s)
        {
            // Index 0 is written directly as "kapali"; any other mode is only staged in onayMod
            // and takes effect after the confirmation dialog.
            if (es == 0) { v.rehberModu = "kapali"; d = true; }
            else onayMod = NasilOynanir.ModKod[es];
        }
        // Index 0 ("Açık") stands for hediyeEylemleri being true.
        int has = v.hediyeEylemleri ? 0 : 1;
        es = SecenekSatiri(y + 118f, x0, gen, "Hediye eylemleri",
                           new[] { "Açık", "Kapalı (acil durum)" }, has, 18);
        if (es >= 0 && es != has) { v.hediyeEylemleri = es == 0; d = true; }
        // This method saves on its own, because it runs from the guide page and not through
        // AyarlarGUI.
        if (d) { Ayarlar.Kaydet(); Ses.YeniUI("ayar", 0.5f); }
    }
    // rehber modu onay penceresi
    void OnayGUI()
    {
        Fill(new Rect(0, 0, VW, 1080f), new Color(0.03f, 0.04f, 0.1f, 0.78f));
        // Dialog box 360 px tall starting at y = 300, at most 560 px wide.
        float gen = Mathf.Min(VW - 40f, 560f), x0 = (VW - gen) / 2f, y = 300f;
        Yuvar(new Rect(x0, y, gen, 360f), new Color(0.07f, 0.09f, 0.18f, 0.98f), 22f);
        int oi = System.Array.IndexOf(NasilOynanir.ModKod, onayMod);
        // Shows the mode's display name when onayMod is found in ModKod, otherwise the raw mode
        // string.
        Lbl(new Rect(x0, y + 20f, gen, 40f), "Nasıl oynanır: " + (oi >= 0 ? NasilOynanir.ModAd[oi] : onayMod),
            26, new Color(1f, 0.36f, 0.54f), TextAnchor.MiddleCenter, true);
        if (onaySt == null)
            onaySt = new GUIStyle(st) { wordWrap = true, alignment = TextAnchor.UpperCenter, fontSize = 20 };
        Color eski = GUI.color; GUI.color = new Color(0.93f, 0.94f, 0.98f);
        onaySt.normal.textColor = Color.white;
        GUI.Label(new Rect(x0 + 24f, y + 74f, gen - 48f, 120f),
            "TikTok kısıtlamalarında iade yapılmaz.", onaySt);
        GUI.color = eski;
        if (onayHata.Length > 0)
        {
            Color onceki = GUI.color; GUI.color = new Color(1f, 0.55f, 0.5f);
            GUIStyle hs = new GUIStyle(onaySt) { fontSize = 16 };
            GUI.Label(new Rect(x0 + 24f, y + 196f, gen - 48f, 56f), onayHata, hs);
            GUI.color = onceki;
        }
        // Two buttons with 20 px margins: 20 + bw + 20 + bw + 20 = gen, so gen 560 gives bw = 250.
        float bw = (gen - 60f) / 2f;
        // Vazgeç: gönderim sürerken gizlenir
        if (!onayGidiyor && Dugme(new Rect(x0 + 20f, y + 270f, bw, 64f), "Vazgeç",
            KA.Hex("3a4660"), KA.Hex("262e42"), 24))
        {
            // Cancelling clears the staged mode and the error but leaves the stored guide mode as
            // it was.
            onayMod = null; onayHata = "";
        }
        if (onayGidiyor)
        {
            Lbl(new Rect(x0, y + 270f, gen, 64f), "Kaydediliyor…", 24, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleCenter, true);
        }
        else if (Dugme(new Rect(x0 + 40f + bw, y + 270f, bw, 64f), "Anladım",
                       KA.Hex("ff5c8a"), KA.Hex("c42a5a"), 26))
        {
            // Unity runs a coroutine synchronously up to its first yield, so OnayGonder clears
            // onayMod and saves the mode during this same call.
            StartCoroutine(OnayGonder(onayMod));
        }
    }
    // mod yerelde kaydedilir; kod varsa onay sunucuya da bildirilir
    System.Collections.IEnumerator OnayGonder(string mod)
    {
        onayHata = ""; onayMod = null;
        onayGidiyor = false;
        Ayarlar.V.rehberModu = mod;
        // Records the connection code current at confirmation time, which may be empty.
        Ayarlar.V.rehberOnayKod = KKBaglanti.Kod;
        Ayarlar.Kaydet();
        Ses.YeniUI("ayar", 0.5f);
        // With no code, nothing is sent and the local save is the whole result.
        if (string.IsNullOrEmpty(KKBaglanti.Kod)) { yield break; }
        bool ok = false;
        string mesaj = "";
        // The callback fills the captured locals, which are read only after the request's
        // enumerator finishes.
        yield return KKBaglanti.RehberOnay(mod, (b, m) => { ok = b; mesaj = m; });
        if (!ok)
        {
            // An empty message from the server is shown as "bağlantı".
            onayHata = "onay kaydedilemedi: " + (string.IsNullOrEmpty(mesaj) ? "bağlantı" : mesaj);
            Debug.LogWarning("KK rehber onayi: " + onayHata);
        }
    }
    // kayıtlı kod yalnız bir kez yüklenir ve doğrulanır
    void KodBaslat()
    {
        // The flag is set before loading, so later calls return at once even though validation is
        // still running.
        if (kodYuklendi) return;
        kodYuklendi = true;
        KKBaglanti.Yukle();
        if (KKBaglanti.Kod.Length > 0)
            StartCoroutine(KKBaglanti.Dogrula(KKBaglanti.Kod));
    }

    /// <summary>
    /// Sets kodBekle while validation runs, plays a result sound, and on a valid code closes the
    /// code screen and calls StartTikTok(false).
    /// </summary>
    System.Collections.IEnumerator KodDogrulaBasla(string kod)
    {
        kodBekle = true;
        yield return KKBaglanti.Dogrula(kod);
        // sonuca göre ses çalınır
        Ses.YeniUI(KKBaglanti.D == KKBaglanti.Durum.Gecerli ? "kod_dogru" : "kod_yanlis", 0.6f);
        kodBekle = false;
        if (KKBaglanti.D == KKBaglanti.Durum.Gecerli)
        {
            kodEkrani = false;
            StartTikTok(false);
        }
    }
}

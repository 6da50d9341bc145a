/*
 * Draws the in-game heads-up layer, in a virtual canvas VW wide and 1080 tall, from state kept on
 * the Game partial class: units, floating texts, scores, the player and the pause flag. World
 * elements come first: health bars, boss warnings and floating texts, each placed through ToGui
 * and skipped when it fails. Then comes one of three top panels, chosen by salgin, zombieMode or
 * neither. After that a player card, either a narrow streamer layout or the full card with items,
 * streak, charge and buffs. Last come the cooldowns, feed, combo, banner and the overlays for
 * death, low health and pause.
 */
using UnityEngine;

public partial class Game : MonoBehaviour
{
    void HudGUI()
    {
        // Everything below reads player fields, so nothing is drawn until a player exists.
        if (player == null) return;

        // Sağlık barları
        for (int i = 0; i < units.Count; i++)
        {
            // Dead units, bosses and the player get no overhead bar here; bosses get their own bar
            // in the top panel.
            var u = units[i]; if (u.dead || u.boss || u.isPlayer) continue;
            // In tiktok mode only zombies keep overhead bars.
            if (tiktok && !u.isZombie) continue;
            if (u.isZombie && u.hp >= u.maxhp) continue;   // sadece yaralıyken göster
            float boy = u.rig != null ? u.rig.scale : 1f;
            // The anchor height scales with the rig, so a rig scale of 2 puts the bar at 4.5 units
            // instead of 2.25.
            if (!ToGui(new Vector3(u.x, 2.25f * boy, u.z), out var wp)) continue;
            float W = u.isZombie ? 54 : 86;
            // The dark backing is 4 px wider and taller than the fill, which leaves a 2 px frame
            // around it.
            Yuvar(new Rect(wp.x - W / 2 - 2, wp.y - 2, W + 4, 12), new Color(0, 0, 0, .65f), 6f);
            float h = Mathf.Clamp01(u.hp / u.maxhp);
            // Below 5% health no fill is drawn, so a nearly dead unit shows only the dark frame.
            // For example, hp 20 of 100 gives a fill 0.2 of W wide.
            if (h > .05f) Yuvar(new Rect(wp.x - W / 2, wp.y, W * h, 8), u.team == 0 ? (u.isPlayer ? new Color(.36f, 1f, .48f) : Red) : (u.team == 1 ? Blue : new Color(.7f, .88f, .3f)), 4f);
            if (!u.isZombie)  // zombilere isim/siniy çizmiyoruz — yoğun hordede okunmaz hâle geliyor
            {
                // The label suffix " +lw" appears only when lw is positive, and the colour comes
                // from KA.Tier only when the tier index is above zero.
                var tier = KA.TierOf(u.lw);
                Lbl(new Rect(wp.x - 150, wp.y - 34, 300, 30), u.label + (u.lw > 0 ? " +" + u.lw : ""), 20, tier > 0 ? KA.Tier[tier] : Color.white);
            }
        }

        // Boss telegraph
        for (int i = 0; i < units.Count; i++)
        {
            var u = units[i]; if (!u.boss || u.dead || u.tele <= 0) continue;
            if (!ToGui(new Vector3(u.x, 4.6f, u.z), out var wp)) continue;
            Lbl(new Rect(wp.x - 200, wp.y - 30, 400, 60), "!  KAÇ  !", 44, new Color(1, .2f, .35f));
        }

        // Uçan yazılar
        // Yayıncı modunda yazı ayarı kısıksa hiç çizilmez. Önce sayılar, sonra büyük yazılar
        // çizilir; böylece büyük yazılar üstte kalır.
        int kat = tiktok && Ayarlar.Yazi < 2 ? 0 : 2;
        for (int katman = 0; katman < kat; katman++) for (int i = 0; i < texts.Count; i++)
        {
            var f = texts[i];
            // A text counts as a number when it ends in a digit and has no '+': "125" qualifies,
            // while "+5" and "HIT" do not.
            bool sayi = f.s.Length > 0 && char.IsDigit(f.s[f.s.Length - 1]) && !f.s.Contains("+");
            bool buyuk = f.big && !sayi;
            // Pass 0 draws everything that is not buyuk and pass 1 draws only buyuk texts, so each
            // text is drawn exactly once.
            if ((katman == 1) != buyuk) continue;
            if (!ToGui(f.pos, out var wp)) continue;
            // Alpha is full while life is 0.4 or more and fades linearly below that; life 0.2
            // gives alpha 0.5.
            var c = f.col; c.a = Mathf.Clamp01(f.life * 2.5f);
            if (buyuk)
                KalinYazi(new Rect(wp.x - 220, wp.y - 58, 440, 44), f.s, tiktok ? 30 : 28, c);
            else
                Lbl(new Rect(wp.x - 200, wp.y - 20, 400, 40), f.s,
                    tiktok && sayi ? (f.big ? 26 : 21) : (f.big ? 28 : 22), c);
        }

        // Horizontal centre of the virtual canvas, used by the panels, bars and overlays below.
        float cx = VW / 2;

        // Üst skor paneli
        if (salgin)
        {
            // Hayatta kalma: hayatta kaç kişi var + kalan süre
            int hayatta = 0; foreach (var u in units) if (!u.isZombie && u.team == 0 && !u.dead) hayatta++;
            // The panel has three sections split by thin dividers: survivors, a timer in the
            // middle and points on the right.
            var r = new Rect(cx - 300, 18, 600, 64);
            Golge(r, .4f); Yuvar(r, CamKoyu, 32f);
            Ikon(new Rect(r.x + 24, r.y + 14, 36, 36), "kisi", player.team == 2 ? Enfekte : Color.white);
            Lbl(new Rect(r.x + 72, r.y, 200, 64), "HAYATTA " + hayatta, 30, Color.white, TextAnchor.MiddleLeft);
            Yuvar(new Rect(r.x + 246, r.y + 18, 3, 28), new Color(1, 1, 1, .3f), 1.5f);
            int kalan = Mathf.Max(0, Mathf.CeilToInt(time)); // Alt sınıra inince -1 göstermesin
            // Seconds are shown as m:ss, so kalan 125 becomes "2:05".
            Lbl(new Rect(r.x + 250, r.y, 120, 64), (kalan / 60) + ":" + (kalan % 60).ToString("00"), 34, Color.white, TextAnchor.MiddleCenter);
            Yuvar(new Rect(r.x + 372, r.y + 18, 3, 28), new Color(1, 1, 1, .3f), 1.5f);
            Lbl(new Rect(r.x + 392, r.y, 196, 64), player.puan + " puan", 28, Sari, TextAnchor.MiddleLeft);
            // Puan sıralaması: ilk dört satır ve her zaman oyuncunun kendi satırı.
            var sira = SalginSira();
            // Ranking rows start at y 150 and move down 38 px per row that is drawn.
            float sy = 150f;
            for (int i = 0; i < sira.Count; i++)
            {
                // After the first four rows, only the player's row is drawn, and it keeps its true
                // rank number, for example 7.
                if (i >= 4 && sira[i] != player) continue;
                var u = sira[i];
                // sy advances only for rows that are drawn, so a player ranked below fourth
                // appears directly under the fourth row.
                var row = new Rect(VW - 300, sy, 276, 34); sy += 38;
                Yuvar(row, u == player ? new Color(1, 1, 1, .22f) : new Color(0, 0, 0, .38f), 17f);
                Lbl(new Rect(row.x + 12, row.y, 30, 34), (i + 1).ToString(), 18, new Color(1, 1, 1, .7f), TextAnchor.MiddleLeft, false);
                Lbl(new Rect(row.x + 40, row.y, 150, 34), u.label, 19, u.team == 2 ? Enfekte : Color.white, TextAnchor.MiddleLeft, false);
                Lbl(new Rect(row.x + 180, row.y, 84, 34), u.puan.ToString(), 19, Sari, TextAnchor.MiddleRight, false);
            }
        }
        else if (!zombieMode)
        {
            // Pass 0 is the red box for score[0] left of centre, and pass 1 is the blue box for
            // score[1] on the right.
            for (int s = 0; s < 2; s++)
            {
                var r = new Rect(s == 0 ? cx - 214 : cx + 104, 18, 110, 64);
                Golge(r, .35f);
                Yuvar(r, Color.Lerp(s == 0 ? Red : Blue, Color.black, .3f), 22f);
                // A flat base darkened 30% toward black goes down first, then the gradient layer
                // goes over it. The same two-layer pattern is used for the other bars and cards.
                Yuvar(r, s == 0 ? Red : Blue, 22f, Grad());
                Lbl(r, score[s].ToString(), 42, Color.white);
            }
            Yuvar(new Rect(cx - 96, 18, 192, 64), CamKoyu, 22f);
            int sec = Mathf.Max(0, Mathf.CeilToInt(time)); // Alt sınıra inince -1 göstermesin
            Lbl(new Rect(cx - 96, 18, 192, 64), (sec / 60) + ":" + (sec % 60).ToString("00"), 36, Color.white);
        }
        else
        {
            var r = new Rect(cx - 230, 18, 460, 64);
            if (!tiktok)
            {
                Golge(r, .4f); Yuvar(r, CamKoyu, 32f);
                Ikon(new Rect(r.x + 24, r.y + 14, 36, 36), "kafa", Color.white);
                Lbl(new Rect(r.x + 72, r.y, 190, 64), "DALGA " + wave, 32, Color.white, TextAnchor.MiddleLeft);
                Yuvar(new Rect(r.x + 252, r.y + 18, 3, 28), new Color(1, 1, 1, .3f), 1.5f);
                Lbl(new Rect(r.x + 272, r.y, 180, 64), zkills + " zombi", 28, Sari, TextAnchor.MiddleLeft);
            }

            // Only the first living boss in units gets the big bar.
            Unit boss = null; foreach (var u in units) if (u.boss && !u.dead) { boss = u; break; }
            // On a narrow tiktok screen (VW < 1000) the boss bar is left out entirely.
            if (boss != null && !(tiktok && VW < 1000))
            {
                // ust pushes the bar down in tiktok mode: 22 px when narrow, 40 px otherwise.
                float ust = tiktok ? (VW < 1000 ? 22 : 40) : 0;
                float bw = Mathf.Min(800, VW - 70), bx = cx - bw / 2;
                // In tiktok mode the name shows only if the boss label starts with "@". Otherwise
                // bossAd is empty and the title is skipped.
                string bossAd = tiktok ? (boss.label != null && boss.label.StartsWith("@") ? boss.label : "") : "BOSS";
                if (bossAd.Length > 0)
                    Lbl(new Rect(bx, 94 + ust, bw, 30), bossAd, tiktok && VW < 1000 ? 17 : 22, new Color(1f, .62f, .86f));
                Yuvar(new Rect(bx - 4, 126 + ust, bw + 8, 26), CamKoyu, 13f);
                float h = Mathf.Clamp01(boss.hp / boss.maxhp);
                // The fill is skipped at 2% or less, the same idea as the 5% cutoff on unit bars.
                if (h > .02f) { Yuvar(new Rect(bx, 130 + ust, bw * h, 18), new Color(.75f, .12f, .42f), 9f); Yuvar(new Rect(bx, 130 + ust, bw * h, 18), new Color(1, .5f, .76f), 9f, Grad()); }
            }
        }

        // Oyuncu kartı: oynamadan hiçbir şey anlaşılmıyordu. Can/rütbe + iki özel yetenek (sol/sağ tık)
        var ch = player.ch;
        // This flag selects the compact streamer layout. It also hides the cooldown boxes and the
        // feed further down.
        bool yayinciTelTasarimi = tiktok && VW < 1000;
        // While the how-to card or the waiting screen is up, no card is drawn and the stored panel
        // rect is cleared to Rect.zero.
        if (yayinciTelTasarimi && (NasilOynanir.KartAcik || TikTokMod.BeklemeEkrani))
            YayinciPanelEkran = Rect.zero;
        else if (yayinciTelTasarimi)
        {
            // The streamer widgets shift down by UstKay times the canvas height.
            float altPay = UstKay * 1080f;
            if (player.sarj > .28f)
            {
                // Charge maps from 0.28 to 1.10 onto 0..1, so sarj 0.69 gives p 0.5. The bar turns
                // pale yellow once p reaches 1.
                float p = Mathf.Clamp01((player.sarj - .28f) / .82f);
                Yuvar(new Rect(cx - 90, 680, 180, 18), new Color(0, 0, 0, .6f), 9f);
                if (p > .06f) Yuvar(new Rect(cx - 87, 683, 174 * p, 12), p >= 1 ? new Color(1f, .95f, .5f) : new Color(1f, .7f, .15f), 6f);
            }
            // Before yayinciPanelT the full streamer card shows. From then on only a small button
            // remains, which opens the panel through YayinciPanelAc and carries a health dot.
            if (Time.unscaledTime >= yayinciPanelT)
            {
                var r = new Rect(VW * .88f - 54, 240 + altPay, 50, 50);
                // The on-screen rect is stored scaled by gs, while the drawing itself uses canvas
                // coordinates.
                YayinciPanelEkran = new Rect(r.x * gs, r.y * gs, r.width * gs, r.height * gs);
                if (Dugme(r, "", new Color(.16f, .19f, .28f, .55f), new Color(.1f, .12f, .18f, .55f), 10))
                    YayinciPanelAc();
                float h = Mathf.Clamp01(player.hp / player.maxhp);
                // The dot turns red below 30% health.
                Yuvar(new Rect(r.x + 15, r.y + 15, 20, 20), h < 0.3f ? new Color(1, .4f, .32f, .9f) : new Color(.47f, .93f, .46f, .8f), 10f);
            }
            else
            {
                var kart = new Rect(VW * .555f - 8, 236 + altPay, VW * .88f - VW * .555f + 16, 82);
                YayinciPanelEkran = new Rect(kart.x * gs, kart.y * gs, kart.width * gs, kart.height * gs);
                Yuvar(kart, CamKoyu, 16f);
                string yAd = TikTokMod.I != null && TikTokMod.I.yayinciAd.Length > 0 ? "@" + TikTokMod.I.yayinciAd : "YAYINCI";
                Lbl(new Rect(VW * .555f, 238 + altPay, VW * .88f - VW * .555f, 32), yAd, yAd.Length > 13 ? 21 : 24, Color.white, TextAnchor.MiddleLeft);
                float yh = Mathf.Clamp01(player.hp / player.maxhp);
                var cub = new Rect(VW * .555f, 274 + altPay, VW * .88f - VW * .555f, 36);
                Yuvar(cub, new Color(0, 0, 0, .6f), 18f);
                if (yh > .01f)
                {
                    // The fill is at least 30 px wide, so a low but nonzero health still shows a
                    // rounded bar.
                    var dol = new Rect(cub.x + 3, cub.y + 3, Mathf.Max(30, (cub.width - 6) * yh), cub.height - 6);
                    bool kr = yh < 0.3f;
                    Yuvar(dol, kr ? new Color(.76f, .13f, .11f) : new Color(.14f, .6f, .25f), 15f);
                    Yuvar(dol, kr ? new Color(1, .47f, .36f) : new Color(.47f, .93f, .46f), 15f, Grad());
                }
                // The streamer card rounds health to a whole percent, while the full card shows
                // one decimal.
                Lbl(cub, "%" + Mathf.RoundToInt(yh * 100), 21, Color.white);
                string buf = (player.bufDef > 0 ? "SAVUNMA  " : "") + (player.bufSpd > 0 ? "HIZ" : "");
                if (buf.Length > 0) Lbl(new Rect(VW * .555f, 318 + altPay, VW * .88f - VW * .555f, 28), buf, 21, new Color(.65f, .88f, 1f), TextAnchor.MiddleLeft);
            }
        }
        else
        {
        // The full player card, used whenever the narrow streamer layout is off, including tiktok
        // on wide screens.
        var kk = new Rect(30, 934, 486, 116);
        YayinciPanelEkran = new Rect(kk.x * gs, kk.y * gs, kk.width * gs, kk.height * gs);
        Kart(kk, CamKoyu, 28f);
        Yuvar(new Rect(kk.x + 14, kk.y + 14, 88, 88), new Color(.72f, .12f, .1f), 44f);
        Yuvar(new Rect(kk.x + 14, kk.y + 14, 88, 88), new Color(1f, .45f, .32f), 44f, Grad());
        Ikon(new Rect(kk.x + 36, kk.y + 34, 44, 44), "kisi", Color.white);
        // In tiktok mode a non-empty streamer name is shown with "@"; otherwise the class name in
        // capitals is used.
        string who = tiktok && TikTokMod.I != null && TikTokMod.I.yayinciAd.Length > 0 ? "@" + TikTokMod.I.yayinciAd : ch.name.ToUpper();
        Lbl(new Rect(kk.x + 118, kk.y + 10, 240, 38), who, who.Length > 14 ? 22 : 28, Color.white, TextAnchor.MiddleLeft);
        // Mobilde dar alanda "HACKER · +14 / +2" sığmıyordu; rütbe sadece masaüstünde kalsın.
        // Sınıf adı (ör. MADENCİ) zaten kartın başlığında yazılı; aynısı satırda da geçiyordu.
        bool rutbeGoster = VW >= 1000 && ch.role.ToUpper() != ch.name.ToUpper();
        Lbl(new Rect(kk.x + 118, kk.y + 10, 352, 38),
            (rutbeGoster ? ch.role.ToUpper() + "   " : "") + "+" + player.lw + " / +" + player.lo, 18, Sari, TextAnchor.MiddleRight, false);
        float h = Mathf.Clamp01(player.hp / player.maxhp);
        var bar = new Rect(kk.x + 118, kk.y + 56, 352, 36);
        Yuvar(bar, new Color(0, 0, 0, .55f), 18f);
        if (h > .01f)
        {
            var fill = new Rect(bar.x + 3, bar.y + 3, Mathf.Max(30, (bar.width - 6) * h), bar.height - 6);
            bool low = h < .3f;
            Yuvar(fill, low ? new Color(.76f, .13f, .11f) : new Color(.14f, .6f, .25f), 15f);
            Yuvar(fill, low ? new Color(1, .47f, .36f) : new Color(.47f, .93f, .46f), 15f, Grad());
        }
        Lbl(bar, "%" + (h * 100).ToString("0.0"), 20, Color.white);
        // İki özel yetenek
        for (int s = 0; s < 2 && !tiktok; s++)
        {
            var eq = new Rect(36 + s * 98, 834, 88, 88);
            Golge(eq, .35f);
            Yuvar(eq, CamKoyu, 22f);
            if (esya[s] >= 0)
            {
                // Item id 3 is drawn as KUTU in an amber colour, and any other non-negative id as
                // BOMBA in red.
                var bg = esya[s] == 3 ? new Color(.86f, .62f, .3f) : new Color(.93f, .28f, .17f);
                var icd = new Rect(eq.x + 8, eq.y + 8, 72, 72);
                Yuvar(icd, Color.Lerp(bg, Color.black, .3f), 16f);
                Yuvar(icd, Color.Lerp(bg, Color.white, .15f), 16f, Grad());
                Lbl(eq, esya[s] == 3 ? "KUTU" : "BOMBA", 17, Color.white);
            }
        }
        if (esya[0] >= 0)
        {
            // Tus returns the width it used, and that width places the "kullan" hint right after
            // the key cap.
            float tw = Tus(40, 800, "E");
            Lbl(new Rect(46 + tw, 800, 160, 25), "kullan", 17, Color.white, TextAnchor.MiddleLeft);
        }

        // Seri: her biri bir kafa ikonu, en fazla 12
        for (int i = 0; i < Mathf.Min(seri, 12); i++)
        {
            // Icons are 34 px apart and centred on cx: with seri 3, sx runs cx-51, cx-17, cx+17.
            float sx = cx - Mathf.Min(seri, 12) * 17 + i * 34;
            // Dar ekranda seri sol alttaki boşluğa iner.
            if (VW < 1000) Resim(new Rect(40 + i * 32, 892, 34, 34), "kafa", Color.white);
            else Resim(new Rect(sx - 4, 1002, 40, 40), "kafa", Color.white);
        }

        // Kısa basılı tutma şarjı uzayan saldırının çalıştığını gösterir.
        if (player.sarj > .28f)
        {
            float p = Mathf.Clamp01((player.sarj - .28f) / .82f);
            Yuvar(new Rect(cx - 124, 620, 248, 22), new Color(0, 0, 0, .6f), 11f);
            if (p > .06f) Yuvar(new Rect(cx - 120, 624, 240 * p, 14), p >= 1 ? new Color(1f, .95f, .5f) : new Color(1f, .7f, .15f), 7f);
        }
        string buffs = (player.bufDef > 0 ? "SAVUNMA " + Mathf.CeilToInt(player.bufDef) + "s   " : "") + (player.bufSpd > 0 ? "HIZ " + Mathf.CeilToInt(player.bufSpd) + "s" : "");
        // The buff line shows whole seconds left, rounded up, so bufDef 2.1 reads "SAVUNMA 3s". On
        // narrow screens it moves to the left column.
        Lbl(VW < 1000 ? new Rect(40, 858, 420, 28) : new Rect(240, 880, 420, 28), buffs, 19, new Color(.65f, .88f, 1), TextAnchor.MiddleLeft);
        }

        // Yetenek bekleme süreleri (sağ alt): ağır saldırı, özel yetenek, kaçınma.
        if (!yayinciTelTasarimi)
        {
            // The heavy-attack maximum is kept at least 0.1 when passed to Cool. The dodge box
            // uses a fixed 0.9 maximum.
            Cool(new Rect(VW - 510, 934, 150, 116), ch.skill2Name, ch.type == AtkType.Melee ? "Sağ tık (basılı)" : "Sağ tık", player.cd2, Mathf.Max(.1f, player.Cd2Max), new Color(.95f, .5f, .1f));
            Cool(new Rect(VW - 346, 934, 150, 116), ch.skillName, "Sol+Sağ / Q", player.scd, ch.skCd, new Color(.48f, .24f, 1));
            Cool(new Rect(VW - 182, 934, 150, 116), "Kaçınma", "Shift+A/S/D", player.dcd, .9f, new Color(.12f, .56f, .84f));
        }

        // Akış
        for (int i = 0; i < feed.Count && !yayinciTelTasarimi; i++)
        {
            Yuvar(new Rect(30, 110 + i * 38, 380, 32), CamKoyu, 16f);
            Lbl(new Rect(46, 110 + i * 38, 360, 32), feed[i].s, 19, Color.white, TextAnchor.MiddleLeft, false);
        }

        // Combo
        if (combo >= 2 && !tiktok)
        {
            // The splash grows once comboT passes 2.4: at comboT 2.9, p is 2 and the size is 450.
            // At or below 2.4 the size is 225.
            float p = 1 + Mathf.Clamp01(comboT - 2.4f) * 2f;
            float s = 150 * p * 1.5f;
            // A dark copy offset by (5, 7) is drawn under the coloured splash as a shadow.
            Resim(new Rect((VW - 170) - s / 2 + 5, 250 - s / 2 + 7, s, s), "leke", new Color(0, .2f, 0, .5f));
            Resim(new Rect((VW - 170) - s / 2, 250 - s / 2, s, s), "leke", combo >= 10 ? new Color(1, .62f, .1f) : new Color(.3f, .88f, .2f));
            Lbl(new Rect(VW - 300, 196, 260, 90), combo.ToString(), 80, Color.white);
            Lbl(new Rect(VW - 300, 272, 260, 36), "KOMBO", 24, Color.white);
        }

        // Banner
        if (banT > 0) Lbl(new Rect(0, 300, VW, 120), banner, VW < 1000 ? 44 : 84, new Color(1, 1, 1, Mathf.Clamp01(banT * 2)));

        // Kilit / hasar kenarı
        if (state == State.Play)
        {
            // Nişangah: fare kilitliyken ekranın ortasında artı imi.
            if (!player.dead && locked)
            {
                // The crosshair has four 8 px arms around the point (VW/2, 540), with a gap at the
                // centre.
                float ncx = VW / 2, ncy = 540f;
                var nc = new Color(1, 1, 1, .85f);
                Fill(new Rect(ncx - 12, ncy - 1, 8, 3), nc);
                Fill(new Rect(ncx + 5, ncy - 1, 8, 3), nc);
                Fill(new Rect(ncx - 1, ncy - 12, 3, 8), nc);
                Fill(new Rect(ncx - 1, ncy + 5, 3, 8), nc);
            }
            // The death branches run in priority order: salgin first, then tiktok, then class
            // selection. The low-health pulse applies only to a living player.
            if (player.dead && salgin)
            {
                Fill(new Rect(0, 0, VW, 1080), new Color(.02f, .12f, .03f, .6f));
                Lbl(new Rect(0, 380, VW, 90), player.team == 0 ? "ZOMBİ OLUYORSUN" : "YENİDEN DİRİLİYORSUN", 72, Enfekte);
                Lbl(new Rect(0, 478, VW, 40), "Hayatta kalanları yakala: her biri 100 puan", 28, Color.white);
                var rev = new Rect(cx - 90, 540, 180, 66);
                Yuvar(rev, CamKoyu, 33f);
                // The respawn count never shows below 1, so the display holds at 1 until resp runs
                // out.
                Lbl(rev, Mathf.Max(1, Mathf.CeilToInt(player.resp)).ToString(), 38, Color.white);
            }
            else if (player.dead && tiktok)
            {
                Fill(new Rect(0, 0, VW, 1080), new Color(0, 0, 0, .35f));
                Lbl(new Rect(0, 420, VW, 70), "YAYINCI YERE DÜŞTÜ", 50, Color.white);
                Lbl(new Rect(0, 492, VW, 44), "az sonra geri dönüyor", 30, new Color(1, 1, 1, .85f));
            }
            else if (player.dead)
            {
                Fill(new Rect(0, 0, VW, 1080), new Color(0, 0, 0, .55f));
                Lbl(new Rect(0, 232, VW, 70), "ROLÜNÜ SEÇ", 58, Color.white);
                Yuvar(new Rect(cx - 44, 306, 88, 6), Sari, 3f); // altın çizgi, lobi başlıkları gibi

                // Tüm sınıflar aynı büyük kartlarla seçilir.
                float total = Sinif.Length * 232 - 20, x0 = VW / 2 - total / 2;
                for (int i = 0; i < Sinif.Length; i++)
                {
                    var d = KA.Chars[Sinif[i]];
                    // A pending pick in sinifSec (0 or more) decides the highlight; otherwise the
                    // player's current class is marked.
                    bool sel = sinifSec >= 0 ? sinifSec == Sinif[i] : d == player.ch;
                    var cardRect = new Rect(x0 + i * 232, 350, 212, 214);
                    Golge(cardRect, .5f);
                    if (sel) Yuvar(new Rect(cardRect.x - 5, cardRect.y - 5, cardRect.width + 10, cardRect.height + 10), Color.white, 31f);
                    Yuvar(cardRect, sel ? new Color(.09f, .46f, .2f) : new Color(.05f, .08f, .19f, .94f), 26f);
                    Yuvar(cardRect, sel ? new Color(.38f, .86f, .42f) : new Color(.2f, .28f, .48f, .9f), 26f, Grad());
                    Yuvar(new Rect(cardRect.x + 14, cardRect.y + 14, 46, 46), sel ? Color.white : new Color(1, 1, 1, .18f), 23f);
                    Lbl(new Rect(cardRect.x + 14, cardRect.y + 14, 46, 46), (i + 1).ToString(), 26, sel ? new Color(.07f, .36f, .15f) : Color.white, TextAnchor.MiddleCenter, false);
                    Lbl(new Rect(cardRect.x, cardRect.y + 78, 212, 46), d.role.ToUpper(), 31, Color.white);
                    Lbl(new Rect(cardRect.x, cardRect.y + 126, 212, 30), d.weapon, 19, Sari, TextAnchor.MiddleCenter, false);
                    Lbl(new Rect(cardRect.x, cardRect.y + 162, 212, 28), d.skillName, 17, new Color(1, 1, 1, .82f), TextAnchor.MiddleCenter, false);
                }
                var rp = new Rect(cx - 250, 600, 500, 66);
                Yuvar(rp, CamKoyu, 33f);
                Lbl(rp, "Yeniden doğuş: " + Mathf.Max(1, Mathf.CeilToInt(player.resp)), 34, Color.white);
                Lbl(new Rect(0, 682, VW, 36), "1-5 ile seç  ·  Yeniden doğduktan sonra kısa süre dokunulmazsın", 21, new Color(1, 1, 1, .8f));
            }
            else if (player.hp / Mathf.Max(1, player.maxhp) < .3f)
                Fill(new Rect(0, 0, VW, 1080), new Color(1, 0, 0, .08f + .05f * Mathf.Sin(t * 8)));

            // The pause screen is skipped when In.Bot is set and In.Oto is not.
            if (duraklatildi && !(In.Bot && !In.Oto))
            {
                // Yayıncı modunda ESC menüsü gösterilir
                if (tiktok) { EscMenuGUI(); return; }

                Fill(new Rect(0, 0, VW, 1080), new Color(.02f, .03f, .06f, .62f));
                Lbl(new Rect(0, 330, VW, 110), "DURAKLATILDI", 84, Color.white);
                Lbl(new Rect(0, 430, VW, 40), salgin ? "Puanın: " + player.puan : zombieMode ? "Dalga " + wave + "   ·   " + zkills + " zombi" : "Skor  " + score[0] + " - " + score[1],
                    30, new Color(1, .82f, .35f));

                // Dugme is true on the frame it is pressed. The else-if lets only one of the two
                // buttons act per frame.
                if (Dugme(new Rect(cx - 210, 510, 420, 84), "DEVAM ET", KA.Hex("52cc50"), KA.Hex("1d8a3c"), 38))
                    Kilit(true, false);
                else if (Dugme(new Rect(cx - 210, 612, 420, 70), "MENÜYE DÖN", KA.Hex("ff7048"), KA.Hex("c4281c"), 30))
                { Finish(false, "MAÇTAN ÇIKILDI"); return; }

                // The controls line appears only on screens at least 1000 wide.
                if (VW >= 1000) Lbl(new Rect(0, 700, VW, 40),
                    "WASD: yürü  ·  Shift+W: koş  ·  Shift+A/S/D: kaçın  ·  Boşluk: zıpla  ·  Sol tık: kombo  ·  Sağ tık: ağır / basılı tut: şarj  ·  Q: özel", 24, new Color(.75f, .8f, .9f));
            }
        }
    }
}

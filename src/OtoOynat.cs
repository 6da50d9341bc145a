using UnityEngine;

/// Otomatik oynat: yayıncı yerine oyunu bot oynar (F10, ana menü ve ayarlardaki düğme).
/// Devralma açıkken insan girdisi kontrolü oyuncuya verir; 8 sn girdi olmazsa bot yine oynar.
public static class OtoOynat
{
    const float DevralmaSure = 8f;
    static bool suruyor;     // In.Bot'u bu sınıf açtı (test sürücüsünün In.Bot'una dokunulmaz)
    static float elleT;      // devralmada kalan süre
    static Unit hedef;
    static float hedefT, agirT, yanT, yan = 1f, esyaT;
    static GUIStyle stil;

    /// Ayarlar dosyasında saklanır; değişince dosya yazılır.
    public static bool Acik
    {
        get { return Ayarlar.V.otomatikOynat; }
        set { if (Ayarlar.V.otomatikOynat == value) return; Ayarlar.V.otomatikOynat = value; Ayarlar.Kaydet(); }
    }

    /// Her kare (Game.Update): F10 aç/kapa; açıkken ve maç sürerken In.Oto ve In.Bot'u kurar.
    public static void Kare(bool oyunda, bool kilitli)
    {
        if (In.F10()) Acik = !Acik;
        if (!Acik || !oyunda)
        {
            // Kapanınca, duraklayınca ya da maç bitince tuşlar bırakılır.
            if (suruyor) { suruyor = false; In.Bot = false; In.Oto = false; In.Elle = false; elleT = 0f; Birak(); }
            return;
        }
        suruyor = true; In.Oto = true;
        if (!Ayarlar.V.devralma) elleT = 0f;
        else if (In.InsanGirdisi(kilitli)) elleT = DevralmaSure;
        else if (elleT > 0f) elleT -= Time.unscaledDeltaTime;
        In.Elle = elleT > 0f;
        In.Bot = !In.Elle;
    }

    static void Birak() { Tuslar(); agirT = 0f; hedef = null; }

    static void Tuslar()
    {
        In.BotMove = Vector2.zero;
        In.BotAttack = In.BotSkill = In.BotDodge = In.BotHeavy = In.BotJump = In.BotUse = In.BotShift = false;
    }

    /// Yayıncının yerine oynar (Game.BotSur): hedef seçer, kamerayı ona çevirir, tuşları basar.
    public static void Sur(Game g, float dt, ref float camYaw, ref float camPitch, float varsayilanEgim)
    {
        // Tuşlar her kare sıfırdan: yalnız bu karede istenenler basılı sayılır.
        Tuslar();
        camPitch = Mathf.Lerp(camPitch, varsayilanEgim, 1f - Mathf.Exp(-3f * dt));
        Unit p = g.player;
        if (p == null || p.dead || p.ch == null) { agirT = 0f; hedef = null; return; }

        // Hedef: en yakın düşman, yarım saniyede bir yeniden seçilir.
        hedefT -= dt;
        if (hedef == null || hedef.dead || hedef.team == p.team || hedefT <= 0f) { hedef = g.Nearest(p, 999f); hedefT = 0.5f; }

        float wx = 0f, wz = 0f;   // dünyada istenen hareket
        bool kos = false;
        if (hedef == null)
        {
            // Düşman yoksa ortaya yürür.
            float od = Mathf.Sqrt(p.x * p.x + p.z * p.z);
            if (od > 4f) { wx = -p.x / od; wz = -p.z / od; }
            agirT = 0f;
        }
        else
        {
            float dx = hedef.x - p.x, dz = hedef.z - p.z;
            float d = Mathf.Max(0.001f, Mathf.Sqrt(dx * dx + dz * dz));
            float nx = dx / d, nz = dz / d;
            // Oyuncu kameranın baktığı yöne vurur: kamera hedefe döner (yaw +z'den saat yönünde).
            float istenen = 90f - Mathf.Atan2(dz, dx) * Mathf.Rad2Deg;
            camYaw = Mathf.Repeat(Mathf.LerpAngle(camYaw, istenen, 1f - Mathf.Exp(-8f * dt)), 360f);
            float sapma = Mathf.Abs(Mathf.DeltaAngle(camYaw, istenen));

            CharDef ch = p.ch;
            bool uzak = ch.type == AtkType.Ranged;
            float temas = ch.range + hedef.r;
            float mesafe = uzak ? ch.range * 0.7f : ch.range * 0.6f + hedef.r;
            if (d > mesafe) { wx = nx; wz = nz; }
            else if (uzak && d < mesafe * 0.5f) { wx = -nx; wz = -nz; }
            // Yakında yan adım atar; yönü 1-2 sn'de bir değişir.
            if ((yanT -= dt) <= 0f) { yanT = Random.Range(1f, 2f); yan = Random.value < 0.5f ? 1f : -1f; }
            if (d < mesafe + 2f) { wx += -nz * yan * 0.4f; wz += nx * yan * 0.4f; }
            kos = d > 8f;

            // Ağır tuş: yakın dövüşte basılı tutup şarj eder, bırakınca 2. yetenek ya da ağır vuruş;
            // uzaktan dövüşte tek kare basış 2. yeteneği atar.
            if (agirT > 0f) { agirT -= dt; In.BotHeavy = agirT > 0f; }
            else if (sapma < 25f && Random.value < dt * 0.5f && (uzak ? p.cd2 <= 0f && d < 8f : d < temas + 2.5f && p.cd <= 0f))
            {
                agirT = uzak ? 0.001f : (p.cd2 <= 0f || ch.id == "boksor") ? Random.Range(0.5f, 1.2f) : 0.1f;
                In.BotHeavy = true;
            }
            bool sarjda = In.BotHeavy || p.sarj > 0f;
            if (!sarjda)
            {
                // Saldırı ile ağır birlikte beceri sayılır; ayrı tutulur.
                if (sapma < (uzak ? 8f : 25f) && d < (uzak ? ch.range + hedef.r : temas + 0.4f)) In.BotAttack = true;
                float sMenz = ch.skill == SkillKind.Fan ? 11f : ch.skill == SkillKind.Dash ? ch.skDist : ch.skR * 0.8f;
                if (p.scd <= 0f && sapma < 20f && d < sMenz + hedef.r) In.BotSkill = true;
            }
            // Kaçış: patron yere vurmak üzereyse ya da can azken yakında düşman varsa geri/yana.
            bool tehlike = (hedef.boss && hedef.tele > 0f && d < 7f) || (p.hp < p.maxhp * 0.4f && d < 3.5f && Random.value < dt * 1.5f);
            if (p.dcd <= 0f && tehlike) { In.BotDodge = true; wx = -nx - nz * yan; wz = -nz + nx * yan; kos = false; }
            // Eşya: kutu yakındakine, bomba kameranın 6 birim önünde patlar.
            esyaT -= dt;
            if (esyaT <= 0f && g.esya[0] >= 0 && sapma < 12f && (g.esya[0] == 3 ? d < 5f : d > 3.5f && d < 9f)) { In.BotUse = true; esyaT = 1f; }
            if (d > 6f && Random.value < dt * 0.2f) In.BotJump = true;
        }

        // Unit.Tick hareketi g.CamRelative(In.Move()) ile dünyaya çevirir: burada tersi (x sağ, y ileri).
        float a = g.CamAng, fx = Mathf.Cos(a), fz = Mathf.Sin(a);
        Vector2 m = new Vector2(wx * fz - wz * fx, wx * fx + wz * fz);
        float ml = Mathf.Sqrt(m.x * m.x + m.y * m.y);
        if (ml > 1f) { m.x /= ml; m.y /= ml; }
        In.BotMove = m;
        // Koşu yalnız ileri itişte (yan/geri + Shift kaçış sayılır) ve şarj yokken.
        In.BotShift = kos && !In.BotHeavy && m.y > 0.5f && Mathf.Abs(m.x) < 0.5f;
    }

    /// OTO simgesi (Ayarlar.V.otoSimge): otomatik oynat oyuncuyu sürerken HUD'da küçük rozet.
    /// Game'in HUD OnGUI'sinden çağrılır; kendi ölçeğini kurar ve eski GUI hâlini geri koyar.
    public static void Simge()
    {
        if (!Ayarlar.V.otoSimge || !suruyor || !In.Bot) return;
        float gs = Screen.height / 1080f;
        Matrix4x4 eskiM = GUI.matrix; Color eskiC = GUI.color;
        GUI.matrix = Matrix4x4.Scale(new Vector3(gs, gs, 1));
        Rect r = new Rect(24, 24 + Game.UstKay * 1080f, 88, 40);
        GUI.color = new Color(0.25f, 0.68f, 0.35f, 0.85f);
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = Color.white;
        if (stil == null)
        {
            stil = new GUIStyle(GUI.skin.label);
            stil.fontSize = 22; stil.fontStyle = FontStyle.Bold; stil.alignment = TextAnchor.MiddleCenter;
            stil.normal.textColor = Color.white;
        }
        GUI.Label(r, "OTO", stil);
        GUI.matrix = eskiM; GUI.color = eskiC;
    }
}

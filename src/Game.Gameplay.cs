using System.Collections.Generic;
using UnityEngine;

public partial class Game : MonoBehaviour {
    /// <summary>
    /// Builds a new match from scratch in one of three modes: TikTok when tiktokIstek was set,
    /// SALGIN when salginIstek was set, or otherwise a team match (zombies false) or a zombie match
    /// (zombies true). The request flags are cleared here, so a later plain StartMatch call never
    /// inherits them.
    /// </summary>
    void StartMatch(bool zombies) {
        ClearMatch();
        if (previewRoot != null) { Destroy(previewRoot.gameObject); previewRoot = null; }
        cam.fieldOfView = 60; cam.backgroundColor = gokRenk;
        RenderSettings.fog = sisVar;
        // If the viewed character is not owned, it falls back to the stored selection; the result
        // is then written back to KA.Sel so both agree for the rest of the match.
        if (!KA.Owned(view)) view = KA.Sel; KA.Sel = view; zombieMode = zombies; state = State.Play;
        // Both special modes need zombies true as well as their request flag, and each flag is
        // one-shot because it is reset right after being read.
        salgin = zombies && salginIstek; salginIstek = false;
        tiktok = zombies && tiktokIstek; tiktokIstek = false;
        // Leaving TikTok mode ends any TikTokMod instance still present from an earlier match.
        if (!tiktok && TikTokMod.I != null) TikTokMod.I.Bitir();
        salT = 0f; sonKalan = null; sonDuyuru = false;
        matchRoot = new GameObject("Match").transform;
        score[0]=0; score[1]=0; time=180; wave=0; zkills=0; earned=0; combo=0; seri=0;
        inter=0; pickT=6; shake=0;

        CharDef pc = KA.Chars[view];
        int lw = KA.Lw(view), lo=KA.Lo(view);
        // Player depth: -4 in zombie modes, -21 in team matches; the two allied rivals below reuse
        // the same depth.
        float pz = zombies ? -4f : -21f;
        List<string> names = new List<string>(KA.Names);
        // Fisher–Yates shuffle of the bot names. SALGIN reads names[0..6] and team matches read
        // names[0..4], so KA.Names must hold at least that many entries.
        for (int i = names.Count-1; i > 0; i--) { int j = Random.Range(0,i+1); string t=names[i]; names[i]=names[j]; names[j]=t; }
        // TikTok mode ignores the player's weapon and outfit levels and spawns them at level 0.
        if (tiktok) { lw=0; lo=0; }
        player = SpawnFighter(pc, 0, lw, lo, true, tiktok ? "YAYINCI" : "SEN", 0f, tiktok ? 0f : pz);
        if (tiktok) {
            wave = 1;
            // The streamer gets 2.2× max HP and starts at full health.
            player.maxhp *= 2.2f; player.hp = player.maxhp;
            // Creates a holder object with the component when no TikTokMod instance exists yet.
            if (TikTokMod.I == null) new GameObject("TikTokMod").AddComponent<TikTokMod>();
            TikTokMod.I.Basla(this, demoIstek);
            Banner("CANLI YAYIN BAŞLADI");
            Ses.Muzik("muzik_zombi", 0.5f);
        }
        else if (salgin) {
            // Places 7 allies on a radius-5 circle using 8 slots offset by -90°. i runs 0..6, so
            // slots 1..7 are used and slot 0, at (0,-5), stays empty next to the player at (0,-4).
            // Example: i=0 gives -45°, i.e. (3.54,-3.54).
            for (int i=0;i<7;i++){ float ang=(i+1)*Mathf.PI*2f/8f-Mathf.PI/2f;
                CharDef sc = KA.Chars[Random.Range(0, KA.Chars.Length)];
                // SALGIN allies are random characters on team 0 with the player's levels.
                Unit e = SpawnFighter(sc,0,lw,lo,false,names[i],Mathf.Cos(ang)*5,Mathf.Sin(ang)*5);
                e.dm = 0.85f;
            }
            wave=1; spawnT=2.5f; Banner("SALGIN BAŞLADI");
            Ses.Muzik("muzik_zombi", 0.5f);
        }
        else {
            // Rival pool excludes the player's own character. The modulo below divides by its
            // count, so KA.Chars must hold at least one other character.
            List<CharDef> rivals = new List<CharDef>();
            foreach (var c in KA.Chars) { if (c!=pc) rivals.Add(c); }
            // off is 0, 1 or 2, so the two allies are consecutive entries of the pool starting at
            // a random offset.
            int off = Random.Range(0,3);
            for (int i=0;i<2;i++){ CharDef r=rivals[(i+off)%rivals.Count];
                // Allies are one level below the player, floored at 0, and stand at x = -4 and x =
                // 4.
                Unit e=SpawnFighter(r,0,Mathf.Max(0,lw-1),Mathf.Max(0,lo-1),false,names[i],(i==0?-4f:4f),pz); e.dm=0.85f;
            }
            if (!zombies) {
                // Enemy level grows with total wins and is capped at KA.MaxLv. Example: 5 wins →
                // floor(3.5) = 3.
                int bw = Mathf.Min(KA.MaxLv, Mathf.FloorToInt(KA.Wins*0.7f));
                for (int i=0;i<3;i++){ CharDef r=KA.Chars[Random.Range(0,KA.Chars.Length)];
                    // Three enemies on team 1 stand at x = -4, 0, 4 on the far side (z = 21) with
                    // a 0.72 damage multiplier.
                    Unit e=SpawnFighter(r,1,bw,bw,false,names[2+i],(i-1)*4f, 21f); e.dm=0.72f;
                }
                Banner("BAŞLA!");
            } else { inter = 1.5f; }
            Ses.Muzik(zombies ? "muzik_zombi" : "muzik_boss", zombies ? 0.5f : 0.38f);
        }
        // Resets the camera orbit to its default angles and distance before the first frame of
        // play.
        camYaw=0; camPitch=KamEgim; camCur=camDist; CamPlace(0);
        Kilit(true,false);
    }

    /// <summary>
    /// Sets the one-shot request that StartMatch(true) consumes to enter SALGIN.
    /// </summary>
    void StartSalgin() { salginIstek = true; StartMatch(true); }

    // TikTok Lunapark modu
    public void StartTikTok() { StartTikTok(KKBaglanti.D != KKBaglanti.Durum.Gecerli); }
    /// <summary>
    /// Selects the character whose id is "boksor"; if several match, the last one wins, and if none
    /// match, the current selection is kept. The demo flag is stored for StartMatch to pass to
    /// TikTokMod.Basla.
    /// </summary>
    public void StartTikTok(bool demo) {
        for (int i=0;i<KA.Chars.Length;i++) if (KA.Chars[i].id=="boksor") { KA.Sel=i; view=i; }
        demoIstek = demo;
        tiktokIstek = true; StartMatch(true);
    }

    // --- Bir arkadasi zombiye donustur
    void EnfekteYap(Unit e) {
        // Turns a unit into a zombie on team 2 using the character returned by KA.Enfekte.
        CharDef yeni = KA.Enfekte(e.ch);
        // Eski modelini tamamen at — aksi halde temizlenen karakterlerin modeli kalip zombiler havaya kayar
        if (e.rig != null && e.rig.model != null) Destroy(e.rig.model.gameObject);
        // Levels drop to 0 and the damage multiplier returns to 1, so an infected friend has no
        // leftover gear bonuses.
        e.team=2; e.ch=yeni; e.lw=0; e.lo=0; e.dm=1f;
        // Max HP and speed come from the zombie character. Charge and every cooldown are zeroed so
        // no attack carries over from the old form.
        e.maxhp=yeni.hp; e.spd=yeni.spd; e.adim=0; e.sarj=0; e.cd=0; e.scd=0; e.cd2=0;
        // The model is rebuilt at weapon and outfit level 0 under the same transform.
        e.rig = Models.BuildFighter(e.transform, yeni, 0, 0, e.gor);
        // Tum renderer'lar arkadasin rengiyle gelir — zombiye boya
        if (e.rig != null && e.rig.model != null) {
            // Renderer.materials gives per-renderer material instances, so the tint affects only
            // this model and not the shared materials.
            foreach (var r in e.rig.model.GetComponentsInChildren<Renderer>(true))
                foreach (var mm in r.materials)
                    if (mm.HasProperty("_BaseColor")) mm.SetColor("_BaseColor", Enfekte);
        }
        if (e.halka!=null) e.halka.sharedMaterial=Models.Mat(Enfekte,0.8f);
    }

    /// <summary>
    /// Returns the living-side ranking for SALGIN: every non-zombie unit, ordered by puan, highest
    /// first.
    /// </summary>
    List<Unit> SalginSira() {
        List<Unit> l = new List<Unit>();
        foreach (var u in units) if (!u.isZombie) l.Add(u);
        l.Sort((a,b)=>b.puan.CompareTo(a.puan));
        return l;
    }
    /// <summary>
    /// Replaces any current banner and restarts its 1.8 s timer.
    /// </summary>
    void Banner(string s) { banner=s; banT=1.8f; }

    /// <summary>
    /// Keeps the longest pending freeze, so a short hit-stop never cuts a longer one short.
    /// </summary>
    public void HitStop(float s) { stopT = Mathf.Max(stopT, s); }

    /// <summary>
    /// Spawns a zombie at the park gate when Lunapark provides one. Otherwise it picks a random
    /// edge of a square of half-width 38.4: s=0 → west, 1 → east, 2 → south, 3 → north, with the
    /// other coordinate in [-36,36]. Example: s=2, a=10 gives (10,-38.4).
    /// </summary>
    void ZombiDogur(int type) {
        float x, z;
        // Kapı varsa orada dog
        if (!Lunapark.KapiNoktasi(out x, out z)) {
            int s = Random.Range(0,4); float a=Random.Range(-36f,36f),d=38.4f;
            x = s==1?d:s==0?-d:a; z = s==3?d:s==2?-d:a;
        }
        SpawnZombie(type,x,z);
    }

    void Ekran() {
        // Works only when F12 is pressed and test keys are enabled in settings.
        if (!In.F12() || !Ayarlar.TestTuslari) return;
        // The folder sits one level above the data path, and CreateDirectory does nothing if it
        // already exists.
        string dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "../EkranGoruntuleri"));
        System.IO.Directory.CreateDirectory(dir);
        // Files are named by time of day to the millisecond. The factor 2 captures at double the
        // screen resolution.
        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(dir, "ka_" + System.DateTime.Now.ToString("HHmmss_fff") + ".png"), 2);
    }

    /// <summary>
    /// Drives the autoplay bot each frame. It receives the camera yaw and pitch by reference so the
    /// bot can steer the view directly.
    /// </summary>
    void BotSur(float dt) {
        // Test modu — oyuncu elle oynuyorsa bot surmez
        if (In.Elle) return;
        OtoOynat.Sur(this, dt, ref camYaw, ref camPitch, KamEgim);
    }
    // Esc ile acilan pause menuden cikinca da don normale
    void ZamanSifirla() { stopT = 0f; Time.timeScale = 1f; AudioListener.pause = false; EscAcik = false; }

    /// <summary>
    /// Feed keeps only the five newest lines; the oldest is dropped when a sixth arrives.
    /// </summary>
    void Feed(string s) { feed.Add(new FeedLine{s=s,t=t}); if (feed.Count>5) feed.RemoveAt(0); }

    // ---------------- Combat ----------------
    public void Text(Vector3 pos,string s,Color col,bool big){ if (texts.Count>80) return;
        // Stops adding texts once more than 80 are live. Each text gets a small random sideways
        // offset so repeated hits on one spot do not overlap.
        pos.x += Random.Range(-0.3f,0.3f); texts.Add(new FText{pos=pos,s=s,col=col,life=0.9f,big=big}); }

    /// <summary>
    /// Returns the stored aim point and whether it is currently valid.
    /// </summary>
    public bool AimPoint(out Vector3 p) { p = aim; return aimOk; }

    // Ayni anda en cok kac zombi saldirsin — kalabalik tek sefer yigilmasin
    HashSet<Unit> saldiranlar = new HashSet<Unit>();
    /// <summary>
    /// Zombies asking to attack during the current frame; SaldiriDagit clears this list every time
    /// it runs.
    /// </summary>
    List<Unit> saldiriIsteyen = new List<Unit>();
    /// <summary>
    /// Outside TikTok mode every zombie may attack. In TikTok mode the call records a request and
    /// answers only whether the zombie already holds a slot, so a new requester is granted one no
    /// earlier than the next SaldiriDagit.
    /// </summary>
    public bool SaldiriHakki(Unit z) {
        if (!tiktok) return true;
        saldiriIsteyen.Add(z);
        return saldiranlar.Contains(z);
    }
    /// <summary>
    /// Frees the zombie's slot so a waiting requester can take it.
    /// </summary>
    public void SaldiriBirak(Unit z) { saldiranlar.Remove(z); }
    // Her kare basinda: uzaklasanlari duser, yerlerine en yakin istekcileri alir
    void SaldiriDagit() {
        // Outside TikTok, or with no player, nothing is limited and both collections are emptied.
        if (!tiktok || player == null) { saldiranlar.Clear(); saldiriIsteyen.Clear(); return; }
        // Holders that died, were destroyed, or moved more than 8 units from the player lose their
        // slot.
        saldiranlar.RemoveWhere(u => u == null || u.dead || u.Dist(player) > 8f);
        // Yakindaki bosslar da bir slot tutar
        int bossYakin = 0;
        for (int i = 0; i < units.Count; i++) {
            Unit bu = units[i];
            // Each live zombie boss within 8 units of the player uses up one slot.
            if (bu.boss && bu.isZombie && !bu.dead && bu.Dist(player) < 8f) bossYakin++;
        }
        // Free slots = setting (at least 1) minus current holders minus nearby bosses. Example:
        // setting 4, 2 holders, 1 boss → 1 free. A zero or negative result admits no one.
        int bosSlot = Mathf.Max(1, Ayarlar.AyniAndaSaldiran) - saldiranlar.Count - bossYakin;
        if (bosSlot > 0 && saldiriIsteyen.Count > 0) {
            // Closest requesters are served first.
            saldiriIsteyen.Sort((a,b)=>a.Dist(player).CompareTo(b.Dist(player)));
            for (int i = 0; i < saldiriIsteyen.Count && bosSlot > 0; i++) {
                Unit u = saldiriIsteyen[i];
                // A zombie may have asked several times this frame, and dead ones are skipped, so
                // the contains check keeps each unit to a single slot.
                if (u.dead || saldiranlar.Contains(u)) continue;
                saldiranlar.Add(u); bosSlot--;
            }
        }
        saldiriIsteyen.Clear();
        // Records the current and peak number of simultaneous attackers, with bosses counted in.
        OlcSaldiranSimdi = saldiranlar.Count + bossYakin;
        if (OlcSaldiranSimdi > OlcSaldiranEnCok) OlcSaldiranEnCok = OlcSaldiranSimdi;
    }

    /// <summary>
    /// Finds the nearest living unit on another team, measured to the target's edge (distance minus
    /// its radius). The result must be strictly under maxD; returns null if none qualifies.
    /// </summary>
    public Unit Nearest(Unit e,float maxD) {
        Unit best=null; float bd=maxD;
        for (int i=0;i<units.Count;i++){ Unit u=units[i]; if (u.dead||u.team==e.team) continue;
            float d=e.Dist(u)-u.r; if (d<bd){bd=d;best=u;} }
        return best;
    }

    /// <summary>
    /// Crit chance is 8% plus 4% per weapon tier (tier 2 → 16%). Damage = character damage × weapon
    /// multiplier × unit multiplier × mult × 0.9–1.1, and ×1.8 on a crit. Example: 20 × 1.5 × 0.85
    /// × 1 ≈ 25.5 before the random spread.
    /// </summary>
    public float DmgOf(Unit e,float mult,out bool crit) {
        int t = KA.TierOf(e.lw);
        crit = Random.value < 0.08f+0.04f*t;
        return e.ch.dmg * KA.WMul(e.lw) * e.dm * mult * Random.Range(0.9f,1.1f) * (crit?1.8f:1f);
    }

    // Bumerang — donup geri gelir, delip gecer
    public void Bumerang(Unit src, float dmg, bool crit) {
        // The heading comes from src.ang as (cos, sin) on the x/z plane.
        float vx = Mathf.Cos(src.ang), vz = Mathf.Sin(src.ang);
        float hiz = 17f;
        GameObject bg = new GameObject("bumerang");
        bg.transform.SetParent(matchRoot,false);
        // The projectile starts one unit ahead of the thrower at height 1.15.
        bg.transform.position = new Vector3(src.x+vx,1.15f,src.z+vz);
        var halka = Lunapark.Koy("cember", bg.transform, Vector3.zero, 0,1.25f, null,null);
        // The ring model is turned flat and shifted back along its local axis. A red glowing
        // sphere stands in when the ring model is not available.
        if (halka != null) { halka.transform.localRotation = Quaternion.Euler(90,0,0);
            halka.transform.localPosition = new Vector3(0,0,-0.425f); }
        else Models.Prim(PrimitiveType.Sphere,bg.transform,Vector3.zero,Vector3.one*0.5f,Models.Mat(KA.Hex("d8221c"),2.0f));
        // A piercing projectile with its own hit set, a 2.4 s life, knockback 7 and the donus flag
        // set.
        projs.Add(new Proj{x=src.x+vx,z=src.z+vz,vx=vx*hiz,vz=vz*hiz,dmg=dmg,crit=crit,life=2.4f,omur=2.4f,rad=0.55f,
            col=KA.Hex("ff5a4a"),pierce=true,src=src,team=src.team,go=bg,hit=new HashSet<Unit>(), itme=7f, donus=true});
        Ses.Cal("savur",new Vector3(src.x,1,src.z),src.isPlayer?0.7f:0.35f,1.3f,0.08f);
    }

    /// <summary>
    /// Chooses a themed projectile model from the shooter's character id: lobut (or a basketball
    /// when lobut is missing) for "basketbolcu", a card for "sihirbaz". Every other shooter gets no
    /// model here.
    /// </summary>
    public void Shoot(Unit src,float x,float z,float vx,float vz,float dmg,bool crit,float life,float rad,Color col,bool pierce) {
        // Sade modelden cikan atislar da o modeli kullansin
        string atis = src != null && !src.isZombie && src.ch != null
            ? (src.ch.id == "basketbolcu" ? (Lunapark.Model("lobut") != null ? "lobut" : "baskettopu") : src.ch.id == "sihirbaz" ? "kart" : null)
            : null;
        // The model is yawed along the velocity with Atan2(vx,vz). Cards fly at height 1.2 and
        // scale 2.6, lobut at scale 1.6, the ball at 1.05.
        GameObject go = atis != null ? Lunapark.Koy(atis, matchRoot,
            new Vector3(x, atis=="kart"?1.2f:1f, z), Mathf.Atan2(vx,vz)*Mathf.Rad2Deg, atis=="kart"?2.6f : atis=="lobut"?1.6f : 1.05f, null,null) : null;
        // Cards get a tiny glowing sphere in the projectile colour.
        if (go != null && atis=="kart") Models.Prim(PrimitiveType.Sphere,go.transform,Vector3.zero,Vector3.one*0.05f,Models.Mat(col,4.0f));
        // Zombi ranged mermisi — model yoksa seker elma
        if (go == null && src != null && src.isZombie && src.zd != null && src.zd.ranged)
            go = SekerElma(new Vector3(x,1.3f,z));
        // Final fallback is a glowing sphere whose diameter matches the hit radius.
        if (go==null) go=Models.Prim(PrimitiveType.Sphere,matchRoot,new Vector3(x,1.15f,z),Vector3.one*rad*2f,Models.Mat(col,4.0f));
        // src is read for its team here, so callers must pass a non-null source. Only piercing
        // shots get a hit set.
        projs.Add(new Proj{x=x,z=z,vx=vx,vz=vz,dmg=dmg,crit=crit,life=life,omur=life,rad=rad,col=col,pierce=pierce,
            src=src,team=src.team,go=go, hit=pierce?new HashSet<Unit>():null});
    }
    // Seker elma + cubuk
    static Material elmaMat, cubukMat;
    /// <summary>
    /// The candy-apple materials are created on first use and kept in static fields shared by every
    /// apple.
    /// </summary>
    GameObject SekerElma(Vector3 p) {
        if (elmaMat==null) { elmaMat=Models.Mat(KA.Hex("b3121a"),0f); elmaMat.SetFloat("_Smoothness",0.85f); cubukMat=Models.Mat(KA.Hex("c9a46a"),0f); }
        var go = new GameObject("elma"); go.transform.SetParent(matchRoot,false); go.transform.position=p;
        Models.Prim(PrimitiveType.Sphere,go.transform,Vector3.zero,new Vector3(0.24f,0.22f,0.24f),elmaMat);
        Models.Prim(PrimitiveType.Cylinder,go.transform,new Vector3(0,0.17f,0),new Vector3(0.025f,0.1f,0.025f),cubukMat);
        // Colliders that come with the primitives are removed, so the apple is purely visual.
        foreach (var c in go.GetComponentsInChildren<Collider>()) Destroy(c);
        return go;
    }

    // Ileriye bir yumruk yagmuru; k dolulukla buyur
    public void YumrukYagmuru(Unit src, float k) {
        // Fires five piercing fists abreast in the facing direction. The fill level k raises
        // range, damage, model size, knockback and shake.
        float vx = Mathf.Cos(src.ang), vz = Mathf.Sin(src.ang);
        float hiz = 21f;
        // Flight time is range ÷ speed. Example: k=1 → 14 ÷ 21 ≈ 0.67 s.
        float menzil = 8f + 6f*k;            // daha uzaga gider
        // Damage and the crit roll are computed once and shared by all five fists.
        bool crit; float dmg = DmgOf(src, 2.1f + 1.3f*k, out crit);
        // All five fists share this one hit set instead of each getting its own.
        HashSet<Unit> seti = new HashSet<Unit>();
        Color turuncu = new Color(1f, 0.62f, 0.12f);

        // Sade modelin eldivenli yumrugu — yoksa duz kure
        for (int s = -2; s <= 2; s++) {
            // Each fist is offset one unit forward and s × 0.62 sideways along the perpendicular
            // (-vz, vx), covering -1.24 to +1.24.
            float ox = vx*1.0f - vz*s*0.62f, oz = vz*1.0f + vx*s*0.62f;
            GameObject g = Lunapark.Koy("eldiven", matchRoot,
                new Vector3(src.x+ox, 1.15f, src.z+oz), Mathf.Atan2(vx,vz)*Mathf.Rad2Deg, 1.25f + 0.35f*k, null,null);
            if (g == null) g = Models.Prim(PrimitiveType.Sphere,matchRoot,new Vector3(src.x+ox,1.15f,src.z+oz),Vector3.one*0.7f,Models.Mat(turuncu,4.0f));
            g.name = "eldiven";
            // Outer fists live 0.012 s longer per step from the centre.
            projs.Add(new Proj{x=src.x+ox,z=src.z+oz,vx=vx*hiz,vz=vz*hiz,dmg=dmg,crit=crit,
                life=menzil/hiz + Mathf.Abs(s)*0.012f,
                rad=0.42f, col=turuncu, pierce=true, src=src,team=src.team,go=g,hit=seti,
                itme=15f + 8f*k, kaldir=8.5f, yumruk=true});
        }
        // Cikis efekti
        Vector3 cp = new Vector3(src.x + vx*1.1f, 1.2f, src.z + vz*1.1f);
        // Launch effects are bursts, a ground ring and a hit sound at the fists' exit point.
        Fx.I.Burst(cp, turuncu, 30, 12f);
        Fx.I.Burst(cp, Color.white, 12, 7f);
        Fx.I.Ring(new Vector3(src.x+vx*0.8f,0.15f,src.z+vz*0.8f), 2.4f, turuncu, 0.3f);
        Ses.Cal("vurus", cp, 1f, 0.7f, 0.08f);
        // Screen shake applies only to the player's own rain and never lowers a stronger shake
        // already running.
        if (src.isPlayer) shake = Mathf.Max(shake, 0.45f + 0.3f*k);
    }

    /// <summary>
    /// Applies a hit to tg, then handles feedback, counters, combo and death in that order.
    /// </summary>
    public void Hurt(Unit tg,float v,Unit src,bool crit) {
        // Dead or invulnerable targets ignore the hit entirely.
        if (tg.dead || tg.inv>0) return;
        // Non-zombies reduce damage by 3% per outfit level, capped at 42% (reached at level 14);
        // an active defence buff multiplies by 0.6 on top. Example: 100 at level 5 → 85, or 51
        // with the buff.
        if (!tg.isZombie) { v *= 1f - Mathf.Min(0.42f, (0.03f)*tg.lo); if (tg.bufDef>0) v*=0.6f; }
        // Yayinda yayinci zombilerden daha az hasar alir
        if (tiktok && tg.isPlayer && src!=null && src.isZombie) v *= Mathf.Max(0.05f, Ayarlar.V.denge.zombiHasari);
        // Ofke aktifken zombi vuruslari %50 daha sert
        if (tiktok && !tg.isZombie && src!=null && src.isZombie && TikTokMod.OfkeKalan > 0f) v *= TikTokMod.OfkeHasar;
        // Damage is rounded to a whole number and is always at least 1.
        int dSayi = Mathf.Max(1, Mathf.RoundToInt(v));
        tg.hp -= dSayi; tg.pop=0.1f; tg.Parla();
        if (tg.isPlayer) { OlcAlinanHasar += dSayi; OlcAlinanVurus++;
            Ses.Yeni("hasar", new Vector3(tg.x,1.2f,tg.z), 0.55f, 0.08f); }
        if (src != null && src.isPlayer) OlcVerilenHasar += dSayi;
        // TikTokMod is told about zombies being hit and about zombie damage dealt, for its own
        // tracking.
        if (tg.isZombie && tiktok && TikTokMod.I != null) TikTokMod.I.ZombiVuruldu(tg);
        if (tiktok && TikTokMod.I != null && src != null && src.isZombie)
            TikTokMod.I.Hasar(src, tg, dSayi);
        // Bosses and brutes play the flinch animation only on crits; no unit flinches while dying,
        // swinging or dashing.
        bool bBuyuk = tg.boss || (tg.zd != null && tg.zd.id=="brute");
        if (tg.rig != null && tg.hp > 0f && tg.swing <= 0 && !tg.dashing && (!bBuyuk || crit))
            tg.rig.Tetik("Hasar");
        // Ses: vurus ve zombi iniltisi
        Vector3 ssP = new Vector3(tg.x, 1.2f, tg.z);
        // Hits from non-zombies play a sound. The player's hits also briefly freeze the game,
        // longer on crits.
        if (src != null && !src.isZombie) { Ses.Cal(crit||dSayi>150 ? "vurus":"vurus_hafif", ssP, crit?1.0f:0.8f, 1f, 0.08f); if (src.isPlayer) HitStop(crit ? 0.11f : 0.065f); }
        // A zombie that survives groans 25% of the time; bigger zombies groan at a lower pitch.
        if (tg.isZombie && tg.hp > 0 && Random.value < 0.25f) Ses.Cal("inilti", ssP, 0.5f, tg.boss ? 0.55f : (tg.zd!=null&&tg.zd.id=="brute") ? 0.75f : 1f, 0.12f);
        // In TikTok mode damage numbers show only for crits or hits involving the player, to keep
        // the screen readable.
        if (!tiktok || crit || tg.isPlayer || (src!=null && src.isPlayer))
            Text(new Vector3(tg.x,2.1f*(tg.rig!=null?tg.rig.scale:1f),tg.z) ,(crit?"KRİTİK ":"")+dSayi,crit?Gold: tg.team==0?new Color(1,0.5f,0.5f):Color.white,crit);
        // Hit direction runs from source to target, or world forward when there is no source.
        Vector3 dir = src != null ? new Vector3(tg.x - src.x, 0, tg.z - src.z) : Vector3.forward;
        float scl = tg.rig != null ? tg.rig.scale : 1f;
        // The effect point is at chest height scaled to the model, pulled 0.25 units back toward
        // the attacker.
        Vector3 vp = new Vector3(tg.x, 1.15f * scl, tg.z) - dir.normalized * 0.25f;
        // Zombiye kan ve darbe; zombiden dosta darbe kivilcimi
        if (tg.isZombie) {
            // Yayin/lunapark: kan yok
            if (!tiktok) Fx.I.Kan(vp, dir, crit?18:8, crit?1.3f:1f);
            Fx.I.Darbe(vp, dir, crit ? Gold : new Color(1f,0.85f,0.6f), crit?10:5);
            // Yayin disinda kritik vuruslarda bazen yere leke
            if (!tiktok && crit && Random.value < 0.5f)
                Fx.I.Leke(new Vector3(tg.x,0,tg.z) + dir.normalized*1.2f, Random.Range(0.8f,1.3f));
        } else if (src == null || src.isZombie) {
            // Friendly units hit by zombies, or by no source, get an orange spark instead of
            // blood.
            Fx.I.Darbe(vp, dir, KA.Hex("ffb347"), crit?10:5);
        }
        // Isabet kivilcimi; eldiven yakinsa oradan cikar
        if (src != null && !src.isZombie) {
            bool guclu = crit || dSayi > 120;
            Vector3 yp;
            // The spark is moved to the attacker's glove when the glove is within 1.4 units of the
            // hit point.
            if (src.EldivenNoktasi(out yp) && (yp - (vp + Vector3.up*0.15f)).magnitude < 1.4f)
                Fx.I.Isabet(yp, dir, guclu ? 1.5f : 1f);
            else Fx.I.Isabet(vp + Vector3.up*0.15f, dir, guclu ? 1.5f : 1f);
            // Modelin darbe tepkisi
            var dt = tg.GetComponentInChildren<DarbeTepki>();
            // Models carrying a DarbeTepki component get a knock in the hit direction, stronger on
            // heavy hits.
            if (dt != null) dt.Vur(dir, guclu ? 1.6f : 1f);
        }
        // Shake grows by 0.3 on crits and 0.12 otherwise, capped at 0.6.
        if ((src != null && src.isPlayer) || tg.isPlayer) shake = Mathf.Min(0.6f, shake + (crit ? 0.3f : 0.12f));
        // The player's hits extend the combo window to 2.6 s; being hit resets the combo and the
        // charge.
        if (src != null && src.isPlayer) { combo++; comboT=2.6f; }
        if (tg.isPlayer) { combo=0; tg.sarj=0; }
        // Death is handled last, after all hit feedback has played.
        if (tg.hp<=0) Kill(tg,src);
    }

    /// <summary>
    /// Marks the unit dead and then runs death effects, the corpse, scoring, respawn timers and the
    /// kill feed.
    /// </summary>
    void Kill(Unit tg,Unit src) {
        tg.dead=true; tg.hp=0; tg.dashing=false;
        if (tg.isZombie) OlcZombiOlen++; else if (!tg.isPlayer) OlcYardimciOlen++;
        // 10 sn icinde 8 oldurme: seri anonsu
        if (tiktok && tg.isZombie && src != null && src.isPlayer) {
            // Sliding 10 s window of the player's zombie kills in TikTok mode.
            seriZaman.Add(Time.time);
            seriZaman.RemoveAll(x => Time.time - x > 10f);
            // Eight kills inside the window trigger the announcer, at most once every 120 s.
            if (seriZaman.Count >= 8 && Time.time - sonSeriAnons > 120f) {
                sonSeriAnons = Time.time;
                Spiker.Soyle("seri");
            }
        }
        Vector3 ko = new Vector3(tg.x,1f,tg.z);
        if (tg.isZombie) {
            // Direction used for blood and stains, pointing away from the killer.
            Vector3 dir = src != null ? new Vector3(tg.x - src.x, 0, tg.z - src.z) : Vector3.forward;
            if (tiktok) {
                // Yesil patlama — kan yok
                Fx.I.Toz(ko, Vector3.up*0.5f, tg.boss?2.5f:1.2f, 0.9f, 0.4f);
                Fx.I.Burst(ko + Vector3.up*0.5f, KA.Hex("9dff7a"), tg.boss?40:14, 7f);
                if (TikTokMod.I != null) TikTokMod.I.ZombiOldu(tg);
            } else {
                Fx.I.Kan(ko + Vector3.up*0.2f, dir, tg.boss?90:30, tg.boss?1.8f:1.2f);
            }
            // Yayinda yere leke birakma
            if (!tiktok) Fx.I.Leke(new Vector3(tg.x,0,tg.z) + dir.normalized * (tg.boss?1.5f:0.9f), tg.boss?4.5f:Random.Range(1.6f,2.4f));
            if (tg.boss) {
                Fx.I.Burst(ko, KA.Hex("ff3da0"), 80, 14f);
                Fx.I.Ring(new Vector3(tg.x,0.15f,tg.z), 8f, Color.white, 0.45f);
            }
        } else {
            Fx.I.Burst(ko, KA.Hex("ff5a3c"), 14, 7f);
            Fx.I.Burst(new Vector3(tg.x,0.15f,tg.z), new Color(0.85f,0.8f,0.7f),9,3f);
        }
        // Modelden ceset — firlat + devril (dumduz ortadan kaybolmak yerine)
        if (tg.rig != null && tg.rig.model != null) {
            // Without a source the corpse gets no push. Otherwise the push strength is 1.5 for
            // bosses, 3 for brutes and 6.5 for others, applied only when the direction is
            // non-zero.
            Vector3 yon = src != null ? new Vector3(tg.x - src.x, 0, tg.z - src.z) : Vector3.zero;
            if (yon.sqrMagnitude > 0.001f)
                yon = yon.normalized * (tg.boss ? 1.5f : (tg.zd!=null && tg.zd.id=="brute") ? 3f : 6.5f);
            Ceset.Olustur(tg.rig.model, matchRoot, yon, tg.boss);
        }
        Ses.Cal("olum", ko, tg.boss?1f:0.75f, tg.boss?0.6f:1f, 0.08f);
        if (src != null && src.isPlayer) HitStop(tg.boss ? 0.35f : 0.085f);
        // The unit object is deactivated rather than destroyed; the respawn timers set below refer
        // to it.
        tg.gameObject.SetActive(false);

        if (tg.isZombie) {
            // Zombie kills earn 150 for a boss, otherwise 3 + wave (wave 4 → 7).
            zkills++; earned += tg.boss?150:(3+wave);
            // In SALGIN a non-zombie killer scores 25 for a brute and 10 for any other zombie.
            if (salgin && src != null && !src.isZombie) src.puan += (tg.zd!=null && tg.zd.id=="brute")?25:10;
            if (tg.boss) {
                Feed("<color=#ff8ad0>BOSS yok edildi</color>");
                shake = 0.8f;
                // Boss uc odul birakir
                for (int i=0;i<3;i++) AddPick(tg.x+Random.Range(-2f,2f), tg.z+Random.Range(-2f,2f), i);
            }
        } else {
            // In team matches a kill scores for the opposing side; the player respawns after 4 s,
            // bots after 3 s. Zombie matches use 5 s and 9 s.
            if (!zombieMode) { score[tg.team==0?1:0]++; tg.resp=tg.isPlayer?4f:3f; }
            else tg.resp = tg.isPlayer ? 5f : 9f;
            // Yayinda yayinci kisa surede geri doner
            if (tiktok && tg.isPlayer) { tg.resp = 3.5f; Ses.YeniUI("dusus", 0.8f);
                if (TikTokMod.I != null) TikTokMod.I.YayinciOldu(src); }
            // The killer's name colour follows its team: 0, 1 or 2; no killer shows white.
            string sc = src==null?"#ffffff":(src.team==0?"#ff8a7a":src.team==1?"#7ab8ff":"#9dff7a");
            if (salgin) {        // Sadece SALGIN'da: dusen hayatta kalan zombiye donusur, puanlar dagitilir
                // SALGIN overrides respawn: 4 s for team 0, 8 s for everyone else.
                tg.resp = tg.team==0 ? 4f : 8f;
                if (tg.team==0) {
                    // A team-2 killer who is not flagged as a zombie gets 100 points for
                    // converting a survivor.
                    if (src!=null && !src.isZombie && src.team==2) src.puan += 100;
                    Feed($"<color=#9dff7a>{tg.label} zombi oldu</color>");
                    // Survivors heal by maxhp × 0.3, up to maxhp, and get at least 5 of
                    // speed buff.
                    foreach (var u in units) if (!u.isZombie && u.team==0 && !u.dead) { u.hp=Mathf.Min(u.maxhp,u.hp+u.maxhp*0.3f); u.bufSpd=Mathf.Max(u.bufSpd,5f); }
                    if (tg.isPlayer) Banner("ZOMBİ OLDUN!");
                } else {
                    // A team-0 killer gets 40 points for taking down a unit from another team.
                    if (src!=null && src.team==0) src.puan += 40;
                    Feed($"<color={sc}>{(src!=null?src.label:"?")}</color>  >  <color=#9dff7a>{tg.label}</color>");
                }
            } else {
                Feed($"<color={sc}>{(src!=null?src.label:"?")}</color>  >  {tg.label}");
            }
        }

        // Only the player's kills count toward kills and the kill streak; the player's own death
        // resets the streak.
        if (src != null && src.isPlayer) { src.kills++; seri++; }
        if (tg.isPlayer) seri = 0;
        tg.kutuT=0;
    }
}

/*
 * Four self-timed effect components: a ground decal that pops in and later fades, a LineRenderer
 * ring or directional arc, a camera-facing particle that grows and fades, and a spring-glove
 * strike that damages enemies along its path. Each one advances its own timer every frame and
 * destroys its GameObject when the timer ends. Leke and PatFx set color through a
 * MaterialPropertyBlock. RingFx.Init and YayliEldiven.Kur must run after their inputs are set,
 * because every later frame reads what they prepare.
 */
using UnityEngine;

// Yere yapışan geçici leke (kılıç/patlama gölgesi).
public class Leke : MonoBehaviour {
    /// <summary>
    /// hedef is the final uniform scale and t is elapsed seconds; mpb and mr must be assigned by
    /// the spawner, as Update uses both without checks.
    /// </summary>
    public float hedef, t; public Color renk; public MaterialPropertyBlock mpb; public MeshRenderer mr;
    void Update() {
        t += Time.deltaTime;
        float a = Mathf.Clamp01(t / 0.25f);
        // Ease-out pop over the first 0.25 s from 0.3 to 1 times hedef; at t=0.125, a=0.5 gives
        // 1-0.25=0.75 and scale 0.825·hedef.
        transform.localScale = Vector3.one * hedef * Mathf.Lerp(0.3f, 1f, 1f - (1f - a) * (1f - a));
        // Opaque for 14 s, then alpha falls linearly to zero at t=18; at t=16 it is 0.5.
        float al = t < 14f ? 1f : Mathf.Clamp01(1f - (t - 14f) / 4f); // 4 sn'de sil
        if (al <= 0) { Destroy(gameObject); return; }
        Color c = renk; c.a = al;
        mpb.SetColor("_BaseColor", c);
        mr.SetPropertyBlock(mpb);
    }
}

// Yerdeki halka dalgası — yayılıp solan halka (çarpma/topbit/savaş naraları).
// İsteğe bağlı YAY modu: tam halka yerine bir yaydaki ışın/dalga (ör. devasa kamçı patlaması).
public class RingFx : MonoBehaviour {
    /// <summary>
    /// life counts down from max; in arc mode ang is the center angle and arc the span, both in
    /// radians.
    /// </summary>
    public float life, max, radius, ang, arc; public bool isArc; public Color col;
    LineRenderer lr; const int N = 40;
    /// <summary>
    /// isArc must already be set, since the width curve is chosen here. N+1 points let the full
    /// ring close, because its first and last points coincide at 0 and 2π.
    /// </summary>
    public void Init(Material m) {
        lr = gameObject.AddComponent<LineRenderer>();
        lr.material = m;
        lr.positionCount = N + 1; lr.useWorldSpace = false;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        lr.textureMode = LineTextureMode.Stretch;
        // Yönlü mod: ışığın ucu inceleşip erir (şerit aniden kesilmesin).
        if (isArc) lr.widthCurve = new AnimationCurve(
            new Keyframe(0f, 0.05f), new Keyframe(0.65f, 1f), new Keyframe(1f, 0.2f));
        Draw();
    }
    void Update() {
        life -= Time.deltaTime;
        if (life <= 0) { Destroy(gameObject); return; }
        Draw();
    }
    void Draw() {
        float frac = Mathf.Clamp01(life / max);
        // frac runs from 1 down to 0. The ring grows from 0.25·radius to radius (frac=0.5 gives
        // 0.625·radius), while the arc only widens from 0.8 to 1.
        float rr = isArc ? radius * (0.8f + 0.2f * (1f - frac)) : radius * (1f - frac * 0.75f);
        // Yönlü mod: ışın baştan ucuna SÜRÜLEREK gider (anlık değil).
        float grow = isArc ? Mathf.Clamp01((1 - frac) * 3.5f + 0.25f) : 1f;
        // The arc starts a quarter swept and finishes sweeping once (1-frac)·3.5 reaches 0.75, at
        // frac≈0.786, so about 21% into its life.
        float a0 = isArc ? ang - arc / 2f : 0f;
        float a1 = isArc ? a0 + arc * grow : Mathf.PI * 2f;
        for (int i = 0; i <= N; i++) {
            float a = Mathf.Lerp(a0, a1, i / (float)N);
            lr.SetPosition(i, new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr));
        }
        // Kameraya çok yakınsa çizgi incelip solar.
        float kisil = 1f;
        Camera kam = Camera.main;
        // kisil is 0 when the camera is within rr+1 of the center and 1 from rr+4 outward.
        if (kam) kisil = Mathf.Clamp01(((kam.transform.position - transform.position).magnitude - rr - 1f) / 3f);
        // Arc width shrinks from 0.12 to 0.054 over its life, and ring width from 0.09 to 0.02.
        lr.widthMultiplier = isArc
            ? 0.12f * (0.45f + 0.55f * frac) * Mathf.Lerp(0.4f, 1f, kisil) : 0.07f * frac + 0.02f;
        Color c = col;
        // Yay modu rengin en fazla %32'si, halka en fazla %45'i.
        c.a = isArc ? Mathf.Clamp01(frac * 1.6f) * 0.32f * Mathf.Lerp(0.25f, 1f, kisil) : frac * 0.45f * Mathf.Lerp(0.5f, 1f, kisil);
        // Yayın KUYRUĞU (arkada kalan sönen parça) neredeyse görünmez olsun.
        Color st = c; if (isArc) st.a *= 0.10f;
        // Points run from a0 toward the growing end, so startColor colors the trailing end.
        lr.startColor = st; lr.endColor = c;
    }
}

// Geçici büyüyüp solan billboard parçacığı (plan/kıvılcım). _BaseColor renk özelliğini kullanır (URP/Unlit).
// gecikme>0 ise parçacık gecikmeli başlar; donme/donmeHizi parçacığı kartı etrafında döndürür (kıvılcım dönüşü).
public class PatFx : MonoBehaviour {
    public MeshRenderer mr;
    /// <summary>
    /// omur is the lifetime after the delay; b0/b1 are the start and end scale; donmeHizi is the
    /// total roll in degrees added over the lifetime; solma is the progress fraction where fading
    /// starts.
    /// </summary>
    public float gecikme, omur, b0, b1, donme, donmeHizi, solma;
    public Vector3 hiz;
    float t;
    public Color renk = Color.white;
    MaterialPropertyBlock mpb;
    static readonly int Renk = Shader.PropertyToID("_BaseColor");
    public void Baslat() {
        mpb = new MaterialPropertyBlock();
        mr.enabled = gecikme <= 0f;   // ilk parçacıklar anında, sonrakiler sıradayken
        Uygula(0f);                   // start scale'de; sıra gelince LateUpdate büyütür+solar
    }
    void LateUpdate() {
        // Unscaled time keeps the particle moving when Time.timeScale changes; the 0.05 cap stops
        // a long frame from jumping it forward.
        float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
        t += dt;
        if (t < gecikme) return;
        float u = (t - gecikme) / omur;
        if (u >= 1) { Destroy(gameObject); return; }
        if (!mr.enabled) mr.enabled = true;
        transform.position += hiz * dt;
        // Gravity of 6 units/s² is applied only while there is velocity, so particles spawned with
        // zero hiz stay in place.
        hiz.y -= 6f * dt * (hiz.sqrMagnitude > 0 ? 1f : 0f);
        Uygula(u);
    }
    void Uygula(float k) {
        // Cubic ease-out; k=0.5 gives e=0.875, so most growth happens early.
        float e = 1 - (1 - k) * (1 - k) * (1 - k);
        transform.localScale = Vector3.one * Mathf.Lerp(b0, b1, e);
        Camera cam = null;
        // The enabled camera with the highest depth wins, so the card faces the camera drawn last.
        foreach (Camera c in Camera.allCameras)
            if (c.enabled && (!cam || c.depth > cam.depth)) cam = c;
        if (cam) transform.rotation = cam.transform.rotation * Quaternion.Euler(0, 0, donme + donmeHizi * k);
        // With solma=0.6 and k=0.8, al = 1 - 0.2/0.4 = 0.5; the Max guards against solma=1.
        float al = k < solma ? 1f : 1f - (k - solma) / Mathf.Max(0.001f, 1f - solma);
        mpb.SetColor(Renk, new Color(renk.r, renk.g, renk.b, renk.a * al));
        mr.SetPropertyBlock(mpb);
    }
}

// Yaylı Eldiven — eldiven ileri fırlar, kısa süre esner, sonra geri toplanır;
// yolundaki her düşmana bir kez vurur (itme + hasar + isabet efekti).
public class YayliEldiven : MonoBehaviour {
    Game g; Unit src; Transform el, eldiven; LineRenderer yay; IkincilHareket ih;
    Vector3 yon, taban;
    float menzil, k, t, hasar, boy;
    bool kritik;
    /// <summary>
    /// Each unit is hit at most once per strike.
    /// </summary>
    readonly System.Collections.Generic.HashSet<Unit> vurulan = new System.Collections.Generic.HashSet<Unit>();
    /// <summary>
    /// Phase lengths in seconds: extend, hold, retract, for a total of 0.43.
    /// </summary>
    const float Uzama = 0.11f, Bekle = 0.1f, Toplan = 0.22f;
    const int N = 72;

    public void Kur(Game oyun, Unit kaynak, Transform elKemik, Transform eld, IkincilHareket ik,
                    float dolu, float h, bool kr, Material m) {
        g = oyun; src = kaynak; el = elKemik; eldiven = eld; ih = ik; k = dolu; hasar = h; kritik = kr;
        yon = new Vector3(Mathf.Cos(src.ang), 0f, Mathf.Sin(src.ang));
        // With charge k=0, reach is 4.5; with k=1 it is 8.
        menzil = 4.5f + 3.5f * k;
        // With an IkincilHareket, that component poses the glove through its atis fields, so no
        // spring line or base scale is set up.
        if (ih != null) {
            boy = 1.5f + 0.6f * k;
            // Runs once right away so the glove is placed before its first rendered frame.
            Update();
            return;
        }
        boy = 1.5f + 0.6f * k;
        // The original scale is captured so each frame's stretch multiplies from it rather than
        // compounding.
        taban = eldiven.localScale;
        yay = gameObject.AddComponent<LineRenderer>();
        yay.material = m; yay.positionCount = N + 1; yay.useWorldSpace = true;
        yay.widthMultiplier = 0.11f; yay.numCornerVertices = 2;
        yay.startColor = yay.endColor = new Color(0.16f, 0.18f, 0.28f);
        yay.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        Update();
    }

    void Update() {
        t += Time.deltaTime;
        if (src == null || src.dead || (ih == null && eldiven == null)) { Bitir(); return; }

        // uzat-kilitleş-çekil zarfı: önce ileri atılır, kısa kilitlenmede esner,
        // sonra kemik gövdeye doğru geri toplanır: (ilerleme, esneme)
        float ileri, esneme;
        // Ease-out to full reach, stretched 1.3 along the thrust.
        if (t < Uzama) { float u = t / Uzama; ileri = 1 - (1 - u) * (1 - u); esneme = 1.3f; }
        else if (t < Uzama + Bekle) { float u = (t - Uzama) / Bekle;
            // A damped wobble of ±5% reach over 1.5 sine cycles, while the squash eases from 0.74
            // back to 1.
            ileri = 1 + Mathf.Sin(u * Mathf.PI * 3f) * 0.05f * (1 - u); esneme = Mathf.Lerp(0.74f, 1f, u); }
        else { float u = (t - Uzama - Bekle) / Toplan; if (u >= 1) { Bitir(); return; }
            // Reach falls as 1-u², reaching the body when u hits 1, and then the strike ends.
            ileri = 1 - u * u; esneme = 1.08f; }

        Vector3 eklem;
        Vector3 uc;
        if (ih != null) {
            ih.atisAcik = true;
            ih.atisYon = yon;
            ih.atisUzak = menzil * ileri;
            ih.atisEsneme = esneme;
            // Enlargement to boy completes within the first third of reach.
            ih.atisOlcek = Mathf.Lerp(1f, boy, Mathf.Clamp01(ileri * 3f));
            eklem = ih.SagTaban;
            uc = eklem + yon * (menzil * ileri);
        } else {
            eklem = el != null ? el.position : src.Pos + Vector3.up * 1.2f;
            uc  = eklem + yon * (menzil * ileri);
            // The tip moves from hand height to 1.25 by half reach.
            uc.y = Mathf.Lerp(eklem.y, 1.25f, Mathf.Clamp01(ileri * 2f));

            eldiven.position = uc;
            eldiven.rotation = Quaternion.LookRotation(yon, Vector3.up);
            // Uzamayı esnemeyle telafi et → hacim korunur
            float fs = 1f / Mathf.Sqrt(esneme);
            eldiven.localScale = new Vector3(taban.x * boy * fs, taban.y * boy * fs, taban.z * boy * esneme);
            // The spring ends 0.22·boy behind the glove center, so it meets the glove's back.
            Vector3 kemikUc = uc - yon * (0.22f * boy);
            Vector3 d = kemikUc - eklem;
            float uzunluk = d.magnitude;
            Vector3 dhat = uzunluk > 1e-3f ? d / uzunluk : yon;
            Vector3 sag  = Vector3.Cross(dhat, Vector3.up).normalized;
            Vector3 ustC = Vector3.Cross(sag, dhat);
            for (int i = 0; i <= N; i++) {
                // The helix makes 11 turns along the spring.
                float s = i / (float)N, a = s * 11f * Mathf.PI * 2f;
                // The radius ramps from 0 over the first and last twelfth, and is 0.16 elsewhere.
                float am = 0.16f * Mathf.Min(1f, Mathf.Min(s, 1f - s) * 12f); // iki uçta sıfır
                yay.SetPosition(i, eklem + dhat * (uzunluk * s) + (sag * Mathf.Cos(a) + ustC * Mathf.Sin(a)) * am);
            }
        }

        // Uzama ve bekleme boyunca eldivenin yolundaki her düşmana bir kez vurulur;
        // geri çekilme hasar vermez.
        if (t > Uzama + Bekle) return;
        float yariGenislik = (ih != null ? 0.34f : 0.3f) * boy;  // eldiven gövdesine yaklaşık yarı genişlik
        Vector2 p0 = new Vector2(eklem.x, eklem.z);
        // In IkincilHareket mode the hit segment reaches 0.35·boy past the tip.
        Vector2 seg = new Vector2(uc.x, uc.z) + new Vector2(yon.x, yon.z) * (ih != null ? 0.35f * boy : 0f) - p0;
        float seg2 = Mathf.Max(1e-4f, seg.sqrMagnitude);
        for (int ui = 0; ui < g.units.Count; ui++) {
            Unit u = g.units[ui];
            if (u.dead || u.team == src.team || vurulan.Contains(u)) continue;
            Vector2 pu = new Vector2(u.x, u.z);
            // This projects the unit onto the segment, clamped to its ends; together with the next
            // line it forms a capsule test in the XZ plane.
            float par = Mathf.Clamp01(Vector2.Dot(pu - p0, seg) / seg2);
            if ((p0 + seg * par - pu).magnitude > u.r + yariGenislik) continue;
            vurulan.Add(u); u.Knock(yon.x, yon.z, 16f + 9f * k);
            // Bosses are knocked back but not launched upward.
            if (!u.boss) u.vy = Mathf.Max(u.vy, 7.5f);
            g.Hurt(u, hasar, src, kritik);
            Fx.I.Isabet(new Vector3(u.x, 1.25f, u.z) - yon * 0.3f, yon, 1.7f);
            Fx.I.Burst(new Vector3(u.x, 0.15f, u.z), new Color(0.85f, 0.8f, 0.7f), 9, 3f);
            // Only player strikes cause hit-stop and shake; Max keeps any stronger shake already
            // running.
            if (src.isPlayer) { g.HitStop(0.12f); g.shake = Mathf.Max(g.shake, 0.6f); }
        }
    }

    /// <summary>
    /// The atis fields are reset so IkincilHareket returns to its normal pose.
    /// </summary>
    void Bitir() {
        if (ih != null) {
            ih.atisAcik = false;
            ih.atisUzak = 0f;
            ih.atisOlcek = 1f;
            ih.atisEsneme = 1f;
        }
        if (eldiven != null) Destroy(eldiven.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// If the object is destroyed some other way, this still clears atisAcik.
    /// </summary>
    void OnDestroy() {
        if (ih != null) ih.atisAcik = false;
    }
}

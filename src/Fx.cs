/*
 * Central visual-effects hub that other code reaches through the static I. Every particle is
 * launched by explicit Emit calls into four child particle systems built in Awake: glow, sparks,
 * blood and dust. Blood stains, pooled point lights and sprite quads are separate objects.
 * Textures and materials are generated once and cached in static fields, so every instance shares
 * them. Lights need Update each frame to fade out, and all effect methods assume Awake has already
 * run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Tüm görsel efektler: partikül sistemleri + kan lekeleri + kısa ışık parlamaları.</summary>
public class Fx : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, set in Awake. If several instances exist, the one whose Awake ran last
    /// wins.
    /// </summary>
    public static Fx I;
    /// <summary>
    /// Lazily built shared materials. They are static, so they outlive any single instance and are
    /// created at most once per run.
    /// </summary>
    static Material addMat, arcMat;
    static Material sparkMat;
    static Material kanMat, lekeMat;
    static Texture2D yumusak, serit, leke;
    // Radyal gradient dokusu: merkezde opak, kenara doğru yumuşakça sönen daire
    static Texture2D Yumusak()
    {
        // Cached after the first call. Every soft-dot material shares this one texture.
        if (yumusak != null) return yumusak;
        int r = 64;
        yumusak = new Texture2D(r, r, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "FxYumusak" };
        var px = new Color[r * r];
        for (int y = 0; y < r; y++)
            for (int x = 0; x < r; x++)
            {
                // Maps each pixel centre to the range -1..1. For x=0 that is (0.5/64)*2-1 ≈
                // -0.984, so the circle touches the texture edges.
                float nx = (x + 0.5f) / r * 2f - 1f, ny = (y + 0.5f) / r * 2f - 1f;
                // Corners lie further than 1 from the centre and are clamped to 1, so they get
                // zero alpha.
                float d = Mathf.Clamp01(Mathf.Sqrt(nx * nx + ny * ny));
                // The 2.2 power makes the falloff steep. At d=0.5 alpha is 0.5^2.2 ≈ 0.22, and at
                // the centre it is close to 1.
                float a = Mathf.Pow(1f - d, 2.2f);
                px[y * r + x] = new Color(1f, 1f, 1f, a);
            }
        yumusak.SetPixels(px); yumusak.Apply();
        return yumusak;
    }
    // Şerit dokusu: sin(t·π) eksenel gradient × yatay yumuşak geçiş
    static Texture2D Serit()
    {
        if (serit != null) return serit;
        int r = 64;
        serit = new Texture2D(r, r, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "FxSerit" };
        var px = new Color[r * r];
        for (int y = 0; y < r; y++)
        {
            float t = (y + 0.5f) / r;
            // Broad bell along the strip's length. It peaks at 1 when t=0.5 and is zero at both
            // ends.
            float uzun = Mathf.Pow(Mathf.Sin(t * Mathf.PI), 1.6f);
            // Narrow bright core line. The power of 14 keeps it near zero except very close to
            // t=0.5.
            float dar = Mathf.Pow(Mathf.Sin(t * Mathf.PI), 14f);
            for (int x = 0; x < r; x++)
            {
                float v = (x + 0.5f) / r;
                // Sums the broad and narrow profiles, then fades them horizontally from x=0 up. At
                // the centre row the sum is 1.35, so once SmoothStep passes about 0.74 the Clamp01
                // saturates alpha to 1.
                float a = (uzun * 0.45f + dar * 0.9f) * Mathf.SmoothStep(0f, 1f, v);
                px[y * r + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(a));
            }
        }
        serit.SetPixels(px); serit.Apply();
        return serit;
    }
    // Düzensiz kan yayılımı dokusu — birkaç daire toplanarak dağınık kenarlı leke
    static Texture2D LekeDoku()
    {
        if (leke != null) return leke;
        int n = 128;
        // This texture is created with mipmaps, unlike the other two generated textures.
        leke = new Texture2D(n, n, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, name = "FxLeke" };
        var cov = new float[n * n];
        // Stamps one soft disc into cov. It keeps the maximum coverage per pixel, so overlapping
        // discs never exceed their strongest value.
        void Damla(float cx, float cy, float r, float gucu)
        {
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float dx = (x - cx) / r, dy = (y - cy) / r, d = dx * dx + dy * dy;
                    // d is the squared normalised distance. The (1-d)*3 term reaches full strength
                    // once d ≤ 2/3 and softens only near the rim.
                    if (d < 1f) cov[y * n + x] = Mathf.Max(cov[y * n + x], gucu * Mathf.SmoothStep(0f, 1f, (1f - d) * 3f));
                }
        }
        // The fixed seed produces the same stain shape on every run.
        System.Random R = new System.Random(7);
        // Central blob of radius 32 at full strength.
        Damla(n / 2, n / 2, n * 0.25f, 1f);
        for (int i = 0; i < 14; i++)
        {
            // Satellite drops sit 20 to 54 pixels from the centre, so some overlap the main blob
            // and others stand apart as splatter.
            float ang = (float)R.NextDouble() * 6.283f, dist = 20f + (float)R.NextDouble() * 34f;
            Damla(n / 2 + Mathf.Cos(ang) * dist, n / 2 + Mathf.Sin(ang) * dist, 4 + (float)R.NextDouble() * 11f, 0.85f);
        }
        var px = new Color[n * n];
        for (int i = 0; i < px.Length; i++)
        {
            // hafif perlin varyasyonu — tekdüze daire hissi vermesin
            float v = 0.75f + 0.25f * Mathf.PerlinNoise(i % n * 0.09f, i / n * 0.09f);
            // Perlin brightness ranges 0.75..1. Alpha is capped at 0.9, so even full coverage
            // stays slightly translucent.
            px[i] = new Color(v, v, v, cov[i] * 0.9f);
        }
        leke.SetPixels(px); leke.Apply();
        return leke;
    }
    // Efekt malzemesi — URP Particles/Unlit, yoksa Sprites/Default; toplamalı ya da alfa karışımlı saydam
    static Material Parcacik(Texture tex, bool toplamali, Color renk)
    {
        // The Sprites/Default fallback has no _Surface property, so the transparency setup below
        // is skipped for it.
        Shader s = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (s == null) s = Shader.Find("Sprites/Default");
        var m = new Material(s);
        if (m.HasProperty("_Surface"))
        {
            // _Blend 2 selects additive blending and 0 selects alpha blending. _DstBlend and the
            // keywords are set to match this choice.
            m.SetFloat("_Surface", 1f); m.SetFloat("_Blend", toplamali ? 2f : 0f);
            m.SetOverrideTag("RenderType", "Transparent");
            m.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            m.SetInt("_DstBlend", toplamali ? (int)BlendMode.One : (int)BlendMode.OneMinusSrcAlpha);
            m.SetInt("_ZWrite", 0);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            if (!toplamali) m.EnableKeyword("_ALPHABLEND_ON");
            // Queue 3000 is the start of the transparent range, so these draw after opaque
            // geometry.
            m.renderQueue = 3000;
        }
        if (tex != null)
        {
            if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
            m.mainTexture = tex;
        }
        // Colours above 1, as in AddMat and ArcMat, tint the texture above white and give additive
        // effects an overbright glow.
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", renk);
        return m;
    }
    /// <summary>
    /// Additive soft-dot material, created on first use and reused by the glow system, rings and
    /// Spark/Trail.
    /// </summary>
    public static Material AddMat() => addMat ?? (addMat = Parcacik(Yumusak(), true, new Color(1.8f, 1.8f, 1.8f, 1f)));
    /// <summary>
    /// Uses the strip texture so arcs render as a bright band.
    /// </summary>
    static Material ArcMat() => arcMat ?? (arcMat = Parcacik(Serit(), true, new Color(1.6f, 1.6f, 1.6f, 1f)));
    ParticleSystem ps, kivilcim, kan, toz;
    static Material tozMat;
    /// <summary>
    /// Fixed pool of three flash lights. The matching arrays hold each light's remaining time,
    /// lifetime and peak intensity.
    /// </summary>
    readonly Light[] isiklar = new Light[3];
    readonly float[] isikT = new float[3], isikOmur = new float[3], isikGuc = new float[3];
    /// <summary>
    /// Index of the next light slot to reuse in Isik.
    /// </summary>
    int isikSira;
    readonly List<Leke> lekeler = new List<Leke>();
    /// <summary>
    /// Texture names under Resources/Efekt. An index into this array also selects the cached
    /// material in patMat.
    /// </summary>
    static readonly string[] PatAd = { "igne", "patlama", "halka", "yildiz", "boing", "gum" };
    static readonly Material[] patMat = new Material[PatAd.Length];
    static Material PatMat(int i)
    {
        if (patMat[i] == null)
        {
            // If the resource is missing, the soft generated dot is used in its place.
            var t = Resources.Load<Texture2D>("Efekt/" + PatAd[i]);
            patMat[i] = Parcacik(t != null ? t : Yumusak(), false, Color.white);
            patMat[i].renderQueue = 3100;   // parçacıkların üstünde olsun
        }
        return patMat[i];
    }
    static Mesh patMesh;
    static Mesh PatMesh()
    {
        if (patMesh != null) return patMesh;
        // Unit quad centred on the origin in the XY plane, shared by every sprite created in Pat.
        patMesh = new Mesh { name = "FxKare" };
        patMesh.vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(.5f, -.5f), new Vector3(.5f, .5f), new Vector3(-.5f, .5f) };
        patMesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        patMesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        patMesh.RecalculateBounds();
        return patMesh;
    }
    PatFx Pat(int doku, Vector3 pos, float gecikme, float omur,
              float b0, float b1, float donme, float donmeHizi, Vector3 hiz, float solma)
    {
        // Parented to this object, so effects are destroyed with it.
        var go = new GameObject("Pat") { transform = { parent = transform, position = pos } };
        go.AddComponent<MeshFilter>().sharedMesh = PatMesh();
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = PatMat(doku);
        mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
        var p = go.AddComponent<PatFx>();
        // All timing, scale, rotation and motion values are handed to PatFx before Baslat is
        // called.
        p.mr = mr; p.gecikme = gecikme; p.omur = omur; p.b0 = b0; p.b1 = b1;
        p.donme = donme; p.donmeHizi = donmeHizi; p.hiz = hiz; p.solma = solma;
        p.Baslat();
        return p;
    }
    // Elle yayılan parçacık sistemi: emisyon kapalı, dünya uzayında, ömür boyunca küçülüp söner
    ParticleSystem Sistem(string ad, Material mat, float yercekimi, bool uzat)
    {
        var go = new GameObject(ad); go.transform.parent = transform;
        var p = go.AddComponent<ParticleSystem>();
        // Halts and clears the new system so it can be configured from an empty state. Play at the
        // end then lets Emit calls be simulated.
        p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var m = p.main;
        m.loop = true; m.playOnAwake = false; m.simulationSpace = ParticleSystemSimulationSpace.World;
        // startSpeed 0 means motion comes only from the velocity given in each EmitParams.
        m.maxParticles = 3000; m.startSpeed = 0f; m.gravityModifier = yercekimi;
        // Emission and shape are off, so particles appear only through explicit Emit calls.
        var em = p.emission; em.enabled = false;
        var sh = p.shape; sh.enabled = false;
        var sz = p.sizeOverLifetime; sz.enabled = true;
        // Stretched sparks shrink linearly from full size to 20%. Other particles grow from 60% to
        // full size over the first 15% of their life, then shrink to nothing.
        sz.size = new ParticleSystem.MinMaxCurve(1f, uzat ? AnimationCurve.Linear(0f, 1f, 1f, .2f)
            : new AnimationCurve(new Keyframe(0f, .6f), new Keyframe(.15f, 1f), new Keyframe(1f, 0f)));
        var col = p.colorOverLifetime; col.enabled = true;
        // Alpha stays at 1 until 60% of the lifetime, then fades to 0.
        col.color = new ParticleSystem.MinMaxGradient(new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
            alphaKeys = new[] { new GradientAlphaKey(1f, 0), new GradientAlphaKey(1f, .6f), new GradientAlphaKey(0f, 1) },
        });
        var r = go.GetComponent<ParticleSystemRenderer>();
        r.material = mat; r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
        // This is a fraction of screen size, so thin sparks are capped far smaller than round
        // particles.
        r.maxParticleSize = uzat ? .05f : .22f;
        if (uzat)
        {
            // Stretch mode lengthens each spark along its velocity, so faster sparks draw as
            // longer streaks.
            r.renderMode = ParticleSystemRenderMode.Stretch; r.velocityScale = .045f; r.lengthScale = 1.2f;
        }
        p.Play();
        return p;
    }

    void Awake()
    {
        I = this;
        ps = Sistem("Parlama", AddMat(), 0f, false);
        if (sparkMat == null) sparkMat = Parcacik(Yumusak(), true, new Color(2.4f, 2.1f, 1.6f, 1f));
        // Positive gravity makes sparks arc down. Blood below falls harder at 2.2.
        kivilcim = Sistem("Kivilcim", sparkMat, 1.2f, true);
        if (kanMat == null) kanMat = Parcacik(Yumusak(), false, Color.white);
        kan = Sistem("Kan", kanMat, 2.2f, false);
        var bulut = Resources.Load<Texture2D>("Efekt/duman");
        // Falls back to the soft dot when the smoke texture is not found.
        if (tozMat == null) tozMat = Parcacik(bulut != null ? bulut : Yumusak(), false, Color.white);
        toz = Sistem("Toz", tozMat, -0.04f, false);     // rüzgârda yüzsün
        var szT = toz.sizeOverLifetime;
        // Dust grows throughout its life, from 40% to full size, instead of shrinking like the
        // other systems.
        szT.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, .4f), new Keyframe(.25f, .8f), new Keyframe(1f, 1f)));
        var cT = toz.colorOverLifetime;
        cT.color = new ParticleSystem.MinMaxGradient(new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
            alphaKeys = new[] { new GradientAlphaKey(0f, 0), new GradientAlphaKey(1f, 0.12f), new GradientAlphaKey(0.55f, 0.5f), new GradientAlphaKey(0f, 1) },
        });
        var lvT = toz.limitVelocityOverLifetime;
        // Damping slowly bleeds velocity above 0.2, so puffs drift to a near stop.
        lvT.enabled = true; lvT.dampen = 0.12f; lvT.limit = 0.2f;
        if (bulut != null)
        {
            // 2×2 atlas: her parçacık rastgele bir kare alır, animasyon yok
            var ta = toz.textureSheetAnimation;
            ta.enabled = true; ta.numTilesX = 2; ta.numTilesY = 2; ta.animation = ParticleSystemAnimationType.WholeSheet;
            // startFrame 0..0.999 picks one of the four tiles at random. The upper bound stays
            // below 1 so the index never rolls past the last tile.
            ta.frameOverTime = new ParticleSystem.MinMaxCurve(0f); ta.startFrame = new ParticleSystem.MinMaxCurve(0f, 0.999f);
        }
        var c = kivilcim.colorOverLifetime;
        c.color = new ParticleSystem.MinMaxGradient(new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(new Color(1f, .62f, .25f), .55f), new GradientColorKey(new Color(.8f, .25f, .08f), 1f) }
            , alphaKeys = new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, .5f), new GradientAlphaKey(0, 1) }
        });
        // The lights start disabled. Isik turns one on, and Update turns it off when its time runs
        // out.
        for (int i = 0; i < isiklar.Length; i++)
        {
            var go = new GameObject("IsabetIsigi"); go.transform.parent = transform;
            isiklar[i] = go.AddComponent<Light>(); isiklar[i].type = LightType.Point;
            isiklar[i].shadows = LightShadows.None; isiklar[i].enabled = false;
        }
    }
    void Update()
    {
        for (int i = 0; i < isiklar.Length; i++)
        {
            // Skips empty slots and lights already switched off.
            if (isiklar[i] == null || !isiklar[i].enabled) continue;
            // gerçek zamanla söner, Time.timeScale'den bağımsız
            isikT[i] -= Time.unscaledDeltaTime;
            if (isikT[i] <= 0f) isiklar[i].enabled = false;
            else isiklar[i].intensity = isikGuc[i] * (isikT[i] / isikOmur[i]);
        }
    }
    public void Isik(Vector3 pos, Color renk, float guc, float menzil, float omur)
    {
        // Round-robin slot choice. A fourth call within one light's lifetime overwrites the oldest
        // active flash.
        int i = isikSira; isikSira = (isikSira + 1) % isiklar.Length;
        var l = isiklar[i]; 
        if (l == null) return;
        l.transform.position = pos; l.color = renk; l.range = menzil; l.intensity = guc;
        // The remaining time and the lifetime both start at omur, so Update's ratio begins at 1.
        isikGuc[i] = guc; isikT[i] = isikOmur[i] = omur; l.enabled = true;
    }
    public void Toz(Vector3 pos, Vector3 hiz, float boy, float omur, float alfa = .3f)
    {
        // Random grey with a slight warm tint. Each puff gets its own shade plus a random spin.
        float g = UnityEngine.Random.Range(.62f, .74f);
        var p = new ParticleSystem.EmitParams
        {
            position = pos, velocity = hiz, startSize = boy, startLifetime = omur,
            startColor = new Color(g, g * .98f, g * .97f, alfa),
            rotation = UnityEngine.Random.Range(0f, 360f), angularVelocity = UnityEngine.Random.Range(-40f, 40f)
        };
        toz.Emit(p, 1);
    }
    public void Isabet(Vector3 pos, Vector3 yon, float guc)
    {
        // Direction is flattened to the ground plane. A near-zero vector is replaced by a random
        // horizontal one so the spray still has a heading.
        yon.y = 0; if (yon.sqrMagnitude < 1e-3f) { yon = UnityEngine.Random.insideUnitSphere; yon.y = 0; }
        yon = yon.normalized;
        Yay(ps, pos, Vector3.zero, new Color(1f, .93f, .8f, .85f), .3f * guc, .05f);
        // Spark count scales with strength. guc 1 gives 8 and guc 1.5 gives 12.
        int n = Mathf.RoundToInt(8 * guc);
        for (int i = 0; i < n; i++)
        {
            // Lerp clamps its factor, so guc 1 scales speed by 0.85, guc 1.5 by 1.05, and guc ≥ 2
            // by 1.25. The vertical part is damped, then lifted by 1.3 so sparks pop upward.
            var v = (yon * .7f + UnityEngine.Random.onUnitSphere).normalized * UnityEngine.Random.Range(4f, 10f) * Mathf.Lerp(.85f, 1.25f, guc - 1f); v.y = v.y * .7f + 1.3f;
            Yay(kivilcim, pos, v, new Color(1f, .95f, .8f, 1f), UnityEngine.Random.Range(.016f, .034f), UnityEngine.Random.Range(.1f, .24f));
        }
        for (int i = 0; i < 2; i++)
            Toz(pos + UnityEngine.Random.insideUnitSphere * .08f, yon * UnityEngine.Random.Range(.5f, 1.4f) + Vector3.up * UnityEngine.Random.Range(.2f, .5f) + UnityEngine.Random.insideUnitSphere * .3f, UnityEngine.Random.Range(.32f, .46f) * guc, UnityEngine.Random.Range(.3f, .5f), .26f);
        // Dim short flash: 0.07 s, range 2.2, lifted slightly above the hit point.
        Isik(pos + Vector3.up * .1f, new Color(1f, .8f, .55f), .4f * guc, 2.2f, .07f);
    }
    /// <summary>
    /// Emits exactly one particle with the given state. This is the shared path for glow, spark and
    /// blood particles.
    /// </summary>
    static void Yay(ParticleSystem p, Vector3 pos, Vector3 vel, Color col, float size, float life)
    {
        var e = new ParticleSystem.EmitParams
        {
            position = pos, velocity = vel, startColor = col, startSize = size, startLifetime = life
        };
        p.Emit(e, 1);
    }
    public void Burst(Vector3 pos, Color col, int n, float speed)
    {
        // Treats colours with low saturation (channel spread under 0.2) as dust unless red is at
        // least 0.95. For example, (0.5,0.5,0.5) becomes dust, while pure white becomes sparks.
        bool soluk = Mathf.Max(col.r, Mathf.Max(col.g, col.b)) - Mathf.Min(col.r, Mathf.Min(col.g, col.b)) < 0.2f && col.r < 0.95f;
        if (soluk)
        {
            // The dust count is n/3+1, clamped to 1..6. n=9 gives 4 puffs, and large n is capped
            // at 6.
            int d = Mathf.Clamp(n / 3 + 1, 1, 6);
            for (int i = 0; i < d; i++)
            {
                float aci = UnityEngine.Random.value * 6.283f;
                var v = new Vector3(Mathf.Cos(aci), 0f, Mathf.Sin(aci)) * UnityEngine.Random.Range(.25f, .6f) * speed;
                v.y = UnityEngine.Random.Range(.1f, .5f);
                Toz(pos + new Vector3(UnityEngine.Random.Range(-.1f, .1f), 0, UnityEngine.Random.Range(-.1f, .1f)), v, UnityEngine.Random.Range(.35f, .6f), UnityEngine.Random.Range(.45f, .8f), .24f);
            }
            return;
        }
        // At least two sparks are emitted. n=10 gives round(5.5)=6, and n=1 still gives 2.
        int sayi = Mathf.Max(2, Mathf.RoundToInt(n * .55f));
        for (int i = 0; i < sayi; i++)
        {
            // Taking the absolute value keeps every spark in the upper hemisphere.
            var v = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(.35f, 1f) * speed; v.y = Mathf.Abs(v.y) * .8f;
            Yay(kivilcim, pos, v * 1.2f, Color.Lerp(col, Color.white, .45f), UnityEngine.Random.Range(.018f, .04f), UnityEngine.Random.Range(.15f, .35f));
        }
    }
    public void Darbe(Vector3 pos, Vector3 yon, Color col, int n)
    {
        // Unlike Isabet, a zero direction falls back to world forward rather than a random
        // heading.
        yon.y = 0; if (yon.sqrMagnitude < 1e-3f) yon = Vector3.forward; yon = yon.normalized;
        Yay(ps, pos, Vector3.zero, col, .22f, .05f);
        for (int i = 0; i < n; i++)
        {
            // The 0.9 jitter spreads sparks widely around the heading. Vertical speed is forced
            // positive and gets at least 1.
            var v = (yon + UnityEngine.Random.insideUnitSphere * .9f).normalized * UnityEngine.Random.Range(5f, 11f); v.y = Mathf.Abs(v.y) * .6f + 1f;
            Yay(kivilcim, pos, v, Color.Lerp(col, Color.white, .5f), UnityEngine.Random.Range(.016f, .034f), UnityEngine.Random.Range(.1f, .24f));
        }
    }
    public void Kan(Vector3 pos, Vector3 yon, int n, float guc = 1f)
    {
        yon.y = 0; if (yon.sqrMagnitude < 1e-3f) yon = Vector3.forward; yon = yon.normalized;
        for (int i = 0; i < n; i++)
        {
            var v = (yon * 1.2f + UnityEngine.Random.insideUnitSphere).normalized * UnityEngine.Random.Range(1.5f, 5f) * guc;
            // Vertical speed is set separately from the spray direction, so every droplet is
            // thrown upward before gravity takes it.
            v.y = UnityEngine.Random.Range(.5f, 3.5f) * guc;
            float kirmizi = UnityEngine.Random.Range(.3f, .5f);
            Yay(kan, pos + UnityEngine.Random.insideUnitSphere * .12f, v, new Color(kirmizi, .02f, .02f, .95f), UnityEngine.Random.Range(.06f, .16f), UnityEngine.Random.Range(.35f, .7f));
        }
    }
    // Yerde büyüyerek beliren kan lekesi — en fazla 40 tane, en eskisi silinir
    public void Leke(Vector3 pos, float boy)
    {
        if (lekeMat == null)
        {
            // Created on first use, then shared by all stains.
            lekeMat = Models.UnlitMalzeme(true);
            lekeMat.SetFloat("_Surface", 1f); lekeMat.SetFloat("_Blend", 0f);
            lekeMat.SetOverrideTag("RenderType", "Transparent");
            lekeMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            lekeMat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            lekeMat.SetInt("_ZWrite", 0);
            lekeMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            // Queue 2990 draws stains just before the 3000 transparent range, so particles render
            // over them.
            lekeMat.renderQueue = 2990;
            lekeMat.SetTexture("_BaseMap", LekeDoku());
        }
        // Drops entries whose objects were destroyed elsewhere, so the count and the oldest-first
        // removal see only live stains.
        lekeler.RemoveAll(x => x == null);
        if (lekeler.Count >= 40)
        {
            // Index 0 is always the oldest live stain because new ones are appended.
            Destroy(lekeler[0].gameObject);
            lekeler.RemoveAt(0);
        }
        var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The primitive's collider is removed so stains cannot block physics.
        Destroy(go.GetComponent<Collider>());
        go.name = "Leke";
        // The height steps by 0.0006 per stain and cycles every 20 (count 5 gives 0.028), so
        // overlapping stains do not sit exactly coplanar.
        go.transform.position = new Vector3(pos.x, 0.025f + lekeler.Count % 20 * 0.0006f, pos.z);
        // The 90° X rotation lays the quad flat facing up, and the random yaw varies how each
        // stain looks.
        go.transform.rotation = Quaternion.Euler(90f, UnityEngine.Random.Range(0f, 360f), 0f);
        var mr = go.GetComponent<MeshRenderer>();
        mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
        mr.sharedMaterial = lekeMat;
        var l = go.AddComponent<Leke>();
        l.hedef = boy;
        l.mpb = new MaterialPropertyBlock();
        l.mr = mr;
        l.renk = new Color(UnityEngine.Random.Range(.2f, .3f), .012f, .012f, 1f);
        // Starts at 30% of the requested size. The full size is kept in hedef.
        go.transform.localScale = Vector3.one * boy * .3f;
        lekeler.Add(l);
    }
    public void LekeTemizle()
    {
        foreach (var l in lekeler)
            if (l != null) Destroy(l.gameObject);
        // The list is cleared even for entries that were already null.
        lekeler.Clear();
    }
    public void Carpma(Vector3 pos, float boy, bool guclu)
    {
        // The strength is 1.5 for strong impacts and 1 otherwise.
        Isabet(pos, Vector3.zero, guclu ? 1.5f : 1f);
    }
    public void Balon(int doku, Vector3 pos, float boy)
    {
    }
    public void YayliYumruk(Game g, Unit src, Transform el, float k, float hasar, bool kritik)
    {
        // The glove transform stays null unless the fallback object below is created.
        IkincilHareket ih = src.GetComponentInChildren<IkincilHareket>(); Transform prefEl = null;
        if (ih == null || !ih.EldivenVar)
        {
            ih = null;
            // Without an IkincilHareket that has EldivenVar, ih is cleared and a separate
            // "eldiven" object is used. If that object is not created, no effect is spawned.
            var prefGo = Lunapark.Koy("eldiven", transform, src.Pos + Vector3.up * 1.2f, 0, 1f);
            if (prefGo == null) return; prefEl = prefGo.transform;
            // yayMat is created only in this branch and reused afterwards.
            if (yayMat == null) { yayMat = Parcacik(null, false, Color.white); yayMat.renderQueue = 2900; }
        }
        // Holder object parented to this effect root. Everything needed for the punch is handed
        // over in a single Kur call.
        var b = new GameObject("YayliEldiven") { transform = { parent = transform } };
        b.AddComponent<YayliEldiven>().Kur(g, src, el, prefEl, ih, k, hasar, kritik, yayMat);
    }
    static Material yayMat;
    public void Ring(Vector3 pos, float radius, Color col, float life)
    {
        // Not parented to this object, unlike the Pat sprites and stains.
        var go = new GameObject("Ring") { transform = { position = pos } };
        var f = go.AddComponent<RingFx>(); f.radius = radius; f.col = col; f.life = f.max = life; f.Init(AddMat());
    }
    public void Arc(Vector3 pos, float ang, float arc, float radius, Color col)
    {
        var go = new GameObject("Arc") { transform = { position = pos } };
        // Fixed 0.2 s lifetime, drawn with the strip material rather than the soft dot.
        var f = go.AddComponent<RingFx>(); f.radius = radius; f.col = col; f.life = f.max = .2f; f.isArc = true; f.ang = ang; f.arc = arc; f.Init(ArcMat());
    }
    public void Spark(Vector3 pos, Color col)
    {
        // Single glow particle drifting upward at 0.8..2 with slight sideways jitter.
        Yay(ps, pos, new Vector3(UnityEngine.Random.Range(-.3f, .3f), UnityEngine.Random.Range(.8f, 2f), UnityEngine.Random.Range(-.3f, .3f)), col, UnityEngine.Random.Range(.03f, .07f), UnityEngine.Random.Range(.35f, .7f));
    }
    public void Trail(Vector3 pos, Color col, float size)
    {
        // Half of all calls emit nothing, which thins out trails called every frame.
        if (UnityEngine.Random.value < .5f) return;
        // Size is capped at 0.07. size 0.3 gives 0.048, while size 1 gives 0.16, which is clamped
        // to 0.07.
        Yay(ps, pos + UnityEngine.Random.insideUnitSphere * .06f, new Vector3(UnityEngine.Random.Range(-.2f, .2f), UnityEngine.Random.Range(.1f, .6f), UnityEngine.Random.Range(-.2f, .2f)), col, Mathf.Min(.07f, size * .16f), UnityEngine.Random.Range(.12f, .25f));
    }
}

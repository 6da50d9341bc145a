/*
 * Builds the visible body of each fighter and zombie under a given root and returns a Rig holding
 * its pivots, animator, scale and weapon launch point. Each builder first looks for an animated
 * prefab under Resources. Fighters try their model field and then their id; zombies try a zombi_
 * name. When a prefab exists, it is instantiated and given per-character weapons, glow and mask
 * recolouring. Otherwise the body is assembled from collider-less primitives hung on empty pivot
 * transforms. Materials, loaded prefabs and mask data sit in static dictionaries shared by every
 * call, so each colour/emission pair, prefab name and model mask is reused after its first
 * creation or load.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Procedural 3D characters. One rig per entity: hips -> torso (head) -> armR/armL pivots
/// -> legR/legL pivots. Swinging = rotating arm pivot, hitting = fast snap back.
/// High-tier gear adds a point light glow.
/// </summary>
public static class Models
{
    /// <summary>
    /// Keyed by RGB hex plus emission to one decimal, so alpha is not part of the key and colours
    /// that differ only in alpha share one material.
    /// </summary>
    static readonly Dictionary<string, Material> cache = new Dictionary<string, Material>();
    /// <summary>
    /// Stores whatever Resources.Load returned, including null, so a name with no prefab is not
    /// searched for again.
    /// </summary>
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Found lazily on the first Mat call and reused afterwards.
    /// </summary>
    static Shader lit, toon;

    /// Işıksız malzeme: önce Resources'taki hazır malzeme, yoksa URP Unlit (o da yoksa Sprites/Default).
    public static Material UnlitMalzeme(bool seffaf = false)
    {
        // Every path builds a new Material, either copied from the resource or made from a found
        // shader, so the caller gets its own instance rather than a cached one as Mat returns.
        Material m = Resources.Load<Material>(seffaf ? "Malzeme/KA_UnlitSeffaf" : "Malzeme/KA_Unlit");
        if (m != null) return new Material(m);
        Shader s = Shader.Find("Universal Render Pipeline/Unlit");
        if (s == null) s = Shader.Find("Sprites/Default");
        return new Material(s);
    }

    /// <summary>
    /// Returns a shared, cached material; emis &gt; 0 makes it emissive by that multiplier.
    /// </summary>
    public static Material Mat(Color c, float emis = 0f)
    {
        // Example: pure red with emis 2.5 gives "FF0000_2.5"; emissions that round to the same
        // tenth reuse the same material.
        string key = ColorUtility.ToHtmlStringRGB(c) + "_" + emis.ToString("0.0");
        // Unity's null check also catches a cached material that has since been destroyed, in
        // which case a new one is built and overwrites the entry.
        if (cache.TryGetValue(key, out Material m) && m != null) return m;
        if (lit == null) lit = Shader.Find("Universal Render Pipeline/Lit");
        if (lit == null) lit = Shader.Find("Standard");
        if (toon == null) toon = Shader.Find("KA/Toon"); // custom toon shader (crisp bands)
        // The toon shader is used only for non-emissive colours and only if it was found; emissive
        // materials always use the lit shader.
        m = new Material(emis <= 0 && toon != null ? toon : lit);
        m.color = c;
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.35f);
        if (emis > 0)
        {
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", c * emis);
            // Emission here only brightens the surface and is kept out of global illumination.
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
        }
        cache[key] = m;
        return m;
    }

    /// <summary>
    /// Makes a collider-less primitive whose scale is local, so it grows with its parent; Parca
    /// below compensates for parent scale instead.
    /// </summary>
    public static GameObject Prim(PrimitiveType t, Transform parent, Vector3 pos, Vector3 scale, Material m)
    {
        var go = GameObject.CreatePrimitive(t);
        var col = go.GetComponent<Collider>();
        // Object.Destroy is deferred to the end of the frame, so the collider still exists for the
        // rest of the current frame.
        if (col != null) Object.Destroy(col);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        go.transform.localScale = scale;
        go.GetComponent<Renderer>().sharedMaterial = m;
        return go;
    }

    /// <summary>
    /// Empty transform used as a joint: body parts are parented to it, so rotating it swings
    /// everything below.
    /// </summary>
    static Transform Pivot(Transform parent, string name, Vector3 pos)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go.transform;
    }

    /// <summary>
    /// Scales RGB by k and resets alpha to 1; k = 0.55 turns (0.8, 0.4, 0.2) into (0.44, 0.22,
    /// 0.11).
    /// </summary>
    static Color Dark(Color c, float k) => new Color(c.r * k, c.g * k, c.b * k);

    /// <summary>
    /// Loads from Resources/Karakterler/&lt;id&gt; on first request and caches the result, null
    /// included.
    /// </summary>
    static GameObject Prefab(string id)
    {
        if (!prefabs.TryGetValue(id, out var pf))
        {
            pf = Resources.Load<GameObject>("Karakterler/" + id);
            prefabs[id] = pf;
        }
        return pf;
    }

    /// <summary>
    /// Tier 0 or below adds no light; otherwise a shadowless point light coloured KA.Tier[t] is
    /// added. For example, t = 2 gives range 2.0 and intensity 0.59.
    /// </summary>
    static void TierGlow(Transform m, int t)
    {
        if (t <= 0) return;
        var glow = new GameObject("Glow");
        glow.transform.SetParent(m, false);
        glow.transform.localPosition = new Vector3(0, 1.3f, 0.2f);
        var l = glow.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = KA.Tier[t];
        l.range = 1.6f + t * 0.2f;
        l.intensity = 0.35f + t * 0.12f;
        l.shadows = LightShadows.None;
    }

    /// <summary>
    /// Returns -7 for one id and NaN for every other id; the value is passed straight to
    /// BacakDuzelt.Kur.
    /// </summary>
    static float BacakAcisi(string id)
    {
        if (id == "yardim_gucluadam") return -7f;
        return float.NaN;
    }

    /// <summary>
    /// 0 means no listed height; callers then skip prefab scaling and use 1.9 for bounds. Other ids
    /// starting with "siska", such as "siska_sihirbaz", fall through to 1.95.
    /// </summary>
    static float DovuscuBoy(string id)
    {
        switch (id)
        {
            case "kaplan": return 1.84f;
            case "atmaca": return 1.74f;
            case "volt": return 1.8f;
            case "demir": return 2.02f;
            case "siska": return 1.95f;
            case "siska_boksor": return 1.95f;
            case "yardim_akrobat": return 1.72f;
            case "yardim_gucluadam": return 1.88f;
            case "yardim_palyaco": return 1.74f;
            case "yardim_sihirbaz": return 1.446f;
            case "yardim_jonglor": return 1.86f;
            default: return id.StartsWith("siska") ? 1.95f : 0f;
        }
    }

    /// <summary>
    /// Turns shadow casting on for every renderer. It also gives each skinned renderer either fixed
    /// bounds or offscreen updating, so culling does not depend on the animated pose.
    /// </summary>
    static void SinirDuzelt(GameObject go, float boy)
    {
        var rs = go.GetComponentsInChildren<Renderer>();
        for (int c = 0; c < rs.Length; c++)
        {
            var r = rs[c];
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            var smr = r as SkinnedMeshRenderer;
            if (smr == null) continue;
            if (smr.rootBone == null)
            {
                // With no root bone the bounds cannot be sized below, so the renderer recomputes
                // them every frame instead.
                smr.updateWhenOffscreen = true;
                continue;
            }
            // Mesh sınırı yerine kök kemiğin ölçeğine göre sabit, boya orantılı bir kutu verilir.
            var local = smr.rootBone.lossyScale;
            // The value is the full box size: boy 1.9 gives a 4.56-unit box in world space.
            // Dividing by the root bone's world scale converts that size into the bone's local
            // units.
            float half = 2.4f * boy;
            smr.localBounds = new Bounds(Vector3.zero, new Vector3(half / Mathf.Abs(local.x), half / Mathf.Abs(local.y), half / Mathf.Abs(local.z)));
        }
    }

    /// <summary>
    /// Instantiates the prefab under pivot m, applies height and look, and sets up the animator and
    /// add-on components. It then fixes render bounds and picks the launch point, overriding it
    /// with a weapon when Silah supplies one.
    /// </summary>
    static Rig RealFighter(Rig rig, Transform m, GameObject pf, CharDef ch, int lw, int lo, Gorunum gor)
    {
        var go = Object.Instantiate(pf, m, false);
        go.name = pf.name;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        float boy = DovuscuBoy(pf.name);
        // Heights are relative to a 1.7-unit base: "demir" at 2.02 becomes a uniform scale of
        // about 1.188.
        if (boy > 0f) go.transform.localScale = Vector3.one * (boy / 1.7f);
        // GorunumUygula overwrites localScale when the model has a mask, so it is given the same
        // base scale to multiply by body proportions.
        GorunumUygula(go, pf.name, gor, boy > 0f ? boy / 1.7f : 1f);

        var an = go.GetComponentInChildren<Animator>();
        rig.anim = an;
        if (an != null && an.runtimeAnimatorController == null)
            an.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Kontrol/" + pf.name);
        if (an != null) an.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        // Called only after rig.anim is assigned.
        rig.Hazirla();
        if (an != null && an.isHuman) go.AddComponent<BacakDuzelt>().Kur(an, BacakAcisi(pf.name));
        if (an != null && an.isHuman && pf.name.StartsWith("yardim_"))
        {
            var solEl = an.GetBoneTransform(HumanBodyBones.LeftHand);
            if (solEl != null && solEl.GetComponent<ElKavra>() == null)
                solEl.gameObject.AddComponent<ElKavra>().Kur(solEl, 0.45f);
        }
        IkincilHareket.Ekle(go);
        if (an != null && an.isHuman) go.AddComponent<DarbeTepki>().Kur(an);
        // Runs after scaling and after GorunumUygula, because the bounds use the root bone's final
        // world scale.
        SinirDuzelt(go, boy > 0f ? boy : 1.9f);

        var tip = an != null && an.isHuman ? an.GetBoneTransform(HumanBodyBones.RightHand) : null;
        // A non-humanoid or handless model launches from the model root.
        rig.weaponTip = tip != null ? tip : go.transform; // launch point: fist/hand

        int tw = KA.TierOf(lw);
        if (an != null && an.isHuman)
        {
            var tip2 = Silah(pf.name, an, m, tw); // single weapon, contextual to the character
            if (tip2 != null) rig.weaponTip = tip2;
        }
        // The light follows whichever of the weapon and outfit tiers is higher.
        TierGlow(m, Mathf.Max(tw, KA.TierOf(lo)));
        return rig;
    }

    /// <summary>Karaktere göre ele takılan silahı kurar ve fırlatma noktasını döndürür.</summary>
    static Transform Silah(string id, Animator an, Transform m, int tw)
    {
        // The right hand and forearm are required for every case; if either is missing, null is
        // returned and the caller keeps the hand as launch point.
        var hand = an.GetBoneTransform(HumanBodyBones.RightHand);
        var fore = an.GetBoneTransform(HumanBodyBones.RightLowerArm);
        var lhand = an.GetBoneTransform(HumanBodyBones.LeftHand);
        var lfore = an.GetBoneTransform(HumanBodyBones.LeftLowerArm);
        if (hand == null || fore == null) return null;
        var steel = Mat(KA.Hex("8a93a3"));
        var dark = Mat(KA.Hex("23272f"));
        var wood = Mat(KA.Hex("5b3b22"));
        // A tiered weapon glows in its tier colour with emission 1.5 + tier, so tier 2 gives 3.5;
        // untiered weapons use a fixed colour at 1.2.
        var blade = tw > 0 ? Mat(KA.Tier[tw], 1.5f + tw) : Mat(KA.Hex("cfe3ff"), 1.2f);
        steel.SetFloat("_Metallic", 0.85f);
        steel.SetFloat("_Smoothness", 0.7f);
        // Accent material: matches the blade when tiered, otherwise a separate colour at emission
        // 0.9.
        var cyan = tw > 0 ? blade : Mat(KA.Hex("b56bff"), 0.9f);
        switch (id)
        {
            // Adds a body piece on the hips instead of a hand weapon; the hand stays the launch
            // point in all outcomes.
            case "siska":
                var govde = an.GetBoneTransform(HumanBodyBones.Hips);
                if (govde == null) return hand;
                var gobek = Lunapark.Koy("sumogovde", govde, Vector3.zero, 0f, 1f);
                if (gobek == null) return hand;
                gobek.AddComponent<SumoGovde>().Kur(govde, m);
                return hand;

            case "siska_sihirbaz":
                // The transform returned by ElSilah is both the parent of the placed item and the
                // launch point.
                var eldeKart = ElSilah.Kur("EldekiKart", m, hand, fore, false, new Vector3(0f, 0.02f, 0.09f));
                var kart = Lunapark.Koy("kart", eldeKart, Vector3.zero, 0f, 1.5f);
                if (kart != null)
                    kart.transform.localRotation = Quaternion.Euler(70f, 20f, 0f);
                return eldeKart;

            case "siska_basketbolcu":
                var eldeTop = ElSilah.Kur("EldekiTop", m, hand, fore, false, new Vector3(0f, -0.02f, 0.2f));
                Lunapark.Koy("baskettopu", eldeTop, new Vector3(0f, -0.2f, 0f), 0f, 0.85f);
                return eldeTop;

            case "siska_palyaco":
                var cekicEl = ElSilah.Kur("Cekic", m, hand, fore, false, Vector3.zero);
                var cekic = Lunapark.Koy("cekic", cekicEl, new Vector3(0f, -0.2f, -0.14f), 0f, 0.95f);
                if (cekic == null) return cekicEl;
                cekic.transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
                var cekicUcu = new GameObject("CekicUcu").transform;
                cekicUcu.SetParent(cekic.transform, false);
                cekicUcu.localPosition = new Vector3(0f, 1f, 0f);
                // The launch point is an empty child one unit up the hammer's local axis, so it
                // follows the hammer's scale and tilt.
                return cekicUcu;

            case "yardim_jonglor":
                var lobutEl = ElSilah.KurEl("EldekiLobut", m, hand, fore, new Vector3(0f, 0, 0.07f));
                var lobut = Lunapark.Koy("lobut", lobutEl, Vector3.zero, 0f, 1.1f);
                if (lobut != null)
                {
                    lobut.transform.localRotation = Quaternion.Euler(-15f, 0, 0);
                    lobut.transform.localPosition = new Vector3(0f, -0.06f, 0f);
                }
                return lobutEl;

            case "yardim_sihirbaz":
                var asaEl = ElSilah.KurEl("Asa", m, hand, fore, new Vector3(0f, 0, 0.06f));
                var asa = Lunapark.Koy("asa", asaEl, Vector3.zero, 0f, 1.15f);
                if (asa == null) return asaEl;
                asa.transform.localRotation = Quaternion.Euler(20f, 0, 0);
                asa.transform.localPosition = new Vector3(0f, -0.05f, 0f);
                var asaUcu = new GameObject("AsaUcu").transform;
                asaUcu.SetParent(asa.transform, false);
                asaUcu.localPosition = new Vector3(0f, 0.36f, 0f);
                // Each component is added only if absent, so these case blocks do not stack
                // duplicates on the same objects.
                if (an != null && asa.GetComponent<SilahKacin>() == null)
                    asa.AddComponent<SilahKacin>().Kur(an, asaUcu, 0f, 0.3f);
                if (an != null && an.GetComponent<PozSinir>() == null)
                {
                    var pk = an.gameObject.AddComponent<PozSinir>();
                    pk.Kur(an, 26f, 16f, 0f);
                    pk.basMax = 20f;
                }
                // A tip 0.36 up the staff is both the launch point and the reference handed to
                // SilahKacin.
                return asaUcu;

            case "yardim_palyaco":
                var cekicSag = ElSilah.KurEl("Cekic", m, hand, fore, Vector3.zero);
                var cekicP = Lunapark.Koy("cekic", cekicSag, new Vector3(0f, -0.05f, 0f), 0f, 0.5f);
                if (cekicP == null) return cekicSag;
                cekicP.transform.localRotation = Quaternion.Euler(-8f, 0, -35f);
                var cekicPUcu = new GameObject("CekicUcu").transform;
                cekicPUcu.SetParent(cekicP.transform, false);
                cekicPUcu.localPosition = new Vector3(0f, 1f, 0f);
                if (an != null && an.GetComponent<PozSinir>() == null)
                {
                    var pk = an.gameObject.AddComponent<PozSinir>();
                    // Unlike the other PozSinir setups, zaferDahil is also set here.
                    pk.Kur(an, 45f, 26f, 0.5f, 70f);
                    pk.zaferDahil = true;
                }
                if (cekicP.GetComponent<CekicDurus>() == null)
                    cekicP.AddComponent<CekicDurus>().Kur(an, cekicPUcu);
                return cekicPUcu;

            case "yardim_gucluadam":
                var dambilEl = ElSilah.KurEl("Dambil", m, hand, fore, new Vector3(0f, 0, 0.08f));
                var dambilG = Lunapark.Koy("dambil", dambilEl, Vector3.zero, 0f, 1f);
                if (dambilG != null)
                    dambilG.transform.localRotation = Quaternion.Euler(0, 0, 90);
                if (an != null && an.GetComponent<PozSinir>() == null)
                    an.gameObject.AddComponent<PozSinir>().Kur(an, 38f, 22f, 0.52f, 55f);
                return dambilEl;

            case "yardim_akrobat":
                var cemberEl = ElSilah.KurEl("EldekiCember", m, hand, fore, new Vector3(0f, 0, 0.06f));
                var cemberSt = Lunapark.Koy("cember", cemberEl, Vector3.zero, 0f, 0.78f);
                if (cemberSt != null)
                    cemberSt.transform.localRotation = Quaternion.LookRotation(Vector3.right, Vector3.forward);
                if (cemberSt != null && an != null && cemberSt.GetComponent<SilahKacin>() == null)
                {
                    // Kaçınma yarıçapı: çemberin görünür sınırının en büyük yarı boyu.
                    float r = 0.3f;
                    var crend = cemberSt.GetComponentInChildren<Renderer>();
                    // Bounds extents are half-sizes in world space, so r is the largest half-size;
                    // 0.3 is kept if no renderer is found.
                    if (crend != null) { var b = crend.bounds; r = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z)); }
                    cemberSt.AddComponent<SilahKacin>().Kur(an, null, r, 0.37f);
                }
                return cemberEl;

            case "atmaca":
                // Elinde uzun tüfek.
                var tufek = ElSilah.Kur("Tufek", m, hand, fore, true, new Vector3(0f, 0.03f, 0.05f));
                Parca(PrimitiveType.Cube, tufek, new Vector3(0, 0, 0.18f), new Vector3(0.07f, 0.11f, 0.62f), dark); // gövde
                Parca(PrimitiveType.Cube, tufek, new Vector3(0, -0.09f, -0.02f), new Vector3(0.05f, 0.14f, 0.07f), dark); // tutamak
                Parca(PrimitiveType.Cube, tufek, new Vector3(0, -0.03f, -0.2f), new Vector3(0.06f, 0.1f, 0.22f), dark); // dip
                Parca(PrimitiveType.Cylinder, tufek, new Vector3(0, 0.085f, 0.2f), new Vector3(0.045f, 0.1f, 0.045f), steel, new Vector3(90, 0, 0)); // namlu
                Parca(PrimitiveType.Cube, tufek, new Vector3(0.038f, 0, 0.22f), new Vector3(0.01f, 0.03f, 0.5f), blade); // parlak kenarlar
                Parca(PrimitiveType.Cube, tufek, new Vector3(-0.038f, 0, 0.22f), new Vector3(0.01f, 0.03f, 0.5f), blade);
                // All rifle parts are built in world sizes through Parca; the muzzle end at z 0.56
                // is the launch point.
                return Parca(PrimitiveType.Cylinder, tufek, new Vector3(0, 0.01f, 0.56f), new Vector3(0.035f, 0.08f, 0.035f), steel, new Vector3(90, 0, 0)).transform; // namlu ağzı

            case "volt":
                // İki elde birer bıçak; ilk kurulan bıçak fırlatma noktasıdır.
                Transform vuranV = null;
                // Because hand and fore were checked non-null above, the right-hand entry is never
                // skipped, so vuranV is the right blade; the left blade is skipped if its bones
                // are missing.
                foreach (var k in new (Transform s, Transform f, string n)[] { (hand, fore, "BicakSag"), (lhand, lfore, "BicakSol") })
                {
                    if (k.s == null || k.f == null) continue;
                    var bic = ElSilah.Kur(k.n, m, k.s, k.f, false, new Vector3(0f, 0, 0.06f));
                    Parca(PrimitiveType.Cube, bic, new Vector3(0, 0, 0f), new Vector3(0.03f, 0.03f, 0.1f), dark); // sap
                    Parca(PrimitiveType.Cube, bic, new Vector3(0, 0, 0.055f), new Vector3(0.08f, 0.018f, 0.022f), steel); // hilt
                    var gbic = Parca(PrimitiveType.Cube, bic, new Vector3(0, 0, 0.2f), new Vector3(0.008f, 0.04f, 0.28f), steel); // bıçak
                    Parca(PrimitiveType.Cube, bic, new Vector3(0, 0.021f, 0.2f), new Vector3(0.009f, 0.006f, 0.27f), cyan); // parlak sırt
                    if (vuranV == null) vuranV = gbic.transform;
                }
                return vuranV;

            case "demir":
                var demirCekic = ElSilah.Kur("Cekic", m, hand, fore, false, new Vector3(0f, 0, -0.1f));
                // Unity's cylinder is 2 units tall, so y 0.55 gives a 1.1-unit handle rotated onto
                // Z, running from about -0.2 to 0.9 where the head sits.
                Parca(PrimitiveType.Cylinder, demirCekic, new Vector3(0, 0, 0.35f), new Vector3(0.05f, 0.55f, 0.05f), wood, new Vector3(90, 0, 0));
                Parca(PrimitiveType.Cube, demirCekic, new Vector3(0, 0, 0.9f), new Vector3(0.36f, 0.22f, 0.22f), steel);
                Parca(PrimitiveType.Cube, demirCekic, new Vector3(0, 0, 0.9f), new Vector3(0.38f, 0.06f, 0.24f), blade);
                return demirCekic;

            case "kaplan":
                // With a tier above 0, a glowing sphere of 0.13 world units is added to each
                // existing hand, and the right hand remains the launch point.
                if (tw <= 0) return hand; // parçasız Kaplan kendi yumruğunu kullanır
                foreach (var modelEli in new[] { hand, lhand })
                    if (modelEli != null) Parca(PrimitiveType.Sphere, modelEli, Vector3.zero, Vector3.one * 0.13f, blade);
                return hand;

            // Ids without a case get no weapon; the caller keeps the hand as launch point.
            default:
                return null;
        }
    }

    /// <summary>Prosedürel parça: ebeveynin dünya ölçeği bölünür, parça verilen gerçek boyutta kalır.</summary>
    static GameObject Parca(PrimitiveType tip, Transform p, Vector3 pos, Vector3 olcek, Material mat, Vector3 rot = default)
    {
        var g = GameObject.CreatePrimitive(tip);
        Object.Destroy(g.GetComponent<Collider>());
        g.transform.SetParent(p, false);
        g.transform.localPosition = pos;
        g.transform.localRotation = Quaternion.Euler(rot);
        // Only size is compensated. For example, a parent at world scale 1.19 with olcek 0.13 gets
        // a local scale of about 0.109. Position is still in the parent's scaled local space, and
        // rotation is unchanged.
        var s = p.lossyScale;
        g.transform.localScale = new Vector3(olcek.x / s.x, olcek.y / s.y, olcek.z / s.z);
        g.GetComponent<Renderer>().sharedMaterial = mat;
        return g;
    }

    // --- Birim görünümü: maske dokusu + referans değerleri (Resources/Maske/<model>_ref) ---
    private static readonly Dictionary<string, Texture2D> maskeler = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Six reference values per model, filled even when the mask texture is missing.
    /// </summary>
    private static readonly Dictionary<string, float[]> maskeRef = new Dictionary<string, float[]>();

    /// <summary>Modelin maske dokusunu ve varsa _ref dosyasındaki referans değerlerini yükler.</summary>
    public static bool GorunumVar(string model)
    {
        // Both dictionaries are filled on the first call for a model, so later calls only look up
        // the cached mask, even when it is null.
        if (!maskeler.TryGetValue(model, out var mask))
        {
            mask = Resources.Load<Texture2D>("Maske/" + model);
            maskeler[model] = mask;
            var refDosya = Resources.Load<TextAsset>("Maske/" + model + "_ref");
            // Six values in pairs, split on any whitespace: [0,1] feed _TenRef, [2,3] _SacRef and
            // [4,5] _KiyRef. A missing file, a shorter list or a value that doesn't parse keeps
            // these defaults for those slots.
            var refler = new float[] { 0.9f, 0.6f, 0.25f, 0.55f, 0.78f, 0.95f };
            if (refDosya != null)
            {
                // A null separator array splits on any whitespace, so values may be on one line or
                // several.
                string[] degerler = refDosya.text.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < refler.Length && i < degerler.Length; i++)
                    if (float.TryParse(degerler[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v)) refler[i] = v;
            }
            maskeRef[model] = refler;
        }
        return mask != null;
    }

    /// <summary>Karakterin kullandığı model adı: prefab'ı olan model alanı, yoksa karakter kimliği.</summary>
    public static string ModelAdi(CharDef ch)
        => !string.IsNullOrEmpty(ch.model) && Prefab(ch.model) != null ? ch.model : ch.id;

    /// <summary>
    /// Applies mask recolouring and body proportions, but only to models that have a mask texture.
    /// </summary>
    static void GorunumUygula(GameObject go, string model, Gorunum g, float tabanOlcek)
    {
        // Without a mask the whole method is skipped, so the body scale below is not applied
        // either.
        if (!GorunumVar(model)) return;
        var eff = maskeRef[model];
        var tenR = Gorunum.TenRenk[g.ten];
        var sacR = Gorunum.SacRenk[g.sac];
        var kiyR = Gorunum.KiyafetRenk[g.kiyafet];
        // Alfa 0: o bölgenin rengi değiştirilmez.
        tenR.a = g.ten > 0 ? 1f : 0f; sacR.a = g.sac > 0 ? 1f : 0f; kiyR.a = g.kiyafet > 0 ? 1f : 0f;
        // Index 0 everywhere means no recolouring; the body scale is still applied.
        if (g.ten > 0 || g.sac > 0 || g.kiyafet > 0)
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                // Renderer.material gives this renderer its own material instance, so one
                // fighter's colours do not change another's.
                var m = r.material;
                if (!m.HasProperty("_MaskeMap")) continue;
                // The mask is non-null here because GorunumVar returned true.
                m.SetTexture("_MaskeMap", maskeler[model]);
                m.SetColor("_Ten", tenR); m.SetColor("_Sac", sacR); m.SetColor("_Kiyafet", kiyR);
                m.SetVector("_TenRef", new Vector4(eff[0], eff[1], 0, 0));
                m.SetVector("_SacRef", new Vector4(eff[2], eff[3], 0, 0));
                m.SetVector("_KiyRef", new Vector4(eff[4], eff[5], 0, 0));
            }
        var vol = Gorunum.VucutOlcek[g.vucut];
        // Width and depth share vol.x while height uses vol.y. For example, base 1.188 with vol
        // (1.1, 0.95) gives (1.307, 1.129, 1.307).
        go.transform.localScale = new Vector3(tabanOlcek * vol.x, tabanOlcek * vol.y, tabanOlcek * vol.x);
    }

    /// <summary>
    /// A default Gorunum has every index at 0, so no recolouring happens.
    /// </summary>
    public static Rig BuildFighter(Transform root, CharDef ch, int lw, int lo)
        => BuildFighter(root, ch, lw, lo, default);

    /// <summary>
    /// Tier indexes come from the weapon and outfit levels through KA.TierOf. The prefab path
    /// returns early; otherwise the procedural body below is built.
    /// </summary>
    public static Rig BuildFighter(Transform root, CharDef ch, int lw, int lo, Gorunum gor)
    {
        var R = new Rig();
        int tw = KA.TierOf(lw), to = KA.TierOf(lo);
        var model = Pivot(root, "Model", Vector3.zero);
        R.model = model;
        // Gerçek 3D karakter varsa önce model alanıyla, sonra kimlikle bulunur.
        string modelAdi = string.IsNullOrEmpty(ch.model) ? null : ch.model;
        GameObject realPf = modelAdi != null ? Prefab(modelAdi) : null;
        if (realPf == null) realPf = Prefab(ch.id);
        // The procedural body is built only when neither the model name nor the id has a prefab.
        if (realPf != null) return RealFighter(R, model, realPf, ch, lw, lo, gor);

        var mCol = Mat(ch.col);
        var mDark = Mat(Dark(ch.col, 0.55f));
        var mSkin = Mat(KA.Hex("f1c9a5"));
        var mBoot = Mat(KA.Hex("2a2f3a"));
        var mSteel = Mat(KA.Hex("5a6474"));
        var mTier = tw > 0 ? Mat(KA.Tier[tw], 1.5f + tw) : Mat(KA.Hex("cfd6e2"));
        var mArmor = to > 0 ? Mat(KA.Tier[to], 1.2f + to * 0.8f) : mDark;

        // Leg pivots sit at hip height 0.62; each leg cube is centred 0.31 below, so it spans from
        // the pivot down to y = 0.
        R.legR = Pivot(model, "LegR", new Vector3(0.16f, 0.62f, 0));
        R.legL = Pivot(model, "LegL", new Vector3(-0.16f, 0.62f, 0));
        Prim(PrimitiveType.Cube, R.legR, new Vector3(0, -0.31f, 0), new Vector3(0.2f, 0.62f, 0.24f), mBoot);
        Prim(PrimitiveType.Cube, R.legL, new Vector3(0, -0.31f, 0), new Vector3(0.2f, 0.62f, 0.24f), mBoot);

        // Parts without a pivot are parented straight to the model and do not swing.
        Prim(PrimitiveType.Capsule, model, new Vector3(0, 1.08f, 0), new Vector3(0.62f, 0.46f, 0.44f), mCol); // body
        Prim(PrimitiveType.Cube, model, new Vector3(0, 0.72f, 0), new Vector3(0.5f, 0.1f, 0.36f), mArmor); // belt

        // Shoulder pads scale with the armor tier.
        float pad = 0.2f + to * 0.03f;
        // Pads grow by 0.03 per armour tier: tier 3 gives 0.29.
        Prim(PrimitiveType.Sphere, model, new Vector3(0.36f, 1.4f, 0), Vector3.one * pad, mArmor);
        Prim(PrimitiveType.Sphere, model, new Vector3(-0.36f, 1.4f, 0), Vector3.one * pad, mArmor);
        // The plate height grows with tier: tier 2 gives 0.91 and tier 3 gives 0.99.
        if (to >= 2) // plate for heavier gear
            Prim(PrimitiveType.Cube, model, new Vector3(0, 1f, -0.27f), new Vector3(0.5f, 0.75f + to * 0.08f, 0.05f), Mat(KA.Tier[to], 0.8f));
        if (to >= 1)
        {
            Prim(PrimitiveType.Cube, model, new Vector3(0, 1.12f, 0.22f), new Vector3(0.22f, 0.22f, 0.04f), mArmor);
        }

        Prim(PrimitiveType.Sphere, model, new Vector3(0, 1.72f, 0), Vector3.one * 0.4f, mSkin); // head
        Prim(PrimitiveType.Sphere, model, new Vector3(0, 1.8f, -0.04f), new Vector3(0.42f, 0.3f, 0.42f), Mat(ch.hair)); // hair
        if (ch.id == "demir") // helmet
            Prim(PrimitiveType.Sphere, model, new Vector3(0, 1.78f, -0.01f), new Vector3(0.47f, 0.4f, 0.47f), Mat(KA.Hex("7d8696")));

        R.armR = Pivot(model, "ArmR", new Vector3(0.4f, 1.38f, 0));
        R.armL = Pivot(model, "ArmL", new Vector3(-0.4f, 1.38f, 0));
        // Capsules are 2 units tall at scale 1, so y 0.3 gives a 0.6 arm reaching from about the
        // shoulder to 0.58 below it.
        Prim(PrimitiveType.Capsule, R.armR, new Vector3(0, -0.28f, 0), new Vector3(0.17f, 0.3f, 0.17f), mDark);
        Prim(PrimitiveType.Capsule, R.armL, new Vector3(0, -0.28f, 0), new Vector3(0.17f, 0.3f, 0.17f), mDark);

        GameObject fist;
        if (ch.id == "kaplan") // big-glove fists
        {
            // Each character sets its own rest and hit angles for the right arm pivot; alt and
            // both are set only for some characters.
            R.rest = -65; R.hit = -105; R.alt = true;
            fist = Prim(PrimitiveType.Sphere, R.armR, new Vector3(0, -0.6f, 0), Vector3.one * 0.34f, tw > 0 ? mTier : mSteel);
            Prim(PrimitiveType.Sphere, R.armL, new Vector3(0, -0.6f, 0), Vector3.one * 0.34f, tw > 0 ? mTier : mSteel);
        }
        else if (ch.id == "atmaca")
        {
            R.rest = -85; R.hit = -95; R.both = true;
            Prim(PrimitiveType.Cube, R.armR, new Vector3(-0.14f, -0.7f, 0.02f), new Vector3(0.1f, 0.95f, 0.14f), Mat(KA.Hex("2b313d"))); // namlu
            Prim(PrimitiveType.Cube, R.armR, new Vector3(-0.14f, -0.8f, -0.06f), new Vector3(0.04f, 0.6f, 0.03f), mTier); // parlak kenar
            fist = Prim(PrimitiveType.Sphere, R.armR, new Vector3(-0.14f, -1.2f, 0.02f), Vector3.one * 0.13f, mTier); // atışın çıktığı uç
        }
        else if (ch.id == "volt")
        {
            R.rest = -40; R.hit = -110; R.both = true;
            fist = Prim(PrimitiveType.Cube, R.armR, new Vector3(0, -0.95f, 0), new Vector3(0.05f, 0.75f, 0.1f), mTier);
            Prim(PrimitiveType.Cube, R.armL, new Vector3(0, -0.95f, 0), new Vector3(0.05f, 0.75f, 0.1f), mTier);
        }
        else
        {
            R.rest = -25; R.hit = -125;
            // The bat is a visible item: tiered steel head, wooden handle.
            Prim(PrimitiveType.Cube, R.armR, new Vector3(0, -1.05f, 0), new Vector3(0.08f, 1f, 0.08f), Mat(KA.Hex("6b4a2a")));
            // The handle runs from 0.55 to 1.55 below the shoulder, and the head centred at its
            // end becomes the launch point.
            fist = Prim(PrimitiveType.Cube, R.armR, new Vector3(0, -1.55f, 0), new Vector3(0.34f, 0.32f, 0.5f), tw > 0 ? mTier : mSteel);
        }
        R.weaponTip = fist.transform; // bullet launches from the hand/fist

        TierGlow(model, Mathf.Max(tw, to));
        return R;
    }

    // --- Zombie: horde + bosses (pink glow) ---
    static float ZombiBoy(string id)
    {
        // Target heights; the boss uses "boss" whatever its own id, and unlisted ids get 1.8.
        switch (id)
        {
            case "runner": return 1.75f;
            case "brute": return 2.3f;
            case "spitter": return 1.75f;
            case "dev": return 3f;
            case "boss": return 4.6f;
            default: return 1.8f;
        }
    }

    /// <summary>Gerçek 3D zombi: animasyonlu model instantiate edilir; animasyonlar prefab'daki
    /// AnimatorController'dan gelir.</summary>
    static Rig RealZombie(Rig rig, Transform m, GameObject pf, ZDef z, bool boss)
    {
        // Unlike the fighter path, height is applied to the model pivot and the instance keeps a
        // fixed scale.
        var go = UnityEngine.Object.Instantiate(pf, m, false);
        go.name = pf.name;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        float boy = ZombiBoy(boss ? "boss" : z.id);
        // Relative to a 1.8 base: a brute gets about 1.278 and the boss about 2.556.
        rig.scale = boy / 1.8f;
        m.localScale = Vector3.one * rig.scale;
        // A constant factor of about 1.059 on the instance, independent of zombie type.
        go.transform.localScale = Vector3.one * (0.9f / 0.85f);

        var anZ = go.GetComponentInChildren<Animator>();
        rig.anim = anZ;
        if (anZ != null)
        {
            anZ.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            // Runners play at 1.15 and the boss at 0.85; others get a random speed in [0.85, 1.1].
            anZ.speed = z.id == "runner" ? 1.15f : (boss ? 0.85f : Random.Range(0.85f, 1.1f));
            // Advancing the animator by a random 0–1 seconds puts each spawned zombie at a
            // different point in its animation.
            anZ.Update(Random.value);
        }
        var tip = anZ != null && anZ.isHuman ? anZ.GetBoneTransform(HumanBodyBones.RightHand) : null;
        rig.weaponTip = tip != null ? tip : go.transform;

        if (anZ != null && anZ.isHuman) go.AddComponent<DarbeTepki>().Kur(anZ);

        foreach (var r in go.GetComponentsInChildren<Renderer>())
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            var smr = r as SkinnedMeshRenderer;
            if (smr != null && smr.rootBone != null)
            {
                var local = smr.rootBone.lossyScale;
                // Uses the same box rule as SinirDuzelt: boy 1.8 gives a 4.32-unit world box. It
                // is computed after m's scale was set above, so the division uses the final scale.
                float half = 2.4f * boy;
                smr.localBounds = new Bounds(Vector3.zero, new Vector3(half / Mathf.Abs(local.x), half / Mathf.Abs(local.y), half / Mathf.Abs(local.z)));
                smr.updateWhenOffscreen = false;
            }
            else if (smr != null) smr.updateWhenOffscreen = true;
        }
        return rig;
    }

    /// <summary>
    /// Same prefab-first approach as BuildFighter, but a missing boss prefab goes straight to the
    /// procedural body.
    /// </summary>
    public static Rig BuildZombie(Transform root, ZDef z, bool boss)
    {
        var R = new Rig();
        var model = Pivot(root, "Model", Vector3.zero);
        R.model = model;

        // Gerçek 3D zombi varsa önce onu kullan; bulunmazsa (boss hariç) yürüyen zombiye düşülür.
        string zombProf = boss ? "boss" : (z.id == "runner" ? "walker" : z.id);
        // Runners share the walker prefab and only differ in animation speed; a regular zombie
        // with no prefab of its own falls back to the walker.
        GameObject zombPf = Prefab("zombi_" + zombProf);
        if (zombPf == null && !boss) zombPf = Prefab("zombi_walker");
        if (zombPf != null) return RealZombie(R, model, zombPf, z, boss);

        R.scale = z.r / 0.5f; // zombie collider r=0.5 → these body parts fit the collider
        // Example: collider radius 0.6 gives a scale of 1.2 for the whole procedural body.
        model.localScale = Vector3.one * R.scale;

        var dark = Mat(Dark(z.col, 0.7f));
        var col = Mat(z.col);
        var rot = Mat(KA.Hex("3a3f38"));
        // Emission 4 makes the eyes the brightest part; the boss gets a different eye colour.
        var eye = Mat(boss ? KA.Hex("ffe14a") : KA.Hex("ff3b3b"), 4f);

        R.legR = Pivot(model, "LegR", new Vector3(0.16f, 0.62f, 0));
        R.legL = Pivot(model, "LegL", new Vector3(-0.16f, 0.62f, 0));
        Prim(PrimitiveType.Cube, R.legR, new Vector3(0, -0.31f, 0), new Vector3(0.2f, 0.62f, 0.24f), rot);
        Prim(PrimitiveType.Cube, R.legL, new Vector3(0, -0.31f, 0), new Vector3(0.2f, 0.62f, 0.24f), rot);
        Prim(PrimitiveType.Capsule, model, new Vector3(0, 1.05f, 0.04f), new Vector3(0.6f, 0.46f, 0.42f), dark); // hunched
        Prim(PrimitiveType.Sphere, model, new Vector3(0, 1.66f, 0.1f), Vector3.one * 0.42f, col); // head
        Prim(PrimitiveType.Sphere, model, new Vector3(0.09f, 1.7f, 0.29f), Vector3.one * 0.08f, eye); // glowing eyes
        Prim(PrimitiveType.Sphere, model, new Vector3(-0.09f, 1.7f, 0.29f), Vector3.one * 0.08f, eye);

        R.armR = Pivot(model, "ArmR", new Vector3(0.38f, 1.36f, 0));
        R.armL = Pivot(model, "ArmL", new Vector3(-0.38f, 1.36f, 0));
        Prim(PrimitiveType.Capsule, R.armR, new Vector3(0, -0.3f, 0), new Vector3(0.15f, 0.32f, 0.15f), col);
        Prim(PrimitiveType.Capsule, R.armL, new Vector3(0, -0.3f, 0), new Vector3(0.15f, 0.32f, 0.15f), col);
        R.rest = -80; R.hit = -125; R.both = true;
        // The procedural zombie launches from its right arm pivot itself.
        R.weaponTip = R.armR;

        if (boss)
        {
            // Spikes along the back + a glow light.
            var spike = Mat(KA.Hex("ff3da0"), 2.5f);
            // Five spikes from x = -0.2 to 0.2 along the back: the centre one sits at y 1.45 and
            // each step outward is 0.06 lower.
            for (int i = -2; i <= 2; i++)
                Prim(PrimitiveType.Cube, model, new Vector3(i * 0.1f, 1.2f + Mathf.Abs(i) * -0.06f + 0.25f, -0.26f), new Vector3(0.07f, 0.5f, 0.07f), spike);
            var glowGo = new GameObject("Glow");
            glowGo.transform.SetParent(model, false);
            glowGo.transform.localPosition = new Vector3(0, 1.3f, 0);
            var gl = glowGo.AddComponent<Light>();
            gl.type = LightType.Point; gl.color = KA.Hex("ff3da0");
            // A much stronger, wider light than TierGlow gives fighters.
            gl.range = 9f; gl.intensity = 8f; gl.shadows = LightShadows.None;
        }
        return R;
    }

}

/*
 * Builds a small town out of prefabs and textures loaded from Resources under "Sehir/". It can
 * build either the full play map (Kur) or a small menu diorama (MenuArkaplan). Both entry points
 * first set the shared static parent kok and obstacle list engeller, which every placement helper
 * (Koy, Cephe, Lamba, Varil, BariyerSirasi) reads, so those helpers must run only after one of
 * them has set these. Obstacles are flat boxes (x0..x1, z0..z1) with a top height h, taken from
 * combined renderer bounds or given by hand. Barrel-fire lights collect in Atesler, and Canlandir
 * animates them each frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hazır sokak/kasaba parçaları. Tüm modeller Resources/Sehir altında.
/// Bu sınıf onları oyun dünyasına dizer, çarpışma kutuları üretir ve gece ışıkları koyar.
/// </summary>
public static class Sehir
{
    /// <summary>
    /// Keyed by model name. A failed load is stored as null, so later calls return null straight
    /// from the cache and do not retry the load.
    /// </summary>
    static readonly Dictionary<string, GameObject> onbellek = new Dictionary<string, GameObject>();

    static GameObject Model(string ad)
    {
        if (!onbellek.TryGetValue(ad, out GameObject go))
        {
            go = Resources.Load<GameObject>("Sehir/" + ad);
            onbellek[ad] = go;
        }
        return go;
    }

    /// <summary>Asset'ler içe aktarıldı mı?</summary>
    public static bool Hazir()
    {
        // Goes through Model, so the two building prefabs it checks are also cached for later
        // placement.
        return Model("bina_dukkan") != null && Model("bina_tugla") != null
            && Resources.Load<Texture2D>("Sehir/Doku/yol_renk") != null;
    }

    /// <summary>
    /// Cached across calls. The first lookup prefers "KA/Toon" and falls back to the URP Lit
    /// shader.
    /// </summary>
    static Shader lit;

    /// <summary>Çizgi ve kenar parlaması kapalı, dünya metreli dokulu materyal.</summary>
    static Material Doku(string ad, Vector2 olcu, float metre, float parlak)
    {
        if (lit == null) lit = Shader.Find("KA/Toon");
        if (lit == null) lit = Shader.Find("Universal Render Pipeline/Lit");
        Material m = new Material(lit);
        // The outline, rim and saturation values are set only when the chosen shader has an
        // _Outline property.
        if (m.HasProperty("_Outline"))
        {
            m.SetFloat("_Outline", 0f);
            m.SetFloat("_Rim", 0f);
            m.SetFloat("_Doygunluk", 1.3f);
        }
        Texture2D renk = Resources.Load<Texture2D>("Sehir/Doku/" + ad + "_renk");
        Texture2D norm = Resources.Load<Texture2D>("Sehir/Doku/" + ad + "_normal");
        m.SetTexture("_BaseMap", renk);
        // Tiling is the surface size divided by metres per tile. Example: a 130 x 130 floor with
        // metre 2.6 repeats 50 x 50 times, so one texture tile covers 2.6 m at any floor size.
        m.SetTextureScale("_BaseMap", olcu / metre);
        // The normal map is optional. Without one the material keeps only the colour texture.
        if (norm != null) { m.SetTexture("_BumpMap", norm); m.EnableKeyword("_NORMALMAP"); m.SetFloat("_BumpScale", 1.2f); }
        m.SetFloat("_Smoothness", parlak);
        m.SetColor("_BaseColor", Color.white);
        return m;
    }

    /// <summary>Metreli, olabildiğince puruzsuz taban (kesintisiz kaldırım/asfalt).</summary>
    static void Zemin(string doku, float cx, float cz, float sx, float sz, float y, float metre, float parlak)
    {
        // The slab is 0.1 thick and centred 0.05 below y, so its top face sits exactly at y. Each
        // call builds its own material, because the tiling depends on this floor's size.
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(cx, y - 0.05f, cz), new Vector3(sx, 0.1f, sz),
            Doku(doku, new Vector2(sx, sz), metre, parlak));
    }

    /// <summary>
    /// Assigned by Kur or MenuArkaplan before any helper places objects under it or appends boxes
    /// to it.
    /// </summary>
    static Transform kok;
    static List<Obs> engeller;
    /// <summary>
    /// Holds only barrel-fire lights. Kur clears it, but MenuArkaplan adds to it without clearing.
    /// </summary>
    public static readonly List<Light> Atesler = new List<Light>();
    const float OnAci = 180f; // modelin ön cephesi -Z'ye bakar

    /// <summary>
    /// Returns null when the prefab cannot be loaded, so callers that move the result must check
    /// for null. kucult pulls every side of the obstacle box inward. For example, 0.15 turns a 2.0
    /// m wide box into 1.7 m.
    /// </summary>
    static GameObject Koy(string ad, float x, float z, float rotY, float olcek = 1f, bool engel = true, float kucult = 0f)
    {
        GameObject kaynak = Model(ad);
        if (kaynak == null) return null;
        GameObject go = Object.Instantiate(kaynak, kok);
        go.name = ad;
        go.transform.localPosition = new Vector3(x, 0f, z);
        go.transform.localRotation = Quaternion.Euler(0f, rotY, 0f);
        go.transform.localScale = Vector3.one * olcek;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = true;
        }
        if (engel) Engel(go, kucult);
        return go;
    }

    /// <summary>
    /// Merges all child renderer bounds in world space. With no renderers it returns a zero-size
    /// box at the object's world position.
    /// </summary>
    static Bounds Sinir(GameObject go)
    {
        Renderer[] rs = go.GetComponentsInChildren<Renderer>();
        Bounds b = rs.Length > 0 ? rs[0].bounds : new Bounds(go.transform.position, Vector3.zero);
        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
        return b;
    }

    /// <summary>
    /// Records only the footprint and the top y, so anything under that top is blocked across the
    /// whole footprint.
    /// </summary>
    static void Engel(GameObject go, float kucult)
    {
        Bounds b = Sinir(go);
        engeller.Add(new Obs
        {
            x0 = b.min.x + kucult,
            x1 = b.max.x - kucult,
            z0 = b.min.z + kucult,
            z1 = b.max.z - kucult,
            h = b.max.y,
        });
    }

    /// <summary>
    /// Bir cephede (binanın önü) binayı ÖN yüzü parçanın içine çekerek diz.
    /// kenar: Kuzey/Güney/Doğu/Batı, boyunca = cepheye dikey eksen.
    /// </summary>
    static void Cephe(string ad, char kenar, float boyunca, float olcek)
    {
        // The street-side edge, 40.6 m from the centre on each axis.
        const float cephe = 40.6f; // parça kenarı (yolun öte tarafı)
        // 'K' maps to 0, 'G' to 180, 'D' to 90 and 'B' to 270 degrees. The extra 180 below turns
        // the model around on top of that.
        float bakis = kenar == 'K' ? 0f : kenar == 'G' ? 180f : kenar == 'D' ? 90f : 270f;
        // Placed without an obstacle because the object moves next; the box is added only after
        // the move.
        GameObject go = Koy(ad, 0f, 0f, bakis + 180f, olcek, false, 0f);
        if (go == null) return;
        Bounds b = Sinir(go);
        Vector3 p = go.transform.localPosition;
        if (kenar == 'K' || kenar == 'G')
        {
            // Bounds are measured after rotation and scale, so this puts the visual centre, not
            // the pivot, on boyunca. Example: if the centre sits 1.2 m right of the pivot, the
            // pivot goes to boyunca - 1.2.
            p.x = boyunca - (b.center.x - p.x);
            // For 'K' the near face b.min.z ends up at +40.6. For 'G' the far face b.max.z ends up
            // at -40.6, so the building always starts at the edge and extends outward.
            p.z += (kenar == 'K' ? cephe : -cephe) - (kenar == 'K' ? b.min.z : b.max.z);
        }
        else
        {
            p.z = boyunca - (b.center.z - p.z);
            p.x += (kenar == 'D' ? cephe : -cephe) - (kenar == 'D' ? b.min.x : b.max.x);
        }
        go.transform.localPosition = p;
        // Added after the final move so the box matches where the building actually stands.
        Engel(go, 0f);
    }

    static Material direk, lambaCam;

    /// <summary>Üstte sarı ışık yayan sokak lambası.</summary>
    static void Lamba(float x, float z, float yon)
    {
        // Both materials are created once and shared by every lamp.
        if (direk == null)
        {
            direk = Models.Mat(KA.Hex("1d2128"));
            lambaCam = Models.Mat(new Color(1f, 0.78f, 0.45f), 4f);
        }
        // The arm and glass are built along local +Z, so yon sets the direction the light hangs
        // out over.
        Transform t = new GameObject("Lamba").transform;
        t.SetParent(kok, false);
        t.localPosition = new Vector3(x, 0f, z);
        t.localRotation = Quaternion.Euler(0f, yon, 0f);
        Models.Prim(PrimitiveType.Cylinder, t, new Vector3(0f, 2.9f, 0f), new Vector3(0.16f, 2.9f, 0.16f), direk);
        Models.Prim(PrimitiveType.Cube, t, new Vector3(0f, 5.75f, 0.55f), new Vector3(0.12f, 0.1f, 1.2f), direk);
        Models.Prim(PrimitiveType.Cube, t, new Vector3(0f, 5.66f, 1.1f), new Vector3(0.38f, 0.1f, 0.55f), lambaCam);
        GameObject isikGo = new GameObject("Isik");
        isikGo.transform.SetParent(t, false);
        isikGo.transform.localPosition = new Vector3(0f, 5.4f, 1.1f);
        Light l = isikGo.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = new Color(1f, 0.7f, 0.42f);
        l.intensity = 9f;
        l.range = 17f;
        l.shadows = LightShadows.None;
        // The box covers only the 0.5 m pole square, not the rotated arm.
        engeller.Add(new Obs { x0 = x - 0.25f, x1 = x + 0.25f, z0 = z - 0.25f, z1 = z + 0.25f, h = 5.8f });
    }

    /// <summary>Varil ateşi: turuncu alev ışığı (titrer).</summary>
    static void Varil(float x, float z)
    {
        Transform t = new GameObject("VarilAtesi").transform;
        t.SetParent(kok, false);
        t.localPosition = new Vector3(x, 0f, z);
        Models.Prim(PrimitiveType.Cylinder, t, new Vector3(0f, 0.45f, 0f), new Vector3(0.62f, 0.45f, 0.62f), Models.Mat(KA.Hex("5a2e1c")));
        Models.Prim(PrimitiveType.Cylinder, t, new Vector3(0f, 0.91f, 0f), new Vector3(0.5f, 0.02f, 0.5f), Models.Mat(new Color(1f, 0.45f, 0.1f), 6f));
        GameObject isikGo = new GameObject("Ates");
        isikGo.transform.SetParent(t, false);
        isikGo.transform.localPosition = new Vector3(0f, 1.4f, 0f);
        Light l = isikGo.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = new Color(1f, 0.5f, 0.18f);
        l.intensity = 6f;
        l.range = 9f;
        l.shadows = LightShadows.None;
        // Only barrel lights join Atesler, so lamp lights keep a steady intensity.
        Atesler.Add(l);
        engeller.Add(new Obs { x0 = x - 0.4f, x1 = x + 0.4f, z0 = z - 0.4f, z1 = z + 0.4f, h = 1f });
    }

    /// <summary>Ateşler titrer, zaman zaman kıvılcım saçar (parçacık çoklanmasın diye seyrek).</summary>
    public static void Canlandir(float t, float dt)
    {
        // Perlin noise stays roughly in 0..1, so intensity swings between about 5 and 8.5. The row
        // offset i * 3.1 keeps the fires from flickering in step.
        for (int i = 0; i < Atesler.Count; i++)
        {
            Light l = Atesler[i];
            // Skips lights whose objects were destroyed after being listed.
            if (l == null) continue;
            l.intensity = 5f + Mathf.PerlinNoise(t * 7f, i * 3.1f) * 3.5f;
            // The chance per frame is dt * 10, which gives about ten sparks per second per fire.
            // At dt = 0.016 that is a 16% chance each frame.
            if (Fx.I != null && Random.value < dt * 10f)
            {
                Fx.I.Spark(l.transform.position + new Vector3(Random.Range(-0.25f, 0.25f), -0.4f, Random.Range(-0.25f, 0.25f)),
                    new Color(1f, Random.Range(0.35f, 0.7f), 0.1f));
            }
        }
    }

    /// <summary>Kırmızı-beyaz yol bariyeri (tek parça).</summary>
    static void Bariyer(float x, float z, float rotY)
    {
        Transform t = new GameObject("Bariyer").transform;
        t.SetParent(kok, false);
        t.localPosition = new Vector3(x, 0f, z);
        t.localRotation = Quaternion.Euler(0f, rotY, 0f);
        // Every barrier creates three new materials.
        Material gri = Models.Mat(KA.Hex("8d8f93"));
        Material kirmizi = Models.Mat(KA.Hex("b3261e"));
        Material beyaz = Models.Mat(KA.Hex("e8e8e8"));
        Models.Prim(PrimitiveType.Cube, t, new Vector3(0f, 0.30f, 0f), new Vector3(2.4f, 0.6f, 0.62f), gri);
        Models.Prim(PrimitiveType.Cube, t, new Vector3(0f, 0.80f, 0f), new Vector3(2.4f, 0.4f, 0.36f), gri);
        for (int i = 0; i < 4; i++)
        {
            // Four 0.3 m stripes at x = -0.9, -0.3, 0.3 and 0.9 alternate red and white. They are
            // 0.37 deep against the 0.36 rail, so they sit just proud of it.
            Models.Prim(PrimitiveType.Cube, t, new Vector3(-0.9f + i * 0.6f, 0.80f, 0f), new Vector3(0.3f, 0.38f, 0.37f),
                i % 2 == 0 ? kirmizi : beyaz);
        }
    }

    /// <summary>Boyunca dizili bariyer şeridi; istenirse engel olarak da ekler.</summary>
    static void BariyerSirasi(float cx, float cz, float uzunluk, bool xBoyunca, bool engel)
    {
        // At least one barrier is placed. Example: 7.5 m gives round(3.0) = 3 barriers, and 4.6 m
        // gives round(1.84) = 2.
        int n = Mathf.Max(1, Mathf.RoundToInt(uzunluk / 2.5f));
        for (int i = 0; i < n; i++)
        {
            // Centres each barrier in its equal slot. For 7.5 m with n = 3 the offsets are -2.5, 0
            // and 2.5.
            float o = -uzunluk / 2f + (i + 0.5f) * uzunluk / n;
            if (xBoyunca) Bariyer(cx + o, cz, 0f);
            else Bariyer(cx, cz + o, 90f);
        }
        if (engel)
        {
            // A single box covers the whole row: the full length along the row and 0.7 m across
            // it, 1.05 m high.
            float dx = xBoyunca ? uzunluk / 2f : 0.35f;
            float dz = xBoyunca ? 0.35f : uzunluk / 2f;
            engeller.Add(new Obs { x0 = cx - dx, x1 = cx + dx, z0 = cz - dz, z1 = cz + dz, h = 1.05f });
        }
    }

    /// <summary>
    /// Menü arkaplanı: kasaba parçasını KAMERANIN SOLUNDAKİ (başlık/kartlar sağda
    /// kalıyor) küçük bir dioramaya indirip, önü kameraya dönük olarak çizer.
    /// </summary>
    public static void MenuArkaplan(Transform parent, float sx)
    {
        // The globals are saved here and restored at the end, so a map already built keeps its
        // parent and obstacle list. The Varil call below still appends to Atesler.
        Transform eskiKok = kok;
        List<Obs> eskiObs = engeller;
        kok = parent;
        engeller = new List<Obs>(); // diorama çarpışma istemez, listeyi boşa yaz
        // Building fronts line up on z = 22.
        const float oz = 22f;

        // Kaldırım ve yol
        Zemin("kaldirim", sx, 2f, 40f, 26f, 0f, 2.2f, 0.25f);
        // The road sits 0.02 below the pavement top. Where the two slabs overlap (z 12 to 15), the
        // pavement shows.
        Zemin("yol", sx, 17f, 60f, 10f, -0.02f, 6f, 0.35f);

        // Binalar: ön cephe kameraya çevrili
        float[] xs = { sx - 15f, sx - 3f, sx + 9f };
        string[] adlar = { "bina_tugla", "bina_dukkan", "bina_eski" };
        float[] olcekler = { 0.93f, 1.5f, 1.0f };
        for (int i = 0; i < 3; i++)
        {
            // Uses the same centring as Cephe: the bounds centre goes to xs[i] and the near face
            // b.min.z to oz.
            GameObject go = Koy(adlar[i], 0f, 0f, OnAci, olcekler[i], false, 0f);
            if (go == null) continue;
            Bounds b = Sinir(go);
            Vector3 p = go.transform.localPosition;
            p.x = xs[i] - (b.center.x - p.x);
            p.z += oz - b.min.z;
            go.transform.localPosition = p;
        }

        // Ön plan: birkaç araba + sokak eşyası.
        Koy("araba_taksi", sx + 6.5f, 13f, 75f, 1f, false, 0f);
        Koy("araba_punto", sx - 9f, 15.5f, -100f, 1f, false, 0f);
        Koy("cop", sx + 3.6f, 4.5f, 20f, 1f, false, 0f);
        Koy("bank", sx - 4.6f, 3.5f, 180f, 1f, false, 0f);

        // Gece ışığı: lambalar ve varil ateşi.
        Lamba(sx - 5.5f, 7f, 90f);
        Lamba(sx + 14f, 11f, 180f);
        Varil(sx + 4.4f, 1.6f);

        kok = eskiKok;
        engeller = eskiObs;
    }

    /// <summary>Oyun haritasını kasaba asset'leriyle kurar; engelleri obs listesine ekler.</summary>
    public static void Kur(Transform parent, List<Obs> obs)
    {
        // obs is appended to and never cleared, so the caller decides whether old boxes remain.
        kok = parent;
        engeller = obs;
        Atesler.Clear();
        const float h = 40f; // yolların kenardaki uçları

        // ---- Zemin: kaldırım ve kesişen iki yol
        Zemin("kaldirim", 0f, 0f, 130f, 130f, 0f, 2.6f, 0.2f);
        // The two roads sit slightly above the pavement at different heights, so the horizontal
        // road is on top where they cross.
        Zemin("yol", 0f, 0f, 10.4f, 130f, 0.012f, 4.5f, 0.32f);
        Zemin("yol", 0f, 0f, 130f, 11.4f, 0.014f, 4.5f, 0.32f);

        // Yol çizgileri ve kenar şeritleri için materyaller
        Material cizgi = Models.Mat(KA.Hex("d9d4c4"));
        Material sari = Models.Mat(KA.Hex("d9a520"));
        Material celik = Models.Mat(KA.Hex("7b7d82"));
        // k runs from -63 toward 63 in 3.5 m steps. Dashes with |k| <= 7 are skipped to keep the
        // crossing clear.
        for (float k = -63f; k < 64f; k += 3.5f)
        {
            if (Mathf.Abs(k) <= 7f) continue;
            // Şerit işaretleri
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, 0.03f, k), new Vector3(0.16f, 0.02f, 1.8f), cizgi);
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(k, 0.03f, 0f), new Vector3(1.8f, 0.02f, 0.16f), cizgi);
        }
        // Kavşak çevresindeki yaya geçitleri
        for (int i = 0; i < 8; i++)
        {
            // o runs from -4.2 to 4.2. On the x = ±7 crossings it is scaled by 1.1, so the stripes
            // span the wider horizontal road (11.4 m against 10.4 m).
            float o = -4.2f + i * 1.2f;
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(o, 0.032f, 7.3f), new Vector3(0.62f, 0.02f, 2.2f), cizgi);
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(o, 0.032f, -7.3f), new Vector3(0.62f, 0.02f, 2.2f), cizgi);
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(7f, 0.032f, o * 1.1f), new Vector3(2.2f, 0.02f, 0.62f), cizgi);
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(-7f, 0.032f, o * 1.1f), new Vector3(2.2f, 0.02f, 0.62f), cizgi);
        }

        // Yol kenarı çelik şeritleri
        foreach (float sx in new float[] { -1f, 1f })
            for (int j = 0; j < 2; j++)
            {
                float s = j == 0 ? 1f : -1f;
                // Strips run along the road edges (x = ±5.25 and z = ±5.75). Each is 59.5 m long
                // and centred at 35.75, so it spans from 6 to 65.5 out from the crossing.
                Models.Prim(PrimitiveType.Cube, kok, new Vector3(sx * 5.25f, 0.07f, s * 35.75f), new Vector3(0.25f, 0.14f, 59.5f), celik);
                Models.Prim(PrimitiveType.Cube, kok, new Vector3(s * 35.25f, 0.07f, sx * 5.75f), new Vector3(59.5f, 0.14f, 0.25f), celik);
            }
        // Kırmızı/mavi başlangıç çizgileri
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, 0.035f, -18f), new Vector3(50f, 0.02f, 0.18f), Models.Mat(new Color(1f, 0.25f, 0.2f), 2f));
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, 0.035f, 18f), new Vector3(50f, 0.02f, 0.18f), Models.Mat(new Color(0.25f, 0.55f, 1f), 2f));

        // ---- 4 cephe: tuğla binalar, dükkânlar ve evler
        Cephe("bina_tugla", 'K', -15.3f, 0.93f);
        Cephe("bina_dukkan", 'K', 9.6f, 1.5f);
        Cephe("bina_dukkan", 'K', 17.8f, 1.5f);
        Cephe("bina_dukkan", 'K', 26f, 1.5f);
        Cephe("bina_dukkan", 'G', -9.6f, 1.5f);
        Cephe("bina_dukkan", 'G', -17.8f, 1.5f);
        Cephe("bina_dukkan", 'G', -26f, 1.5f);
        Cephe("bina_tugla", 'G', 15.3f, 0.93f);
        Cephe("bina_ev", 'D', 15.6f, 1.0f);
        Cephe("bina_tugla", 'D', -15.3f, 0.93f);
        Cephe("bina_tugla", 'B', 15.3f, 0.93f);
        Cephe("bina_ev", 'B', -15.6f, 1.0f);
        // Köşe binaları
        Koy("bina_eski", -22f, h + 1f, 270f, 1f, false, 0f);
        // 450 and 360 degrees give the same headings as 90 and 0.
        Koy("bina_eski", 22f, -h - 1f, 450f, 1f, false, 0f);
        Koy("bina_eski", h + 1f, 22f, 180f, 1f, false, 0f);
        Koy("bina_eski", -h - 1f, -22f, 360f, 1f, false, 0f);
        Koy("bina_kose", 52f, 52f, 0f, 1f, false, 0f);
        Koy("bina_kose", -52f, -52f, 180f, 1f, false, 0f);

        // ---- Dükkân tenteleri
        foreach (float tx in new float[] { 9.6f, 17.8f })
            Koy("tente", tx, h - 0.2f, 0f, 1.4f, false, 0f);
        foreach (float tx in new float[] { -9.6f, -17.8f })
            Koy("tente", tx, -h + 0.2f, 180f, 1.4f, false, 0f);

        // ---- Yol uçlarında kırmızı-beyaz bariyerler (temassız görsel)
        BariyerSirasi(-2.9f, h + 2.2f, 4.6f, true, false);
        BariyerSirasi(-2.9f, -h - 2.2f, 4.6f, true, false);
        BariyerSirasi(h + 2.2f, 3.2f, 4.6f, false, false);
        BariyerSirasi(-h - 2.2f, 3.2f, 4.6f, false, false);

        // Yol uçlarında park etmiş arabalar (temassız)
        Koy("araba_taksi", 2.6f, h + 7f, 160f, 1f, false, 0f);
        Koy("araba_mercedes", -2.2f, -h - 8f, 20f, 1f, false, 0f);
        Koy("araba_punto", h + 8f, -2f, 75f, 1f, false, 0f);
        Koy("araba_taksi", -h - 7.5f, -2.5f, 290f, 1f, false, 0f);

        // Yoldaki arabalar: duran engeller (çarpışma kutusu biraz küçültülmüş)
        Koy("araba_taksi", 0.8f, 0.4f, 90f, 1f, true, 0.15f);
        Koy("araba_punto", -20.5f, 1.4f, 0f, 1f, true, 0.15f);
        Koy("araba_mercedes", 20.5f, -1.4f, 180f, 1f, true, 0.15f);
        Koy("araba_punto", -3.3f, 13.5f, 180f, 1f, true, 0.15f);
        Koy("araba_mercedes", 3.3f, -13.5f, 0f, 1f, true, 0.15f);
        Koy("araba_taksi", 13.5f, 3.6f, 270f, 1f, true, 0.15f);
        Koy("araba_punto", -13.5f, -3.6f, 90f, 1f, true, 0.15f);

        // Başlangıç çizgileri önünde engel olan bariyerler
        BariyerSirasi(0f, 18.5f, 7.5f, true, true);
        BariyerSirasi(0f, -18.5f, 7.5f, true, true);

        // ---- Dört köşede ağaç, bank, çöp kutusu ve varil ateşi
        foreach (int sx in new[] { -1, 1 })
            foreach (int sz in new[] { -1, 1 })
            {
                // The four corners lie at (±14, ±13.5). The sign pair (sx, sz) mirrors each offset
                // outward.
                float bx = sx * 14f, bz = sz * 13.5f;
                // A full-size agac is used where sx * sz > 0, the (+,+) and (-,-) corners. The
                // other two corners get agac2 at 0.55 scale.
                Koy(sx * sz > 0 ? "agac" : "agac2", bx + sx * 1.5f, bz + sz * 2.5f,
                    Random.Range(0f, 360f), sx * sz > 0 ? 1f : 0.55f, false, 0f);
                // The tree gets a fixed 0.9 m square box by hand instead of a box from its model
                // bounds.
                engeller.Add(new Obs { x0 = bx + sx * 1.5f - 0.45f, x1 = bx + sx * 1.5f + 0.45f, z0 = bz + sz * 2.5f - 0.45f, z1 = bz + sz * 2.5f + 0.45f, h = 6f });
                Koy("bank", bx - sx * 2.5f, bz + sz * 4.2f, sz > 0 ? 0f : 180f, 1f, true, 0f);
                Koy("cop", bx + sx * 4.6f, bz - sz * 1.5f, 0f, 1f, true, 0f);
                Varil(bx - sx * 3f, bz - sz * 2.2f);
            }
        // Sokak lambaları
        Lamba(6.4f, 6.9f, 225f);
        Lamba(-6.4f, 6.9f, 135f);
        Lamba(6.4f, -6.9f, 315f);
        Lamba(-6.4f, -6.9f, 45f);
        Lamba(-15f, h - 1.2f, 180f);
        Lamba(15f, -h + 1.2f, 0f);
        Lamba(h - 1.2f, -15f, 270f);
        Lamba(-h + 1.2f, 15f, 90f);
    }
}

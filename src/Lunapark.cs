 /*
  * Builds a night-time amusement park under one parent transform, using Resources prefabs and
  * Unity primitives, and then animates it each frame. Kur must run first. It resets and fills the
  * static lists that Canlandir and KapiNoktasi read later: gate entry points, wheel and carousel
  * transforms, cabins, balloons, bulbs and visitors. It also appends axis-aligned obstacle boxes
  * to the caller's list through Engel. Every prefab goes through Koy, which loads it via the Model
  * cache and rewrites each material with Cevir, parsing colour, the _isik value and the texture
  * name from the material name. Aydinlat is independent and sets the night light, ambient colours
  * and fog.
  */
 using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;

/// <summary>
/// Lunapark sahnesi: zemin, yollar, çit, kapılar, oyuncaklar, stantlar, ampuller,
/// ışıklar ve gökyüzü; oyun zamanında da canlandırma.
/// </summary>
public static class Lunapark
{
    /// <summary>
    /// Returns false with both outputs zero until Kur has filled kapilar. yn is the entry vector
    /// turned 90° in the XZ plane, so the random offset runs across the gate opening. For the north
    /// gate, g = (0,0,H-2.2) gives yn = (1,0,0), so x varies within ±2.6 and z stays fixed.
    /// </summary>
    public static bool KapiNoktasi(out float x, out float z)        // rastgele kapı girişi noktası
    {
        // Out parameters must be assigned before the early return.
        x = z = 0f;
        if (kapilar.Count == 0) return false;
        Vector3 g = kapilar[UnityEngine.Random.Range(0, kapilar.Count)], yn = new Vector3(g.z, 0f, -g.x).normalized;   // kapı boyunca eksen
        Vector3 h = g + yn * UnityEngine.Random.Range(-2.6f, 2.6f);              // genişlik: kapıya sığacak az kayma
        x = h.x; z = h.z;
        return true;
    }
    /// <summary>
    /// kok is the parent of everything Kur creates, and engeller is the caller's obstacle list.
    /// onbellek also stores null results, so a missing prefab is looked up in Resources only once.
    /// </summary>
    static Transform kok;
    static List<Obs> engeller;
    static readonly Dictionary<string, GameObject> onbellek = new Dictionary<string, GameObject>();

    // canlandırma referansları
    static Transform cark, doner;
    /// <summary>
    /// Replaced in Kur by the thinnest axis of the wheel mesh. If the mesh cannot be read, it keeps
    /// its current value.
    /// </summary>
    static Vector3 carkEksen = Vector3.forward;
    /// <summary>
    /// Parallel to kabinler: each cabin's world rotation captured at build time, which Canlandir
    /// writes back every frame.
    /// </summary>
    static readonly List<Transform> kabinler = new List<Transform>();
    static readonly List<Quaternion> kabinDonus = new List<Quaternion>();
    /// <summary>
    /// balonFaz holds one phase per balloon at the same index.
    /// </summary>
    static readonly List<Transform> balonlar = new List<Transform>();
    static readonly List<float> balonFaz = new List<float>();
    /// <summary>
    /// One point per gate, 2.5 m inside the gate toward the park centre.
    /// </summary>
    static readonly List<Vector3> kapilar = new List<Vector3>();    // kapı girişleri

    // Ampuller
    static readonly List<Transform> ampuller = new List<Transform>();
    /// <summary>
    /// Base scales of the bulbs, index-aligned with ampuller. Canlandir rebuilds the list whenever
    /// the two counts differ.
    /// </summary>
    static readonly List<Vector3> ampulOlcek = new List<Vector3>();
    /// <summary>
    /// Hex colours assigned in turn to successive bulbs.
    /// </summary>
    static readonly string[] Ampul = { "ffd866", "ff6a5a", "6ad0ff", "9dff7a", "ff8ad0" };
    /// <summary>
    /// ampulFaz cycles 0, 1, 2 and picks which third of the bulbs is enlarged. ampulT counts down
    /// to the next step.
    /// </summary>
    static int ampulFaz;
    static float ampulT;

    // Havai fişek
    static float fisekT = 12f;
    /// <summary>
    /// Fireworks pick a colour at random from this palette. fisekT starts at 12, so the first burst
    /// comes after roughly 12 s of play.
    /// </summary>
    static readonly Color[] FisekRenk = { new Color(1f, .35f, .45f), new Color(1f, .85f, .25f), new Color(.35f, .85f, 1f), new Color(.6f, 1f, .45f), new Color(.85f, .5f, 1f) };

    // Doku malzemeleri
    static readonly Dictionary<string, Material> dokuMat = new Dictionary<string, Material>();

    /// <summary>L_RRGGBB_isikNN_dokuAD adlı malzemeleri çözer: doku adı varsa
    /// Resources/Lunapark/Doku/AD.png + AD_n.png yüklenir, yoksa düz renk kullanılır.
    /// eski renk kodu verilmişse yeni renge çevrilir.</summary>
    static Material Cevir(Material m, string eski, string yeni)
    {
        // A null material becomes magenta, which makes the gap easy to spot.
        if (m == null) return Models.Mat(Color.magenta, 0f);
        string ad = m.name;
        // Names without the "L_" prefix, or too short to hold six hex characters, keep their own
        // colour with a zero second argument.
        if (!ad.StartsWith("L_") || ad.Length < 8) return Models.Mat(m.color, 0f);         // eski/üçüncü taraf malzeme: renk kalır
        // For example, "L_d8221c_isik15_dokumetal" gives kod "d8221c". The digits "15" then give p
        // = 1.5, and the texture name is "metal".
        string kod = ad.Substring(2, 6);
        float p = 0f;
        int ix = ad.IndexOf("_isik");
        if (ix > 0)
        {
            int v = 0;
            // Reads consecutive digits after "_isik" as a decimal number. With no digits, p stays
            // 0.
            for (int k = ix + 5; k < ad.Length && Char.IsDigit(ad[k]); k++) v = v * 10 + (ad[k] - '0');
            p = v / 10f;
        }
        // The theme swap happens before the cache key is built, so a recoloured material gets its
        // own cache entry.
        if (eski != null && kod == eski) kod = yeni;                                        // tema rengi
        int dx = ad.IndexOf("_doku");
        if (dx < 0) return Models.Mat(KA.Hex(kod), p);
        string d = ad.Substring(dx + 5);
        // Trims suffixes such as ".001" or "_x" from the texture name. A name that starts with one
        // of these characters is left untouched.
        int son = d.IndexOfAny(new[] { ' ', '.', '_' });
        if (son > 0) d = d.Substring(0, son);
        // The key combines colour, the _isik value and the texture name, so identical combinations
        // share one material across all instances.
        string anahtar = kod + "|" + p + "|" + d;
        // The mat != null check also catches a cached material that Unity has since destroyed.
        if (dokuMat.TryGetValue(anahtar, out Material mat) && mat != null) return mat;
        // Copies the Models.Mat result, so setting textures below changes only this cached copy.
        mat = new Material(Models.Mat(KA.Hex(kod), p)) { name = "L_" + anahtar };
        // Both textures are optional. Without them the material stays plain colour, and the normal
        // map is looked up under the texture name plus "_n".
        Texture2D drenk = Resources.Load<Texture2D>("Lunapark/Doku/" + d), dn = Resources.Load<Texture2D>("Lunapark/Doku/" + d + "_n");
        if (drenk != null && mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", drenk);
        if (dn != null && mat.HasProperty("_BumpMap")) { mat.SetTexture("_BumpMap", dn); mat.SetFloat("_BumpScale", .8f); }
        // Shaders without _Parlak skip this step. "metal" gets stronger and tighter highlights
        // than every other texture.
        if (mat.HasProperty("_Parlak"))
        {
            mat.SetFloat("_Parlak", d == "metal" ? .35f : .12f);                            // madeni doku parlar
            mat.SetFloat("_Sert", d == "metal" ? 60f : 30f);                                // diğerleri daha donuk
        }
        dokuMat[anahtar] = mat;
        return mat;
    }

    /// <summary>KA/Toon zemin malzemesi; kaldırım dokusu + normal haritası varsa eklenir.</summary>
    static Material Zemin(Color c, float tekrar)
    {
        // tekrar sets tiling on both axes. The 260 m ground with 65 repeats once per 4 m, and the
        // plaza's (2H+2)/4 keeps the same 4 m tile.
        Material m = new Material(Shader.Find("KA/Toon"));
        m.SetColor("_BaseColor", c);
        Texture2D tex = Resources.Load<Texture2D>("Zemin/kaldirim"), nor = Resources.Load<Texture2D>("Zemin/kaldirim_n");
        if (tex != null) { m.SetTexture("_BaseMap", tex); m.SetTextureScale("_BaseMap", new Vector2(tekrar, tekrar)); }
        if (nor != null) { m.SetTexture("_BumpMap", nor); m.SetFloat("_BumpScale", .9f); }
        // Highlight and rim values are fixed for every surface made here.
        m.SetFloat("_Parlak", .28f); m.SetFloat("_Sert", 90f); m.SetFloat("_Rim", 0f);
        return m;
    }

    /// <summary>
    /// Adds a shadowless point light under kok. Intensity and range are scaled from the given
    /// values, so guc 9 and menzil 13 give intensity 21.6 and range 16.9.
    /// </summary>
    static void Isik(Vector3 p, Color c, float guc, float menzil)
    {
        Light l = new GameObject("LunaIsik").AddComponent<Light>();
        l.transform.SetParent(kok, false);
        l.transform.localPosition = p;
        l.type = LightType.Point;
        l.color = c; l.intensity = guc * 2.4f; l.range = menzil * 1.3f; l.shadows = LightShadows.None;
    }

    /// <summary>
    /// Places a stall and records its footprint. Within 1° of 90 or 270 degrees the half extents
    /// swap, so yaw 270 gives hx 1.2 and hz 2.2.
    /// </summary>
    static void Stant(float x, float z, float yaw)
    {
        Koy("stant", kok, new Vector3(x, 0f, z), yaw);
        bool dik = Mathf.Abs(Mathf.DeltaAngle(yaw, 90f)) < 1f || Mathf.Abs(Mathf.DeltaAngle(yaw, 270f)) < 1f;
        Engel(x, z, dik ? 1.2f : 2.2f, dik ? 2.2f : 1.2f, 3f);
    }

    /// <summary>Gece aydınlatması: soğuk ay ışığı, mor/mavi ortam ışığı ve sis.</summary>
    public static void Aydinlat(Light ay, Camera cam)
    {
        // The moon light is cool-tinted and angled from above.
        ay.color = new Color(0.80f, 0.84f, 1.00f);
        ay.intensity = 0.85f;
        ay.transform.rotation = Quaternion.Euler(50f, -150f, 0f);
        // Trilight uses separate sky, equator and ground colours for ambient light.
        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(0.46f, 0.50f, 0.78f);
        RenderSettings.ambientEquatorColor = new Color(0.52f, 0.46f, 0.64f);
        RenderSettings.ambientGroundColor = new Color(0.30f, 0.27f, 0.36f);
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0.035f, 0.045f, 0.13f);          // derin gece
        RenderSettings.fog = true; RenderSettings.fogMode = FogMode.Linear;  // gökyüzüyle bütünleşsin
        // The fog colour matches the camera's solid background, so distant objects fade into the
        // sky. Fog runs linearly from 55 m to 620 m.
        RenderSettings.fogColor = cam.backgroundColor;
        RenderSettings.fogStartDistance = 55f; RenderSettings.fogEndDistance = 620f;
    }

    /// <summary>Lunaparkı kurar: zemin, yollar, çit, kapılar, oyuncaklar, ampuller, ışıklar ve gökyüzü.</summary>
    public static void Kur(Transform parent, List<Obs> obs)
    {
        // Resets state from any earlier build, so calling Kur again does not animate destroyed or
        // stale objects.
        kok = parent;
        engeller = obs;
        cark = null;
        doner = null;
        kabinler.Clear(); kabinDonus.Clear();
        balonlar.Clear(); balonFaz.Clear();
        ampuller.Clear(); ampulOlcek.Clear();
        // KA.Half is the half-width of the fenced area. The fence, gates, roads and visitor loop
        // are all derived from it.
        float H = KA.Half;                                                      // alanın yarı genişliği

        // zemin, yollar ve merkez meydan
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, -0.52f, 0f), new Vector3(260f, 1f, 260f), Zemin(KA.Hex("2c2c38"), 65f));
        // Unit-high cubes centred at -0.5 and -0.52 put the plaza top at 0 and the outer ground 2
        // cm lower, so the two top faces do not overlap.
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, -0.5f, 0f), new Vector3(H * 2f + 2f, 1f, H * 2f + 2f), Zemin(KA.Hex("77747c"), (H * 2f + 2f) / 4f));
        Material yol = Zemin(KA.Hex("5c5866"), 2f);
        Material sari = Models.Mat(KA.Hex("f0b818"), 0f);
        Material kirmizi = Models.Mat(KA.Hex("d8221c"), 0f);
        Material beyaz = Models.Mat(KA.Hex("f4f1ea"), 0f);
        // The flat layers below rise by a few millimetres each, so every later disk draws over the
        // one under it.
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, 0.006f, 0f), new Vector3(7f, 0.012f, H * 2f), yol);
        Models.Prim(PrimitiveType.Cube, kok, new Vector3(0f, 0.007f, 0f), new Vector3(H * 2f, 0.012f, 7f), yol);
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.008f, 0f), new Vector3(17f, 0.006f, 17f), yol);
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.012f, 0f), new Vector3(11.4f, 0.006f, 11.4f), sari);
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.016f, 0f), new Vector3(10.8f, 0.006f, 10.8f), Models.Mat(KA.Hex("2b3052"), 0f));
        // Twelve stripes, 30° apart at radius 3.6 m, alternate red and white. A yaw of -a turns
        // each stripe's long local X axis outward along its ray.
        for (int i = 0; i < 12; i++)                                            // merkezde kırmızı-beyaz ışınlar
        {
            float a = i * Mathf.PI / 6f;
            Models.Prim(PrimitiveType.Cube, kok, new Vector3(Mathf.Cos(a) * 3.6f, 0.02f, Mathf.Sin(a) * 3.6f), new Vector3(2.6f, 0.01f, 0.5f), i % 2 == 0 ? kirmizi : beyaz)
                .transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
        }
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.024f, 0f), new Vector3(2.6f, 0.006f, 2.6f), sari);
        // Two coloured disks mark the north–south road at z = ±21.
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.01f, -21f), new Vector3(9f, 0.006f, 9f), Models.Mat(KA.Hex("5a2030"), 0f));
        Models.Prim(PrimitiveType.Cylinder, kok, new Vector3(0f, 0.01f, 21f), new Vector3(9f, 0.006f, 9f), Models.Mat(KA.Hex("203a6a"), 0f));

        // çit (kapı boşlukları hariç)
        kapilar.Clear();
        // Fence segments are spaced 4 m apart from -H+2 to H-2. The 0.01 tolerance keeps the last
        // segment despite float rounding.
        for (int k = 0; k < 4; k++)
            for (float s = -H + 2f; s <= H - 2f + 0.01f; s += 4f)
            {
                // Skips the segments nearest the middle of each side, leaving an opening for that
                // side's gate.
                if (Mathf.Abs(s) < 4f) continue;
                Vector3 p;
                switch (k)
                {
                    // Sides 0 and 1 run along X at z = ±(H+0.4) with yaw 0. Sides 2 and 3 run
                    // along Z with yaw 90.
                    case 0: p = new Vector3(s, 0f, H + 0.4f); break;
                    case 1: p = new Vector3(s, 0f, -H - 0.4f); break;
                    case 2: p = new Vector3(H + 0.4f, 0f, s); break;
                    default: p = new Vector3(-H - 0.4f, 0f, s); break;
                }
                Koy("cit", kok, p, k < 2 ? 0f : 90f);
            }

        // kapılar + gişeler
        float[,] kapi = { { 0f, H + 0.3f, 180f }, { 0f, -H - 0.3f, 0f }, { H + 0.3f, 0f, 270f }, { -H - 0.3f, 0f, 90f } };
        // Each gate sits on an axis just outside the fence, and its yaw is chosen per side.
        for (int k = 0; k < 4; k++)
        {
            Vector3 g = new Vector3(kapi[k, 0], 0f, kapi[k, 1]);
            Koy("kapi", kok, g, kapi[k, 2]);
            // ic points from the gate toward the centre, and yan lies across the opening. Posts,
            // entry point, booth and light are all placed in this frame.
            Vector3 ic = -g.normalized;
            Vector3 yan = new Vector3(ic.z, 0f, -ic.x);
            for (int y = -1; y <= 1; y += 2)                                    // kapı ayakları
            {
                // Two 2×2 m post boxes sit 4.3 m to either side, leaving the gate gap passable.
                Vector3 ayak = g + yan * (y * 4.3f);
                Engel(ayak.x, ayak.z, 1f, 1f, 7f);
            }
            kapilar.Add(g + ic * 2.5f);
            // The ticket booth goes 6 m inside and 7.5 m to one side, with yaw 0 for every gate.
            Vector3 gise = g + ic * 6f + yan * 7.5f;
            Koy("gise", kok, gise, 0f);
            Engel(gise.x, gise.z, 1f, 1f, 3.5f);
            Isik(g + ic * 2f + Vector3.up * 5f, new Color(1f, .82f, .55f), 9f, 13f);
        }

        // çadırlar ve atlıkarınca
        Koy("cadir", kok, new Vector3(-22f, 0f, 22f), 135f);
        Engel(-22f, 22f, 5.6f, 5.6f, 7f);
        Isik(new Vector3(-17f, 4f, 17f), new Color(1f, .7f, .45f), 10f, 14f);
        // If the carousel prefab is missing, doner stays null and no obstacle is added. The light
        // at 213 is still created.
        GameObject atli = Koy("atlikarinca", kok, new Vector3(22f, 0f, 22f), 0f);
        if (atli != null)
        {
            // transform.Find looks for a child named "doner" directly under the carousel root.
            doner = atli.transform.Find("doner");
            Engel(22f, 22f, 5.3f, 5.3f, 6f);
        }
        Isik(new Vector3(22f, 3.2f, 22f), new Color(1f, .6f, .85f), 12f, 13f);
        // This smaller tent is scaled to 0.85, so its obstacle box is also smaller.
        Koy("cadir", kok, new Vector3(-24f, 0f, -23f), 45f, 0.85f);
        Engel(-24f, -23f, 4.8f, 4.8f, 6f);

        // stantlar (bazıları tema rengine boyanır)
        float[,] stant = { { -8f, 15f, 90f }, { -8f, 27f, 90f }, { 8f, 20f, 270f }, { 8f, 31f, 270f }, { 8f, -16f, 270f }, { -8f, -28f, 90f }, { 16f, 8f, 180f }, { 28f, 8f, 180f }, { -18f, -8f, 0f }, { -30f, 8f, 180f }, { 30f, -8f, 0f } };
        // Index-aligned with the stant rows. A null entry keeps the prefab colours. Any other
        // entry swaps the prefab's d8221c materials for that colour through Cevir.
        string[] stantRenk = { null, "2468d8", "2a9a48", null, "8a44d8", "2468d8", null, "2a9a48", "8a44d8", null, "2468d8" };
        for (int i = 0; i < stant.GetLength(0); i++)
        {
            Koy("stant", kok, new Vector3(stant[i, 0], 0f, stant[i, 1]), stant[i, 2], 1f, stantRenk[i] != null ? "d8221c" : null, stantRenk[i]);
            // This uses the same axis swap as Stant, but with a larger 3×5 m footprint and a 4 m
            // height.
            bool dik = Mathf.Abs(Mathf.DeltaAngle(stant[i, 2], 90f)) < 1f || Mathf.Abs(Mathf.DeltaAngle(stant[i, 2], 270f)) < 1f;
            Engel(stant[i, 0], stant[i, 1], dik ? 1.5f : 2.5f, dik ? 2.5f : 1.5f, 4f);
        }

        // çarpışan arabalar
        string[] arabaRenk = { "d8221c", "2468d8", "f0b818", "2a9a48", "8a44d8", "ff8ad0", "6ad0ff" };
        // Columns are x, z and yaw. Each car swaps red for the arabaRenk entry at the same index.
        float[,] araba = { { 17f, -17f, 20f }, { 21f, -15f, 140f }, { 25f, -19f, 250f }, { 19f, -23f, 100f }, { 24f, -25f, 60f }, { 28f, -22f, 300f }, { 15f, -27f, 200f } };
        for (int i = 0; i < araba.GetLength(0); i++)
        {
            Koy("carpisan", kok, new Vector3(araba[i, 0], 0f, araba[i, 1]), araba[i, 2], 1f, "d8221c", arabaRenk[i]);
            Engel(araba[i, 0], araba[i, 1], 1.1f, 1.1f, 1.3f);
        }

        // pamuk şekerciler
        float[,] pamuk = { { 5.5f, -10f, 30f }, { -5.5f, 10f, 210f }, { 12f, 5.5f, 120f }, { -12f, -5.5f, 300f } };
        for (int i = 0; i < pamuk.GetLength(0); i++)
        {
            Koy("pamukseker", kok, new Vector3(pamuk[i, 0], 0f, pamuk[i, 1]), pamuk[i, 2]);
            Engel(pamuk[i, 0], pamuk[i, 1], 1f, 1f, 2.5f);
        }

        // sandık ve variller
        float[,] yuk = { { -14f, 34f }, { 34f, 14f }, { 33f, -33f }, { -33f, -14f }, { 14f, -34f }, { -34f, 33f }, { 12f, 14f }, { -13f, -14f } };
        // Even rows get a crate and odd rows a barrel. The i * 47° yaw varies their facing.
        for (int i = 0; i < yuk.GetLength(0); i++)
        {
            Koy(i % 2 == 0 ? "sandik" : "varil", kok, new Vector3(yuk[i, 0], 0f, yuk[i, 1]), i * 47f);
            Engel(yuk[i, 0], yuk[i, 1], 1.1f, 1.1f, 1.5f);
        }

        // banklar ve çöp kutuları
        for (int i = 0; i < 4; i++)
        {
            // Four benches at 45°, 135°, 225° and 315° on a 12.5 m circle. Atan2(-x, -z) is the
            // yaw whose forward points at the centre.
            float a = i * Mathf.PI * 0.5f + Mathf.PI / 4f;
            float r = 12.5f;
            float bx = Mathf.Cos(a) * r, bz = Mathf.Sin(a) * r;
            Koy("bank", kok, new Vector3(bx, 0f, bz), Mathf.Atan2(-bx, -bz) * Mathf.Rad2Deg);
            Engel(bx, bz, .9f, .9f, 1f);
            // Bins stand 13% further out on the same ray, at about 14.1 m.
            Koy("cop", kok, new Vector3(bx * 1.13f, 0f, bz * 1.13f), 0f);
            Engel(bx * 1.13f, bz * 1.13f, .35f, .35f, 1f);
        }

        // balonlar
        float[,] balon = { { 7f, -11.5f }, { -7f, 11.5f }, { 13.5f, 7f }, { -13.5f, -7f }, { 18f, 28f }, { -27f, 16f } };
        // Balloons are tracked only when their prefab loads, which keeps balonlar and balonFaz the
        // same length.
        for (int i = 0; i < balon.GetLength(0); i++)
        {
            GameObject b = Koy("balon", kok, new Vector3(balon[i, 0], 0f, balon[i, 1]), i * 60f);
            if (b != null)
            {
                balonlar.Add(b.transform);
                // Phase offsets of 1.3 rad make the balloons bob out of step.
                balonFaz.Add(i * 1.3f);
            }
        }

        // meydanı çevreleyen direkler
        Vector3[] tepe = new Vector3[8];
        // Eight poles on a 16.5 m circle, offset half a step (22.5°) from the axes so they clear
        // the roads. tepe records their tops at 4.85 m for the bulb strings.
        for (int i = 0; i < 8; i++)
        {
            float a = (i + 0.5f) * Mathf.PI * 2f / 8f;
            float dx = Mathf.Cos(a) * 16.5f, dz = Mathf.Sin(a) * 16.5f;
            Koy("direk", kok, new Vector3(dx, 0f, dz), Mathf.Atan2(-dx, -dz) * Mathf.Rad2Deg);
            Engel(dx, dz, .3f, .3f, 5f);
            tepe[i] = new Vector3(dx, 4.85f, dz);
            // Only even-numbered poles get a light, placed at 90% of the radius.
            if (i % 2 == 0) Isik(new Vector3(dx * .9f, 4.2f, dz * .9f), new Color(1f, .86f, .62f), 9f, 17f);
        }

        // yol kenarı direkleri
        for (int k = 0; k < 4; k++)
            for (float d = 22f; d < H - 6f; d += 9f)
                for (int y = -1; y <= 1; y += 2)
                {
                    Vector3 p;
                    switch (k)
                    {
                        case 0: p = new Vector3(y * 4.4f, 0f, d); break;
                        case 1: p = new Vector3(y * 4.4f, 0f, -d); break;
                        case 2: p = new Vector3(d, 0f, y * 4.4f); break;
                        default: p = new Vector3(-d, 0f, y * 4.4f); break;
                    }
                    Koy("direk", kok, p, k < 2 ? 90f : 0f);
                    Engel(p.x, p.z, .3f, .3f, 5f);
                    // Only the positive-side pole of each pair gets a light.
                    if (y > 0) Isik(p + Vector3.up * 4.3f, new Color(1f, .86f, .62f), 6f, 12f);
                }

        // ampul şeritleri
        int ai = 0;
        // Totals 104 bulbs: 8 strings of 10, plus 2 cross strings of 12. ai keeps counting across
        // strings, so the colour sequence continues unbroken.
        for (int i = 0; i < 8; i++)
        {
            // The modulo wraps pole 7's string back to pole 0.
            Vector3 a = tepe[i], b = tepe[(i + 1) % 8];
            // j runs 1–10 of 11 steps, so no bulb sits on a pole top.
            for (int j = 1; j < 11; j++)                                        // komşu direkler arası sarkan şerit
            {
                float f = j / 11f;
                Vector3 p = Vector3.Lerp(a, b, f);
                // 4f(1−f) peaks at 1 mid-span, giving a 0.9 m sag. At f = 1/11 the drop is about
                // 0.30 m.
                p.y -= 4f * f * (1f - f) * 0.9f;
                ampuller.Add(Models.Prim(PrimitiveType.Sphere, kok, p, Vector3.one * .17f, Models.Mat(KA.Hex(Ampul[ai++ % Ampul.Length]), 3.2f)).transform);
            }
            // Poles 0 and 2 only: 4 and 6 would draw the same two strings again.
            if (i % 2 == 0 && i < 4)
                for (int j = 1; j < 13; j++)                                    // karşı direğe çapraz şerit
                {
                    // Cross strings start 1.2 m above the tops and dip by up to 1.6 m. At f = 0.5
                    // the bulb sits at 4.85 + 1.2 − 1.6 = 4.45 m.
                    float f = j / 13f;
                    Vector3 p = Vector3.Lerp(a, tepe[(i + 4) % 8], f);
                    p.y += 1.2f - 4f * f * (1f - f) * 1.6f;
                    ampuller.Add(Models.Prim(PrimitiveType.Sphere, kok, p, Vector3.one * .15f, Models.Mat(KA.Hex(Ampul[ai++ % Ampul.Length]), 3.2f)).transform);
                }
        }
        Isik(new Vector3(0f, 6f, 0f), new Color(1f, .9f, .75f), 8f, 20f);
        // Visitors are built here only if ZiyaretciAcik was already true.
        ZiyaretciKur(H);

        // dönme dolap
        GameObject dolap = Koy("donmedolap", kok, new Vector3(6f, 0f, H + 22f), 0f, 1.6f);
        if (dolap != null)
        {
            cark = dolap.transform.Find("cark");
            if (cark != null)
            {
                MeshFilter mf = cark.GetComponent<MeshFilter>();
                // The thinnest bounds dimension is taken as the spin axis. For example, a size of
                // (20, 20, 2) selects forward.
                if (mf != null && mf.sharedMesh != null)                        // dönme ekseni = mesh'in en ince ekseni
                {
                    Vector3 b = mf.sharedMesh.bounds.size;
                    carkEksen = b.x < b.y && b.x < b.z ? Vector3.right : b.y < b.z ? Vector3.up : Vector3.forward;
                }
                // Only direct children whose names start with "kabin" count as cabins. Their world
                // rotation is captured after placement and scaling.
                foreach (Transform c in cark)
                    if (c.name.StartsWith("kabin"))
                    {
                        kabinler.Add(c);
                        kabinDonus.Add(c.rotation);
                    }
            }
            Isik(new Vector3(6f, 14f, H + 16f), new Color(.5f, .9f, 1f), 14f, 26f);
        }

        // çit dışı: hız trenleri, çadırlar, atlıkarınca, stant halkası
        Koy("hiztreni", kok, new Vector3(H + 22f, 0f, 4f), 90f, 1.5f);
        Koy("hiztreni", kok, new Vector3(-H - 22f, 0f, -6f), 270f, 1.4f);
        Koy("cadir", kok, new Vector3(-H - 14f, 0f, H + 10f), 150f, 1.1f);
        Koy("cadir", kok, new Vector3(H + 14f, 0f, -H - 10f), 330f, 1f);
        Koy("atlikarinca", kok, new Vector3(H + 16f, 0f, H + 14f), 0f, 1.1f);
        // Twelve stalls on a ring of radius H+9, offset 0.2 rad. Each is rotated 180° from the yaw
        // that faces the centre.
        for (int i = 0; i < 12; i++)
        {
            float a = i * Mathf.PI * 2f / 12f + 0.2f;
            Koy("stant", kok, new Vector3(Mathf.Cos(a) * (H + 9f), 0f, Mathf.Sin(a) * (H + 9f)), Mathf.Atan2(-Mathf.Cos(a), -Mathf.Sin(a)) * Mathf.Rad2Deg + 180f, 1.1f);
        }

        // ay ve yıldızlar
        Models.Prim(PrimitiveType.Sphere, kok, new Vector3(-90f, 120f, 190f), Vector3.one * 26f, Models.Mat(KA.Hex("fff4d0"), 2.2f));
        // A fixed seed gives the same star layout on every build.
        System.Random rnd = new System.Random(7);
        Material yildizBeyaz = Models.Mat(KA.Hex("ffffff"), 3f);
        Material yildizMavi = Models.Mat(KA.Hex("bcd4ff"), 3f);
        // Azimuth covers the full circle. Elevation runs 0.12–1.32 rad above the horizon on a 260
        // m dome, and size runs 0.7–2.0. Every third star is blue.
        for (int i = 0; i < 140; i++)                                           // 260 m'lik kubbe üzerinde
        {
            double az = rnd.NextDouble() * Math.PI * 2.0;
            double el = 0.12 + rnd.NextDouble() * 1.2;
            float R = 260f;
            Vector3 p = new Vector3((float)(Math.Cos(az) * Math.Cos(el)) * R, (float)Math.Sin(el) * R, (float)(Math.Sin(az) * Math.Cos(el)) * R);
            Models.Prim(PrimitiveType.Sphere, kok, p, Vector3.one * (float)(0.7 + rnd.NextDouble() * 1.3), i % 3 == 0 ? yildizMavi : yildizBeyaz);
        }
    }

    /// <summary>
    /// Loads a prefab from Resources/Lunapark by name once, caching the result even when it is
    /// null.
    /// </summary>
    public static GameObject Model(string ad)
    {
        if (!onbellek.TryGetValue(ad, out GameObject g))
        {
            g = Resources.Load<GameObject>("Lunapark/" + ad);
            onbellek[ad] = g;
        }
        return g;
    }

    /// <summary>
    /// True when the tent, wheel, fence and gate prefabs load. Other prefabs are not checked.
    /// </summary>
    public static bool Hazir()
    {
        return Model("cadir") != null && Model("donmedolap") != null && Model("cit") != null && Model("kapi") != null;
    }

    /// <summary>Model örneği yerleştirir. yDeg: oyun-uzayı döndürme, olcek: uniform.
    /// eski/yeni verilirse o renkteki malzemeler yeni renge taşınır (tema renkleri).</summary>
    public static GameObject Koy(string ad, Transform parent, Vector3 pos, float yDeg, float olcek = 1f, string eski = null, string yeni = null)
    {
        GameObject pref = Model(ad);
        // Callers must handle a null return when the prefab cannot be loaded.
        if (pref == null) return null;
        GameObject o = GameObject.Instantiate(pref, parent);
        o.name = ad;
        o.transform.localPosition = pos;
        // The yaw is applied on top of the prefab's own local rotation, so any authored tilt
        // survives.
        o.transform.localRotation = Quaternion.Euler(0f, yDeg, 0f) * o.transform.localRotation;
        // Multiplies the prefab's own scale rather than replacing it.
        o.transform.localScale *= olcek;
        foreach (Renderer r in o.GetComponentsInChildren<Renderer>())        // malzeme = doku/parlaklık/tema dönüşümü
        {
            Material[] sm = r.sharedMaterials;
            // The array is edited and reassigned as a whole, because changing elements of the
            // sharedMaterials copy alone does not update the renderer.
            for (int i = 0; i < sm.Length; i++) sm[i] = Cevir(sm[i], eski, yeni);
            r.sharedMaterials = sm;
        }
        return o;
    }

    /// <summary>
    /// Records an axis-aligned box from centre and half extents, and does nothing when no list was
    /// given. Engel(22,22,5.3,5.3,6) spans x 16.7–27.3 and z 16.7–27.3, with height 6.
    /// </summary>
    static void Engel(float x, float z, float hx, float hz, float h)
    {
        if (engeller != null) engeller.Add(new Obs { x0 = x - hx, x1 = x + hx, z0 = z - hz, z1 = z + hz, h = h });
    }

    /// <summary>Ziyaretçiler: meydan çevresinde dolaşan küçük kalabalık.</summary>
    public static bool ZiyaretciAcik = false;                   // varsayılan kapalı
    /// <summary>
    /// The number of visitors ZiyaretciKur creates.
    /// </summary>
    public const int ZiyaretciSayisi = 18;
    public static int OlcZiyaretciKare;                         // ziyaretçilerin güncellendiği kare sayısı
    /// <summary>
    /// These meshes and instancing materials are created on the first build with visitors on, and
    /// are kept for later builds.
    /// </summary>
    static Mesh zGovde, zBas;
    static Material[] zGovdeMat;
    static Material zBasMat;
    /// <summary>
    /// One matrix list per visitor colour index, created lazily at 472.
    /// </summary>
    static readonly List<Matrix4x4>[] zGovdeM = new List<Matrix4x4>[4];
    static readonly List<Matrix4x4> zBasM = new List<Matrix4x4>();
    static readonly Color[] ZRenk = { KA.Hex("5b6fd6"), KA.Hex("d65b7a"), KA.Hex("e0b24a"), KA.Hex("4aa98a") };
    static readonly List<Transform> zNesne = new List<Transform>();
    /// <summary>
    /// s is the position on the square loop in side units, where each side is 1. hiz is the signed
    /// speed in m/s, with 0 meaning standing. uz is the distance beyond zYari. tohum offsets the
    /// animation phase. merkez is the wander centre, and renk is the colour index.
    /// </summary>
    struct Ziyaretci { public float s; public float hiz; public float uz; public float tohum; public float merkez; public int renk; }
    static Ziyaretci[] ziyaretci;
    static float zYari;                                         // dolaşılan karenin yarı genişliği
    public static bool ZiyaretciGizli;                          // geçici olarak gizle

    /// <summary>
    /// Creates a URP Lit material with GPU instancing enabled and low smoothness.
    /// </summary>
    static Material InstMat(Color c)                            // GPU-instanced malzeme
    {
        Material m = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        m.SetColor("_BaseColor", c); m.color = c;
        m.SetFloat("_Smoothness", .2f); m.enableInstancing = true;
        return m;
    }

    /// <summary>
    /// Building with visitors off leaves ziyaretci null, so ZiyaretciCiz returns at once.
    /// </summary>
    static void ZiyaretciKur(float H)
    {
        ziyaretci = null;
        zNesne.Clear();
        if (!ZiyaretciAcik) return;
        zYari = H;
        // These are Unity's built-in capsule and sphere mesh resources.
        if (zGovde == null) zGovde = Resources.GetBuiltinResource<Mesh>("New-Capsule.fbx");  // Unity yerleşik kapsül
        if (zBas == null) zBas = Resources.GetBuiltinResource<Mesh>("New-Sphere.fbx");
        if (zGovdeMat == null)                                  // statikler: tüm kurulumlar paylaşır
        {
            zGovdeMat = new Material[4];
            for (int r = 0; r < 4; r++) zGovdeMat[r] = InstMat(ZRenk[r] * 0.8f);
            zBasMat = InstMat(KA.Hex("d9a27e"));
        }
        // A fixed seed gives the same crowd every build.
        System.Random rnd = new System.Random(25);
        ziyaretci = new Ziyaretci[ZiyaretciSayisi];
        // Visitor k starts near the middle of side k%4, jittered by ±0.08 of a side. Every k%3 ==
        // 0 stands still. The others move at 0.5–1.0 m/s, with odd k heading in the negative
        // direction.
        for (int k = 0; k < ziyaretci.Length; k++)
            ziyaretci[k] = new Ziyaretci
            {
                // her ziyaretçi kendi kenarının ortası çevresinde
                s = (k % 4) + 0.5f + ((float)rnd.NextDouble() - 0.5f) * 0.16f,
                hiz = (k % 3 == 0) ? 0f : (0.5f + (float)rnd.NextDouble() * 0.5f) * (k % 2 == 0 ? 1f : -1f),
                uz = 2.5f + (float)rnd.NextDouble() * 3f,         // 2.5–5.5 m dışarıda
                tohum = (float)rnd.NextDouble() * 10f,
                renk = k % 4,
                merkez = (k % 4) + 0.5f
            };
        for (int r = 0; r < 4; r++) if (zGovdeM[r] == null) zGovdeM[r] = new List<Matrix4x4>();
        zNesne.Clear();
        for (int k = 0; k < ziyaretci.Length; k++)              // kapsül gövde + küre baş
        {
            // Each visitor is a GameObject under kok holding a capsule body and a sphere head.
            // ZiyaretciCiz moves the root.
            Transform g = new GameObject("ziyaretci_" + k).transform;
            g.SetParent(kok, false);
            Models.Prim(PrimitiveType.Capsule, g, Vector3.up * 0.72f, new Vector3(0.46f, 0.68f, 0.38f), Models.Mat(ZRenk[ziyaretci[k].renk] * 0.85f, 0f));
            Models.Prim(PrimitiveType.Sphere, g, Vector3.up * 1.62f, Vector3.one * 0.30f, Models.Mat(KA.Hex("d9a27e"), 0f));
            zNesne.Add(g);
        }
    }

    /// <summary>Yarı genişliği L olan karenin çevresinde s∈[0,4): her birim bir kenar;
    /// yon, s artarken ilerleme yönüdür.</summary>
    static Vector3 Cevre(float s, float L, out Vector3 yon)
    {
        // Repeat wraps s into [0, 4), so s = -0.25 maps to 3.75 on side 3. For s = 1.25 and L =
        // 10, the result is side 1 with a = -5, giving position (10,0,5) and direction back.
        // Adjacent sides meet at the square's corners.
        s = Mathf.Repeat(s, 4f);
        int k = Mathf.FloorToInt(s);
        float f = s - k;
        float a = Mathf.Lerp(-L, L, f);
        switch (k)
        {
            case 0: yon = Vector3.right;   return new Vector3(a, 0f, L);
            case 1: yon = Vector3.back;    return new Vector3(L, 0f, -a);
            case 2: yon = Vector3.left;    return new Vector3(-a, 0f, -L);
            default: yon = Vector3.forward; return new Vector3(-L, 0f, a);
        }
    }

    /// <summary>
    /// Moves and sways each visitor along its loop. It skips everything until ZiyaretciKur has
    /// built matching data and objects.
    /// </summary>
    static void ZiyaretciCiz(float t, float dt)
    {
        if (ziyaretci == null || zNesne.Count != ziyaretci.Length) return;
        bool acik = ZiyaretciAcik && !ZiyaretciGizli;
        // Reads the active state from the first visitor only, and toggles all of them only when
        // that state differs from the wanted one.
        if (zNesne[0] != null && zNesne[0].gameObject.activeSelf != acik)      // yalnız durum değişince
            foreach (Transform tr in zNesne) if (tr != null) tr.gameObject.SetActive(acik);
        if (!acik) return;                                      // gizliyken CPU yok
        for (int k = 0; k < ziyaretci.Length; k++)
        {
            Ziyaretci z = ziyaretci[k];
            // Each visitor walks its own square, uz metres outside the half-width zYari.
            float L = zYari + z.uz;
            // One side is 2L metres long, so metres are divided by 2L. With L = 45, hiz = 0.8 and
            // dt = 0.02, s moves by about 0.00018.
            z.s += dt * z.hiz / (2f * L);                       // metre → çevre dolaşımı
            // The range is ±8 m from merkez, expressed in side units. When a visitor passes it,
            // the position is clamped to the limit and the direction reversed. While L exceeds 8,
            // this keeps each visitor on its starting side.
            if (Mathf.Abs(z.s - z.merkez) > 8f / (2f * L))      // ±8 m dolaş, varışta ters dön
            {
                z.hiz = -z.hiz;
                z.s = z.merkez + Mathf.Sign(z.s - z.merkez) * 8f / (2f * L);
            }
            // Ziyaretci is a struct, so the changed copy must be written back or the movement is
            // lost.
            ziyaretci[k] = z;
            Vector3 yon;
            Vector3 pos = Cevre(z.s, L, out yon);
            bool dur = z.hiz == 0f;
            // A standing visitor faces the park centre. A negative speed reverses the loop
            // direction so walkers face where they move.
            if (dur) yon = new Vector3(-pos.x, 0f, -pos.z).normalized;   // dururken merkeze dön
            else if (z.hiz < 0f) yon = -yon;
            // Standing visitors do small hops of up to 0.07 m on the positive half of a sine.
            // Walkers bounce up to 0.06 m at a rate that scales with their speed.
            float art = dur ? Mathf.Max(0f, Mathf.Sin(t * 7f + z.tohum)) * 0.07f : Mathf.Abs(Mathf.Sin(t * 5.5f * Mathf.Abs(z.hiz) + z.tohum)) * 0.06f;
            // Walkers lean 4° forward and roll ±3°. Standing visitors stay upright.
            Quaternion rot = Quaternion.LookRotation(yon) * Quaternion.Euler(dur ? 0f : 4f, 0f, Mathf.Sin(t * 5.5f + z.tohum) * (dur ? 0f : 3f));
            Transform n = zNesne[k];
            if (n == null) continue;
            n.localPosition = pos + Vector3.up * art;
            n.localRotation = rot;
        }
        OlcZiyaretciKare++;
    }

    /// <summary>Oyun zamanında canlandırma: dönme dolabı, atlıkarınca, balonlar, ampuller, fişek.</summary>
    public static void Canlandir(float t, float dt)
    {
        // Visitors update first, on every call.
        ZiyaretciCiz(t, dt);

        // Every 0.22 s the bulb phase advances by one.
        if (ampuller.Count > 0 && (ampulT -= dt) <= 0f)
        {
            ampulT = 0.22f;
            ampulFaz = (ampulFaz + 1) % 3;
            // Captures base scales once per build, so the scaling below does not compound.
            if (ampulOlcek.Count != ampuller.Count) { ampulOlcek.Clear(); foreach (Transform a in ampuller) ampulOlcek.Add(a != null ? a.localScale : Vector3.one); }
            for (int i = 0; i < ampuller.Count; i++)
                if (ampuller[i] != null)
                    ampuller[i].localScale = ampulOlcek[i] * ((i + ampulFaz) % 3 == 0 ? 1.35f : 0.8f);          // şerit ilerler
        }
        // Fireworks wait until the park is built, the effects instance exists and there is a main
        // camera. After each burst the next comes 15–30 s later.
        if (kapilar.Count > 0 && Fx.I != null && Camera.main != null && (fisekT -= dt) <= 0f)
        {
            fisekT = UnityEngine.Random.Range(15f, 30f);                                                        // düzensiz aralık
            Transform c = Camera.main.transform;
            // Forward is flattened onto the ground, so the bursts do not depend on the camera's
            // pitch. sag is its right-hand perpendicular.
            Vector3 fwd = c.forward; fwd.y = 0f; fwd.Normalize();
            Vector3 sag = new Vector3(fwd.z, 0f, -fwd.x);
            Vector3 taban = c.position + fwd * UnityEngine.Random.Range(20f, 28f) + sag * UnityEngine.Random.Range(-7f, 7f);  // kameranın önünde, havada
            // The height is an absolute world range of 10–15 m, not relative to the camera.
            taban.y = UnityEngine.Random.Range(10f, 15f);
            // The integer Range excludes its upper bound, giving one to three bursts. Each burst
            // uses one random colour for both its Burst and its Ring.
            int adet = UnityEngine.Random.Range(1, 4);
            for (int i = 0; i < adet; i++)
            {
                Vector3 p = taban + new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(-2f, 2f));
                Color renk = FisekRenk[UnityEngine.Random.Range(0, FisekRenk.Length)];
                Fx.I.Burst(p, renk, 40, 9f);
                Fx.I.Ring(p, 2.5f, renk, .45f);
            }
        }

        if (cark != null)
        {
            // Spinning in Self space uses the mesh-derived axis local to the wheel.
            cark.Rotate(carkEksen, 7f * dt, Space.Self);                                     // yaklaşık 51 sn'de bir tur
            for (int i = 0; i < kabinler.Count; i++)                                   // kabinler daima dik
                if (kabinler[i] != null) kabinler[i].rotation = kabinDonus[i];
        }
        // At 26° per second the carousel completes a turn in about 13.8 s, about world up.
        if (doner != null) doner.Rotate(Vector3.up, 26f * dt, Space.World);             // atlıkarınca turu
        for (int i = 0; i < balonlar.Count; i++)
        {
            Transform b = balonlar[i];
            if (b == null) continue;
            Vector3 pos = b.localPosition;
            // y is set, not offset, so each balloon moves ±0.12 m around local height 0, where Kur
            // placed it.
            pos.y = Mathf.Sin(t * 1.3f + balonFaz[i]) * 0.12f;                         // nazik salınım
            b.localPosition = pos;
        }
    }

}

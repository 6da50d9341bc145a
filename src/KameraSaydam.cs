/*
 * Keeps the player visible by fading out Arena pieces that come between the camera and the player,
 * using the _Saydam shader property. Tara scans the direct children of the Arena object once and
 * builds the piece records and the small-decoration records. Guncelle, called with the camera and
 * foot positions, then decides each frame which pieces block the view and ramps their fade. Past
 * the halfway point it hides their other renderers and swaps in a material that draws nothing.
 * Small decorations near a hidden piece, or close to the camera, are shrunk and turned off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// Kamera ile oyuncu arasına giren Arena parçalarını saydamlaştırır;
/// yakındaki küçük süsleri kameraya yaklaşınca küçültüp gizler.
public static class KameraSaydam
{
    private const float Gecis = 0.25f;   // saniye (opaklık 0→EnCok ya da geri)
    private const float EnCok = 0.82f;   // tam şeffaf olmasın: siluet HER ZAMAN hafif seçilebilir
    private const float Bekleme = 0.12f;  // engel kalkınca bu kadar bekleyip geri dön

    // _Saydam'sız malzemelerin yerine geçen, hiçbir şey çizmeyen saydam malzeme.
    private static Material gorunmez;
    /// <summary>
    /// Pieces whose bounds come within this many metres of the camera count as blocking.
    /// </summary>
    private const float YakinDekor = 4f;
    private const float EkranKapla = 0.20f; // sınır kutusu ekranın bundan fazlasını kaplıyorsa engel sayılır
    private const float AmpulTam = 4f;
    private const float AmpulYok = 1.3f;  // kamera bu mesafeden yakınsa süs tamamen küçülür

    /// <summary>
    /// One direct child of Arena. deger is the current fade from 0 to EnCok; asil and gizliMat stay
    /// null at an index where the renderer already uses only _Saydam materials.
    /// </summary>
    private class Kayit
    {
        public Renderer[] toon;   // _Saydam özellikli renderer'lar
        public Renderer[] diger;  // aynı parçadaki diğer renderer'lar (gizliyken çizilmez)
        public Bounds sinir;
        public float deger;
        public bool gizli;
        public Material[][] asil;     // özgün malzeme dizisi (yalnız _Saydam'sız malzemesi olanlar için)
        public Material[][] gizliMat;  // gizliyken kullanılan dizi (_Saydam'sızların yerine gorunmez)
        public float sonKapali = -9f;  // kameranın önünü son kapattığı an
    }

    public static float ZorlaT = -1f;           // bu ana kadar 30 m içindeki parçalar zorla saydamlaşır
    /// <summary>
    /// A small decoration, linked to the pieces whose bounds are within 2.5 m of its centre.
    /// </summary>
    private class Ampul
    {
        public Renderer r;
        public Kayit[] yakin;
        public bool gizli;
        public Vector3 olcek0;       // özgün ölçek
        public float kucul = 1f;     // 1 = tam boy, 0.001 = yok
    }
    private static readonly List<Kayit> liste = new List<Kayit>();
    private static readonly List<Ampul> ampuller = new List<Ampul>();
    private static float sonTarama = -9f;
    /// <summary>
    /// Property id used both to choose which renderers can fade and to write the fade amount.
    /// </summary>
    private static readonly int SaydamId = Shader.PropertyToID("_Saydam");
    private static GameObject kok;                       // Arena kökü
    private static MaterialPropertyBlock blok;
    /// <summary>
    /// Reusable corner buffer for Kaplama, so no array is allocated per call.
    /// </summary>
    private static readonly Vector3[] kose = new Vector3[8];

    /// <summary>
    /// Each scan rebuilds both lists from nothing. If no Arena object exists, the lists stay empty
    /// and Guncelle tries again a second later.
    /// </summary>
    private static void Tara()
    {
        liste.Clear();
        ampuller.Clear();
        sonTarama = Time.unscaledTime;
        kok = GameObject.Find("Arena");
        if (kok == null) return;
        // Built once and reused across scans. Blend factors Zero and One leave the frame
        // unchanged, and with depth writes and shadow passes off it leaves no trace.
        if (gorunmez == null)
        {
            gorunmez = Models.UnlitMalzeme(true);
            gorunmez.name = "KA_Gorunmez";
            gorunmez.SetFloat("_Surface", 1f);
            gorunmez.SetFloat("_Blend", 0f);      // Alpha
            gorunmez.SetFloat("_ZWrite", 0f);
            gorunmez.SetFloat("_SrcBlend", 0f);   // Zero / One: hiçbir şey çizmez
            gorunmez.SetFloat("_DstBlend", 1f);
            gorunmez.SetColor("_BaseColor", new Color(0f, 0f, 0f, 0f));
            gorunmez.renderQueue = (int)RenderQueue.Transparent;
            gorunmez.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            gorunmez.SetShaderPassEnabled("ShadowCaster", false);
            gorunmez.SetShaderPassEnabled("DepthOnly", false);
            gorunmez.SetShaderPassEnabled("DepthNormals", false);
        }
        var list = new List<Renderer>();          // küçük, _Saydam'sız parçaların renderer'ları (süs adayları)
        // Only direct children of Arena become pieces; the renderers of all their descendants are
        // merged into one set of bounds.
        foreach (Transform cTr in kok.transform)
        {
            var toonL = new List<Renderer>();
            var digerL = new List<Renderer>();
            Bounds b = default;
            bool ilk = true;
            foreach (Renderer r in cTr.GetComponentsInChildren<Renderer>())
            {
                if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                Material m = r.sharedMaterial;
                if (m == null) continue;
                if (m.HasProperty(SaydamId)) toonL.Add(r); else digerL.Add(r);
                if (ilk) { b = r.bounds; ilk = false; } else b.Encapsulate(r.bounds);
            }
            // A child without _Saydam materials is never faded. If its largest side is under 1 m
            // it becomes a decoration; otherwise it is ignored.
            if (toonL.Count == 0)
            {
                if (!ilk && Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)) < 1f) list.AddRange(digerL);
                continue;
            }
            if (b.size.y < 0.9f) continue;                  // alçak parçalar saydamlaşmaz
            if (Mathf.Max(b.size.x, b.size.z) > 30f) continue; // çok geniş parçalar saydamlaşmaz
            // Shrinking the box to 92 % keeps rays that only graze the edge of a piece from
            // counting.
            b.extents *= 0.92f;
            var kayit = new Kayit { toon = toonL.ToArray(), diger = digerL.ToArray(), sinir = b };
            kayit.asil = new Material[kayit.toon.Length][];
            kayit.gizliMat = new Material[kayit.toon.Length][];
            // Arrays are built only for renderers that mix _Saydam and other materials; their
            // other materials are replaced by gorunmez in the hidden array.
            for (int i = 0; i < kayit.toon.Length; i++)
            {
                Material[] orj = kayit.toon[i].sharedMaterials;
                bool biri = false;
                Material[] g = new Material[orj.Length];
                for (int j = 0; j < orj.Length; j++)
                {
                    bool saydamli = orj[j] != null && orj[j].HasProperty(SaydamId);
                    g[j] = saydamli ? orj[j] : gorunmez;
                    if (!saydamli) biri = true;
                }
                if (biri) { kayit.asil[i] = orj; kayit.gizliMat[i] = g; }
            }
            liste.Add(kayit);
        }
        foreach (Renderer r in list)
        {
            Vector3 o = r.bounds.center;
            var yakin = new List<Kayit>();
            foreach (Kayit k in liste) if (k.sinir.SqrDistance(o) < 6.25f) yakin.Add(k);   // 2.5 m içindeki parçalar
            ampuller.Add(new Ampul { r = r, yakin = yakin.ToArray(), olcek0 = r.transform.localScale });
        }
    }

    /// <summary>
    /// acik false turns off every blocking test, so pieces fade back in and decorations return to
    /// full size. ZorlaT can still force fading.
    /// </summary>
    public static void Guncelle(Vector3 kamera, Vector3 ayak, bool acik)
    {
        if (blok == null) blok = new MaterialPropertyBlock();
        // Once kok is set, no further rescans happen.
        if (kok == null && Time.unscaledTime - sonTarama > 1f) Tara();   // Arena bulunana dek saniyede bir tara
        if (liste.Count == 0) return;
        float dt = Time.unscaledDeltaTime,
              now = Time.unscaledTime;

        Vector3 bakis = (ayak + Vector3.up - kamera).normalized;   // göz→hedef doğrultusu
        Camera cam = Camera.main;
        // Coverage only counts for pieces nearer than the player minus 1 m, so a piece behind the
        // player never blocks.
        float hedefMes = Vector3.Distance(kamera, ayak + Vector3.up) - 1f;   // hedefe uzaklığın 1 m eksiği

        for (int ji = 0; ji < liste.Count; ji++)
        {
            var k = liste[ji];
            bool engel = false;
            // Rays aim at the legs, chest and head; a piece is skipped if the chest point is
            // already inside its box.
            if (acik && !k.sinir.Contains(ayak + Vector3.up * 1f))  // oyuncu kutunun içindeyse ışın denetimi yok
            {
                engel = Keser(k.sinir, kamera, ayak + Vector3.up * 1f)
                     || Keser(k.sinir, kamera, ayak + Vector3.up * 1.75f)   // baş
                     || Keser(k.sinir, kamera, ayak + Vector3.up * 0.45f);  // bacak
            }

            // Kameraya çok yakın ya da ekranın büyük kısmını kaplayan parçalar da engel sayılır.
            if (acik && !engel)
            {
                float mesafeKare = k.sinir.SqrDistance(kamera);
                // The dot with the unnormalised offset is a distance along the view, so a near
                // piece counts unless its closest point lies more than 0.3 m behind the camera.
                if (mesafeKare < YakinDekor * YakinDekor && Vector3.Dot(k.sinir.ClosestPoint(kamera) - kamera, bakis) > -0.3f) engel = true;
                else if (cam != null && mesafeKare < hedefMes * hedefMes && Kaplama(cam, k.sinir) > EkranKapla) engel = true;
            }
            // 900 is 30 m squared.
            if (now < ZorlaT && k.sinir.SqrDistance(kamera) < 900.0f) engel = true;
            if (engel) k.sonKapali = now;
            // The fade target stays at EnCok until 0.12 s after the piece last blocked the view,
            // which stops flicker when a ray briefly stops hitting.
            float hedef = (now - k.sonKapali) < Bekleme ? EnCok : 0f;
            if (!Mathf.Approximately(k.deger, hedef))
            {
                // The step is EnCok per Gecis seconds. At 60 fps that is about 0.055 per frame, so
                // a full fade from 0 to 0.82 takes about 15 frames.
                k.deger = Mathf.MoveTowards(k.deger, hedef, EnCok * dt / Gecis);   // hedefe DEVAM ET
                foreach (Renderer r in k.toon)
                {
                    if (r == null) continue;
                    // At zero the property block is cleared entirely, so the renderer goes back to
                    // its shared material values.
                    if (k.deger <= 0f)
                    {
                        r.SetPropertyBlock(null);
                    }
                    else
                    {
                        r.GetPropertyBlock(blok);
                        blok.SetFloat(SaydamId, k.deger);
                        r.SetPropertyBlock(blok);
                    }
                }

                // 0.41 is half of EnCok; the hide and material swap below happen only when deger
                // crosses this point.
                bool gizliSimdi = k.deger > 0.41f;   // yarıdan fazla saydamlaşınca
                if (gizliSimdi != k.gizli)
                {
                    k.gizli = gizliSimdi;
                    // Non-_Saydam renderers cannot fade, so they are switched off completely while
                    // the piece is hidden.
                    foreach (Renderer r in k.diger) if (r != null) r.forceRenderingOff = gizliSimdi;
                    for (int i = 0; i < k.toon.Length; i++)
                    {
                        if (k.asil[i] == null || k.toon[i] == null) continue;
                        k.toon[i].sharedMaterials = gizliSimdi ? k.gizliMat[i] : k.asil[i];
                    }
                }
            }
        }

        // Süsler: yakınındaki parça gizliyse ya da kamera çok yakınsa küçült/gizle.
        for (int ai = 0; ai < ampuller.Count; ai++)
        {
            var a = ampuller[ai];
            if (a.r == null) continue;
            bool gizliYak = false;
            for (int j = 0; j < a.yakin.Length; j++) if (a.yakin[j].gizli) { gizliYak = true; break; }
            float k2 = 1f;
            if (acik)
            {
                // Smoothstep over distance: at 1.3 m or closer the scale is 0, at 4 m or farther
                // it is 1. At 2.65 m the linear value 0.5 gives 0.5.
                k2 = Mathf.Clamp01((Vector3.Distance(a.r.transform.position, kamera) - AmpulYok) / (AmpulTam - AmpulYok));
                k2 = k2 * k2 * (3f - 2f * k2);
            }
            // Small changes are skipped so the transform is not rewritten every frame; the scale
            // never goes below 0.001 of the original.
            if (Mathf.Abs(k2 - a.kucul) > 0.002f)
            {
                a.kucul = k2;
                a.r.transform.localScale = a.olcek0 * Mathf.Max(0.001f, k2);
            }

            // A decoration is hidden when any nearby piece is hidden or it has shrunk below 2 %.
            gizliYak |= k2 < 0.020f;                    // tamamen küçülünce tam gizle
            if (gizliYak != a.gizli)
            {
                a.gizli = gizliYak;
                a.r.forceRenderingOff = gizliYak;
            }
        }
    }

    /// <summary>
    /// Returns the screen fraction covered by the projected box. Corners spanning x 0.3 to 0.7 and
    /// y 0.2 to 0.8 give 0.24, which is above EkranKapla.
    /// </summary>
    private static float Kaplama(Camera c, Bounds b)
    {
        Vector3 mn = b.min, mx = b.max;
        kose[0] = new Vector3(mn.x, mn.y, mn.z); kose[1] = new Vector3(mx.x, mn.y, mn.z);
        kose[2] = new Vector3(mn.x, mx.y, mn.z); kose[3] = new Vector3(mx.x, mx.y, mn.z);
        kose[4] = new Vector3(mn.x, mn.y, mx.z); kose[5] = new Vector3(mx.x, mn.y, mx.z);
        kose[6] = new Vector3(mn.x, mx.y, mx.z); kose[7] = new Vector3(mx.x, mx.y, mx.z);
        float x0 = 1f, x1 = 0f, y0 = 1f, y1 = 0f;
        for (int i = 0; i < 8; i++)
        {
            Vector3 v = c.WorldToViewportPoint(kose[i]);
            // Any corner at or behind the near side of the camera makes the box count as covering
            // the whole screen.
            if (v.z <= 0.05f) return 1f;             // kutu kameranın içinde/arkasında → kapatma
            x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x);
            y0 = Mathf.Min(y0, v.y); y1 = Mathf.Max(y1, v.y);
        }
        // Clamping keeps parts of the box that lie off screen from adding to the area.
        x0 = Mathf.Clamp01(x0); x1 = Mathf.Clamp01(x1); y0 = Mathf.Clamp01(y0); y1 = Mathf.Clamp01(y1);
        return Mathf.Max(0f, x1 - x0) * Mathf.Max(0f, y1 - y0);
    }

    // a→s doğrusu kutuyu, s'ye 0.35 m'den daha uzakta kesiyor mu
    private static bool Keser(Bounds b, Vector3 a, Vector3 s)
    {
        var d = s - a;
        float dl = d.magnitude;
        if (dl < 0.01f) return false;
        float mesafe;
        if (!b.IntersectRay(new Ray(a, d / dl), out mesafe)) return false;
        // The hit must come more than 0.35 m before the target. With a 6 m segment, a hit at 5.8 m
        // does not count, because the box only touches the player.
        return mesafe < dl - 0.35f;
    }
}

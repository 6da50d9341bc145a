/*
 * Adds procedural secondary motion to a rigged character. Ekle scans the child bones by name
 * prefix, fills four lists and attaches the component, or returns null when no prefix matches.
 * Each LateUpdate, after animation has posed the bones, it runs four stages in order: it limits
 * elbow bend, copies part of each source bone's rotation onto twist bones, poses the gloves, and
 * swings the spring bones toward their rest tips. Other code drives the gloves through kurma,
 * atisAcik, the atis fields and Pop, and a single LineRenderer draws a coil to the right glove
 * while any of those states shows.
 */
using UnityEngine;

public class IkincilHareket : MonoBehaviour {
    /// <summary>
    /// Twist bone k follows the rotation of kaynak away from its rest kaynak0 by fraction oran;
    /// with tam the whole rotation is used, otherwise only its twist about eksen.
    /// </summary>
    class Burgu { public Transform k, kaynak; public Quaternion k0, kaynak0; public Vector3 eksen; public float oran; public bool ters, tam; }
    /// <summary>
    /// Point mass pos/hiz pulled toward the rest tip ucYerel, given in the parent's space, with
    /// sertlik as stiffness and sonum as damping; its lag is capped at uzun times scale times
    /// sinir.
    /// </summary>
    class Yay { public Transform k; public Quaternion k0; public Vector3 ucYerel; public float uzun; public Vector3 pos, hiz; public bool hazir; public float sertlik, sonum, sinir; }
    /// <summary>
    /// eksenKemik is the bone's direction in the glove's own local frame; eksenY is true when that
    /// lies near local Y, so launch stretch can go along Y alone.
    /// </summary>
    class Eldiven { public Transform k, el, onKol; public Quaternion k0, el0; public Vector3 p0, eksenKemik; public bool sag, eksenY; public Vector3 pos, hiz; public bool hazir; }
    class Dirsek { public Transform ust, alt, el; public bool sag; }

    readonly System.Collections.Generic.List<Burgu> burgular = new System.Collections.Generic.List<Burgu>();
    readonly System.Collections.Generic.List<Yay> yaylar = new System.Collections.Generic.List<Yay>();
    readonly System.Collections.Generic.List<Eldiven> eldivenler = new System.Collections.Generic.List<Eldiven>();
    readonly System.Collections.Generic.List<Dirsek> dirsekler = new System.Collections.Generic.List<Dirsek>();

    LineRenderer yay;
    static Material yayMat;
    /// <summary>
    /// The coil has YayN + 1 points so both ends are sampled.
    /// </summary>
    const int YayN = 64;

    /// <summary>
    /// Any positive kurma starts the windup; the value is clamped to 0..1 for shaping.
    /// </summary>
    public float kurma;
    public float dirsekSinir = 92f;

    /// <summary>
    /// Eases toward 0 or 1 at 9 per second, so windup fades in or out in about 0.11 s.
    /// </summary>
    float kurmaYumusak;
    float titreT;

    Eldiven popEl;
    float popT;
    float popGuc;
    Vector3 popYon;
    const float PopSure = 0.16f;

    public bool atisAcik;
    public Vector3 atisYon;
    public float atisUzak;
    public float atisOlcek = 1f;
    public float atisEsneme = 1f;

    /// <summary>
    /// Chooses the glove reaching farthest along the flattened direction from the character origin
    /// and starts its pop; ignored during launch or when the direction has no horizontal part, and
    /// a new call restarts the timer.
    /// </summary>
    public void Pop(Vector3 ileri, float guc) {
        if (atisAcik) return;
        ileri.y = 0; if (ileri.sqrMagnitude < 1e-4f) return;
        ileri.Normalize();
        Eldiven best = null; float buyuk = -1e9f;
        foreach (var e in eldivenler) {
            float p = Vector3.Dot(e.k.position - transform.position, ileri);
            if (p > buyuk) { buyuk = p; best = e; }
        }
        if (best == null) return;
        popEl = best; popT = PopSure; popGuc = guc; popYon = ileri;
    }

    /// <summary>
    /// Returns a point 0.22 scaled units beyond the foremost glove; with no gloves it starts 1.2
    /// above the origin.
    /// </summary>
    public Vector3 OnEldiven(Vector3 ileri) {
        Vector3 en = transform.position + Vector3.up * 1.2f;
        float buyuk = -1e9f;
        foreach (var e in eldivenler) {
            float p = Vector3.Dot(e.k.position - transform.position, ileri);
            if (p > buyuk) { buyuk = p; en = e.k.position; }
        }
        return en + ileri.normalized * (0.22f * transform.lossyScale.y);
    }

    /// <summary>
    /// True when a glove whose name ends in "_r" was found.
    /// </summary>
    public bool EldivenVar { get { foreach (var e in eldivenler) if (e.sag) return true; return false; } }

    /// <summary>
    /// World rest anchor of the first right glove, or a point 1.2 above the origin when there is
    /// none.
    /// </summary>
    public Vector3 SagTaban {
        get {
            foreach (var e in eldivenler)
                if (e.sag) return e.onKol.TransformPoint(e.p0);
            return transform.position + Vector3.up * 1.2f;
        }
    }
    public Vector3 SagEldivenPos {
        get {
            foreach (var e in eldivenler) if (e.sag) return e.k.position;
            return SagTaban;
        }
    }

    /// <summary>
    /// Searches all descendants, inactive ones included, and adds the component only when at least
    /// one prefix is present.
    /// </summary>
    public static IkincilHareket Ekle(GameObject go) {
        var dugum = go.GetComponentsInChildren<Transform>(true);
        bool var = false;
        foreach (var d in dugum) if (d.name.StartsWith("burgu_") || d.name.StartsWith("eldiven_") || d.name.StartsWith("yay_") || d.name.StartsWith("yari_")) { var = true; break; }
        if (!var) return null;
        var iH = go.AddComponent<IkincilHareket>();
        foreach (var d in dugum) {
            if (d.parent == null) continue;
            if (d.name.StartsWith("burgu_onkol_")) {
                Transform kaynak = null;
                // The loop does not break, so the last matching sibling becomes the source.
                foreach (Transform k in d.parent) if (k.name.StartsWith("hand_")) kaynak = k;
                if (kaynak == null) continue;
                iH.burgular.Add(new Burgu { k = d, kaynak = kaynak, k0 = d.localRotation, kaynak0 = kaynak.localRotation,
                    eksen = kaynak.localPosition.normalized, oran = 0.75f, ters = false });
            } else if (d.name.StartsWith("burgu_ustkol_")) {
                // For the upper arm and thigh the parent itself is the source, and the axis points
                // toward its lower-arm or calf child; ters makes the delta be read in the parent's
                // own frame.
                Transform parent = d.parent;
                Transform kaynak = null;
                foreach (Transform k in parent) if (k.name.StartsWith("lowerarm_")) kaynak = k;
                if (kaynak == null) continue;
                iH.burgular.Add(new Burgu { k = d, kaynak = parent, k0 = d.localRotation, kaynak0 = parent.localRotation,
                    eksen = kaynak.localPosition.normalized, oran = 1f, ters = true });
            } else if (d.name.StartsWith("burgu_uyluk_")) {
                Transform parent = d.parent;
                Transform kaynak = null;
                foreach (Transform k in parent) if (k.name.StartsWith("calf_")) kaynak = k;
                if (kaynak == null) continue;
                iH.burgular.Add(new Burgu { k = d, kaynak = parent, k0 = d.localRotation, kaynak0 = parent.localRotation,
                    eksen = kaynak.localPosition.normalized, oran = 0.7f, ters = true });
            } else if (d.name.StartsWith("burgu_baldir_")) {
                Transform kaynak = null;
                foreach (Transform k in d.parent) if (k.name.StartsWith("foot_")) kaynak = k;
                if (kaynak == null) continue;
                iH.burgular.Add(new Burgu { k = d, kaynak = kaynak, k0 = d.localRotation, kaynak0 = kaynak.localRotation,
                    eksen = kaynak.localPosition.normalized, oran = 0.55f, ters = false });
            } else if (d.name.StartsWith("yari_")) {
                // Half-joint bones take 50% of the full rotation of a sibling calf when the name
                // contains "diz", otherwise of a sibling lower arm.
                bool diz = d.name.Contains("diz");
                string kaynakOn = diz ? "calf_" : "lowerarm_";
                Transform kaynak = null;
                foreach (Transform k in d.parent) if (k.name.StartsWith(kaynakOn)) kaynak = k;
                if (kaynak == null) continue;
                iH.burgular.Add(new Burgu { k = d, kaynak = kaynak, k0 = d.localRotation, kaynak0 = kaynak.localRotation,
                    oran = 0.5f, tam = true });
            } else if (d.name.StartsWith("eldiven_")) {
                Transform el = null;
                foreach (Transform k in d.parent) if (k.name.StartsWith("hand_")) el = k;
                if (el == null) continue;
                var e = new Eldiven { k = d, el = el, onKol = d.parent, k0 = d.localRotation, el0 = el.localRotation,
                    p0 = d.localPosition, sag = d.name.EndsWith("_r") };
                // Converts the rest offset direction into the glove's local frame so it can later
                // be turned back to world space with the live rotation.
                e.eksenKemik = Quaternion.Inverse(e.k0) * e.p0.normalized;
                e.eksenY = Mathf.Abs(Vector3.Dot(e.eksenKemik, Vector3.up)) > 0.9f;
                iH.eldivenler.Add(e);
                // An elbow limit is added for each glove whose forearm has a parent.
                if (d.parent.parent != null)
                    iH.dirsekler.Add(new Dirsek { ust = d.parent.parent, alt = d.parent, el = el, sag = e.sag });
            } else if (d.name.StartsWith("yay_")) {
                string ad = d.name;
                // Defaults hold unless a keyword matches; the first match wins, so "pelerin_s"
                // must be tested before "pelerin".
                float uzun = 0.14f, sertlik = 240f, sonum = 12f, sinir = 0.6f;
                if (ad.Contains("gobek")) { sertlik = 190f; sonum = 13f; sinir = 0.1f; uzun = 0.16f; }
                else if (ad.Contains("gogus")) { sertlik = 220f; sonum = 15f; sinir = 0.08f; }
                else if (ad.Contains("pelerin_s")) { sertlik = 70f; sonum = 7f; sinir = 0.14f; uzun = 0.25f; }
                else if (ad.Contains("pelerin")) { sertlik = 38f; sonum = 4.5f; sinir = 1.1f; uzun = 0.2f; }
                else if (ad.Contains("etek")) { sertlik = 60f; sonum = 5f; sinir = 0.9f; uzun = 0.16f; }
                else if (ad.Contains("sac") || ad.Contains("peruk") || ad.Contains("topuz") || ad.Contains("kurdele")) { sertlik = 85f; sonum = 6f; sinir = 0.8f; }
                else if (ad.Contains("sapka") || ad.Contains("zil")) { sertlik = 120f; sonum = 6.5f; sinir = 0.8f; }
                else if (ad.Contains("paca") || ad.Contains("yaka")) { sertlik = 140f; sonum = 9f; sinir = 0.5f; }
                // The rest tip lies uzun along the bone's local up, divided by the parent's y
                // scale so it ends about uzun world units from the bone.
                iH.yaylar.Add(new Yay { k = d, k0 = d.localRotation, ucYerel = d.localPosition + d.localRotation * (Vector3.up * uzun / Mathf.Max(1e-4f, d.parent.lossyScale.y)),
                    uzun = uzun, sertlik = sertlik, sonum = sonum, sinir = sinir });
            }
        }
        if (iH.EldivenVar) {
            // The material is static and made once, then shared by every instance.
            if (yayMat == null) { yayMat = Models.UnlitMalzeme(false); yayMat.SetColor("_BaseColor", new Color(0.17f, 0.19f, 0.27f)); }
            var yayGo = new GameObject("EldivenYayi");
            yayGo.transform.parent = go.transform;
            iH.yay = yayGo.AddComponent<LineRenderer>();
            iH.yay.sharedMaterial = yayMat;
            iH.yay.positionCount = YayN + 1; iH.yay.useWorldSpace = true;
            iH.yay.numCornerVertices = 3; iH.yay.numCapVertices = 2;
            iH.yay.startColor = iH.yay.endColor = Color.white;
            iH.yay.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            // Stays hidden until a glove state draws the coil.
            iH.yay.enabled = false;
        }
        return iH;
    }

    // Dönüşün verilen eksen etrafındaki bileşeni (swing-twist ayrıştırması).
    static Quaternion BurguAl(Quaternion q, Vector3 eksen) {
        // Forcing w non-negative gives the same twist sign for q and -q; the vector part is
        // projected on the axis and renormalised, and a pure 180° swing, with nothing left, yields
        // identity.
        if (q.w < 0f) q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
        Vector3 izd = Vector3.Project(new Vector3(q.x, q.y, q.z), eksen);
        float m = Mathf.Sqrt(izd.sqrMagnitude + q.w * q.w);
        return m < 1e-5f ? Quaternion.identity : new Quaternion(izd.x / m, izd.y / m, izd.z / m, q.w / m);
    }

    void LateUpdate() {
        // dt is capped at 1/30 s so a frame hitch cannot make the springs overshoot.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);
        // The character's y scale converts all the fixed distances below.
        float olcek = transform.lossyScale.y;
        kurmaYumusak = Mathf.MoveTowards(kurmaYumusak, kurma > 0f ? 1f : 0f, dt * 9f);

        // Dirsek: sınırı aşan bükülmeyi geri döndür.
        for (int i = 0; i < dirsekler.Count; i++) {
            Dirsek d = dirsekler[i];
            // The right elbow is left free during windup and launch.
            if (d.sag && (kurma > 0f || atisAcik)) continue;
            Vector3 ek = (d.alt.position - d.ust.position).normalized;
            Vector3 uc = (d.el.position - d.alt.position).normalized;
            float ac = Vector3.Angle(ek, uc);
            if (ac > dirsekSinir) {
                Vector3 ek2 = Vector3.Cross(ek, uc);
                // Turns the forearm back by 90% of the excess about the bend normal: with a limit
                // of 92° and an angle of 112° it turns by 18°; a straight or degenerate arm is
                // skipped.
                if (ek2.sqrMagnitude >= 1e-6f) d.alt.rotation = Quaternion.AngleAxis(-(ac - dirsekSinir) * 0.9f, ek2.normalized) * d.alt.rotation;
            }
        }

        for (int i = 0; i < burgular.Count; i++) {
            var b = burgular[i];
            if (b.k == null) continue;
            if (b.tam) {
                Quaternion me = b.kaynak.localRotation * Quaternion.Inverse(b.kaynak0);
                b.k.localRotation = Quaternion.Slerp(Quaternion.identity, me, b.oran) * b.k0;
                continue;
            }
            // The plain case reads the source delta in its parent's space, the ters case in the
            // source's own frame, inverted.
            if (!b.ters) {
                Quaternion m = b.kaynak.localRotation * Quaternion.Inverse(b.kaynak0);
                b.k.localRotation = Quaternion.Slerp(Quaternion.identity, BurguAl(m, b.eksen), b.oran) * b.k0;
            } else {
                Quaternion m = Quaternion.Inverse(b.kaynak0) * b.kaynak.localRotation;
                b.k.localRotation = Quaternion.Slerp(Quaternion.identity,
                    Quaternion.Inverse(BurguAl(m, b.eksen)), b.oran) * b.k0;
            }
        }

        bool yayAcik = false;
        for (int i = 0; i < eldivenler.Count; i++) {
            var e = eldivenler[i];
            // Eldiven, elin dönüşünün %70'ini alır.
            Quaternion fark = Quaternion.Slerp(Quaternion.identity,
                e.el.localRotation * Quaternion.Inverse(e.el0), 0.7f);
            // The glove is reset to rest every frame so offsets from the previous frame do not
            // build up.
            e.k.localRotation = fark * e.k0;
            e.k.localPosition = e.p0;
            e.k.localScale = Vector3.one;
            Vector3 taban = e.onKol.TransformPoint(e.p0);
            // The bone's world direction after the partial hand rotation; the later stages aim
            // along it.
            Vector3 eksen = (e.k.rotation * e.eksenKemik).normalized;

            if (e.sag && atisAcik) {
                // Height blends toward a world y of 1.25 as distance reaches 2.2; at atisUzak 1.1
                // it lies halfway.
                Vector3 atisHedef = taban + atisYon * atisUzak;
                atisHedef.y = Mathf.Lerp(taban.y, 1.25f, Mathf.Clamp01(atisUzak / 2.2f));
                e.k.rotation = Quaternion.FromToRotation(eksen, atisYon) * e.k.rotation;
                e.k.position = atisHedef;
                // Stretch keeps volume: atisEsneme 4 gives z 0.5, so the cross-section narrows
                // while the length grows four times; the floor of 0.2 limits the widening.
                float z = 1f / Mathf.Sqrt(Mathf.Max(0.2f, atisEsneme));
                e.k.localScale = e.eksenY
                    ? new Vector3(atisOlcek * z, atisOlcek * atisEsneme, atisOlcek * z)
                    : Vector3.one * atisOlcek;
                // Ten turns, with radius 0.05 to 0.12 and thickness 0.02 to 0.05 growing up to a
                // distance of 2.5; the coil ends 0.03 short of the glove.
                YayCiz(taban, atisHedef - atisYon * (0.03f * olcek), olcek * Mathf.Lerp(0.05f, 0.12f, Mathf.Clamp01(atisUzak / 2.5f)), 10f,
                    olcek * Mathf.Lerp(0.02f, 0.05f, Mathf.Clamp01(atisUzak / 2.5f)));
                // Clearing hazir makes the idle spring restart at rest when this state ends.
                yayAcik = true; e.hazir = false;
                continue;
            }
            if (e.sag && kurmaYumusak > 0.01f) {
                float k = Mathf.Clamp01(kurma);
                float uzun = Mathf.Lerp(0.17f, 0.075f, k) * olcek * kurmaYumusak; // 17 cm'den 7.5 cm'e
                // The jitter phase runs faster as windup grows.
                titreT += dt * (38f + 30f * k);
                float titGenlik = (0.004f + 0.011f * k) * olcek * kurmaYumusak;
                // Three unrelated frequencies keep the shake from looking periodic.
                Vector3 titre = new Vector3(Mathf.Sin(titreT * 1.31f), Mathf.Sin(titreT * 1.73f + 1f), Mathf.Sin(titreT * 2.09f + 2f)) * titGenlik;
                e.k.position = taban + eksen * uzun + titre;
                e.k.rotation = Quaternion.AngleAxis(Mathf.Sin(titreT * 0.9f) * (1.5f + 4f * k), eksen) * e.k.rotation;
                YayCiz(taban - eksen * 0.01f * olcek, e.k.position + eksen * 0.012f * olcek,
                    0.05f * olcek, 4.5f, 0.017f * olcek);
                yayAcik = true; e.hazir = false;
                continue;
            }
            // Only the single glove that Pop chose plays the pop.
            if (e == popEl && popT > 0f) {
                // Unscaled time keeps the pop at its 0.16 s length whatever the time scale.
                popT -= Time.unscaledDeltaTime;
                float ilerle = 1f - Mathf.Clamp01(popT / PopSure);
                // Quadratic rise over the first 22%, then a linear fall: ilerle 0.11 gives 0.75,
                // and 0.61 gives 0.5.
                float zarf = ilerle < 0.22f ? 1f - (1f - ilerle / 0.22f) * (1f - ilerle / 0.22f) : 1f - (ilerle - 0.22f) / 0.78f;
                zarf = Mathf.Max(0f, zarf);
                // At popGuc 1 the peak push is 0.2 scaled units and the peak size 1.38.
                float itme = 0.20f * popGuc * zarf * olcek;
                float buyu = 1f + 0.38f * popGuc * zarf;
                e.k.position = taban + popYon * itme + (e.k.position - taban);
                e.k.localScale = Vector3.one * buyu;
                // The coil shows only when no other state owns it and the push exceeds 0.02 scaled
                // units.
                if (!atisAcik && kurmaYumusak <= 0.01f && itme > 0.02f * olcek) {
                    YayCiz(taban, taban + popYon * itme + eksen * 0.012f * olcek, 0.045f * olcek, 3.5f, 0.017f * olcek);
                    yayAcik = true;
                }
                e.hazir = false;
                continue;
            }

            // Idle spring target is 0.2 scaled units along the bone from the anchor.
            float cap = 0.2f * olcek;
            Vector3 hedef = taban + eksen * cap;
            // Snaps to the target on first use or after a jump of more than 1 unit.
            if (!e.hazir || (e.pos - hedef).sqrMagnitude > 1f) { e.pos = hedef; e.hiz = Vector3.zero; e.hazir = true; }
            if (dt > 0f) {
                float d = dt * 0.5f;
                // Two half-step semi-implicit Euler substeps with stiffness 620 and damping 24.
                for (int s = 0; s < 2; s++) {
                    Vector3 ivme = (hedef - e.pos) * 620f - e.hiz * 24f;
                    e.hiz += ivme * d; e.pos += e.hiz * d;
                }
                Vector3 kok = e.pos - hedef;
                float m = kok.magnitude, cap3 = cap * 0.3f;
                // Lag is clamped to 30% of cap, 0.06 at scale 1, and 40% of the velocity is lost.
                if (m > cap3) { e.pos = hedef + kok * (cap3 / m); e.hiz *= 0.6f; }
            }
            Vector3 izBaz = hedef - taban;
            Vector3 izSon = e.pos - taban;
            // Only rotation changes: the rest direction is turned toward the lagging point.
            if (izBaz.sqrMagnitude > 1e-8f && izSon.sqrMagnitude > 1e-8f)
                e.k.rotation = Quaternion.FromToRotation(izBaz, izSon) * e.k.rotation;
        }
        // The flag is written only when it changes.
        if (yay != null && yay.enabled != yayAcik) yay.enabled = yayAcik;

        // Yaylar
        for (int i = 0; i < yaylar.Count; i++) {
            var y = yaylar[i];
            if (y.k == null) continue;
            var ust = y.k.parent;
            Vector3 taban = ust.TransformPoint(y.ucYerel);
            Quaternion baz = ust.rotation * y.k0;
            // Snaps to rest on first use or when more than 1.5 units away (2.25 squared).
            if (!y.hazir || (y.pos - taban).sqrMagnitude > 2.25f) { y.pos = taban; y.hiz = Vector3.zero; y.hazir = true; }
            if (dt > 0f) {
                float d = dt * 0.5f;
                for (int s = 0; s < 2; s++) {
                    Vector3 ivme = (taban - y.pos) * y.sertlik - y.hiz * y.sonum;
                    y.hiz += ivme * d; y.pos += y.hiz * d;
                }
                float uzS = y.uzun * olcek;
                Vector3 kok = y.pos - taban;
                float m = kok.magnitude, ust3 = uzS * y.sinir;
                // Maximum lag is uzun times scale times sinir, for hair 0.14 × 0.8 = 0.112 at
                // scale 1.
                if (m > ust3) { y.pos = taban + kok * (ust3 / m); y.hiz *= 0.6f; }
            }
            Vector3 izBaz = taban - y.k.position;
            Vector3 izSon = y.pos - y.k.position;
            if (izBaz.sqrMagnitude > 1e-8f && izSon.sqrMagnitude > 1e-8f)
                y.k.rotation = Quaternion.FromToRotation(izBaz, izSon) * baz;
        }
    }

    /// <summary>
    /// Draws a helix of tur turns from a to b; the radius is 35% at each end and reaches full size
    /// once min(t, 1 − t) passes about 0.046.
    /// </summary>
    void YayCiz(Vector3 a, Vector3 b, float yaricap, float tur, float kalinlik) {
        if (yay == null) return;
        Vector3 e = b - a;
        float L = e.magnitude;
        Vector3 el = L > 1e-3f ? e / L : Vector3.forward;
        // The reference avoids up when the axis is near vertical, so the cross product does not
        // vanish; when a and b coincide the axis falls back to forward.
        Vector3 n = Vector3.Cross(el, Mathf.Abs(el.y) > 0.9f ? Vector3.right : Vector3.up).normalized;
        Vector3 n2 = Vector3.Cross(n, el);
        yay.widthMultiplier = kalinlik;
        for (int i = 0; i <= YayN; i++) {
            float t = i / (float)YayN;
            float acc = t * tur * Mathf.PI * 2f;
            float r = yaricap * Mathf.Min(1f, Mathf.Min(t, 1f - t) * 14f + 0.35f);
            yay.SetPosition(i, a + el * (L * t) + (n * Mathf.Cos(acc) + n2 * Mathf.Sin(acc)) * r);
        }
    }
}

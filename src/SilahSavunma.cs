/*
 * Attaches a held weapon or shield to a character's hand and corrects the animated pose after the
 * Animator has run each frame. ElSilah places the held object either in the palm, using the finger
 * bones, or along the forearm. In the palm case it adds ElKavra, which curls the fingers once and
 * rewrites that curl every frame. BacakDuzelt spreads the thighs outward, SumoGovde keeps a
 * pulsing belly mesh above the waist, and PozSinir limits hip turn, torso lean, head turn and how
 * close the right hand gets to the head. SilahKacin turns the held object away from the torso and
 * head. Each component needs its Kur call before its LateUpdate does anything, and the execution
 * orders run PozSinir before default-order scripts and SilahKacin after them.
 */
using UnityEngine;

/// <summary>
/// Silahi/kalkani ele baglar: parmaklar bulunursa avuc ortasina oturtur,
/// bulunamazsa kol dogrultusunda ofsetle tutar.
/// </summary>
public class ElSilah : MonoBehaviour
{
    /// <summary>
    /// Hand bone the object follows; LateUpdate does nothing while it is null.
    /// </summary>
    public Transform el;
    public Transform kol;
    public Transform govde;
    /// <summary>
    /// When true, the fallback branch aims along govde.forward instead of along the forearm.
    /// </summary>
    public bool ileri;
    /// <summary>
    /// Offset applied in the object's rotated frame, so it turns with the grip direction.
    /// </summary>
    public Vector3 ofs;

    /// <summary>
    /// Finger roots set only by KurEl; a non-null orta selects palm placement in LateUpdate, and
    /// isaret and serce are then non-null as well.
    /// </summary>
    Transform orta;
    Transform isaret;
    Transform serce;

    /// <summary>
    /// Creates the holder under govde and positions it at once by calling LateUpdate, so it is
    /// already placed before the first frame renders.
    /// </summary>
    public static Transform Kur(string ad, Transform govde, Transform el, Transform kol,
                                 bool ileri, Vector3 ofs)
    {
        GameObject go = new GameObject(ad);
        go.transform.SetParent(govde, false);  // ElSilah LateUpdate'te her kare dunyaya gore kurar.
        ElSilah e = go.AddComponent<ElSilah>();
        e.el = el;
        e.kol = kol;
        e.govde = govde;
        e.ileri = ileri;
        e.ofs = ofs;
        e.LateUpdate();
        return go.transform;
    }

    /// <summary>
    /// Tries palm placement: when middle, index and pinky (or ring, if there is no pinky) are all
    /// found, the offset is dropped and the hand gets a full curl; otherwise orta is cleared so
    /// LateUpdate uses the forearm branch with yedekOfs.
    /// </summary>
    public static Transform KurEl(string ad, Transform govde, Transform el, Transform kol,
                                   Vector3 yedekOfs)
    {
        Transform asil = Kur(ad, govde, el, kol, false, yedekOfs);
        ElSilah e = asil.GetComponent<ElSilah>();
        e.orta = ElKavra.Parmak(el, "middle");
        e.isaret = ElKavra.Parmak(el, "index");
        e.serce = ElKavra.Parmak(el, "pinky");
        if (e.serce == null) e.serce = ElKavra.Parmak(el, "ring");
        if (e.orta != null && e.isaret != null && e.serce != null)
        {
            e.ofs = Vector3.zero;
            // The component check keeps a second call on the same hand from curling the fingers
            // again on top of the first curl.
            if (el.GetComponent<ElKavra>() == null)
                el.gameObject.AddComponent<ElKavra>().Kur(el, 1f);
        }
        else
        {
            e.orta = null;
        }
        e.LateUpdate();
        return e.transform;
    }

    public void LateUpdate()
    {
        if (el == null) return;

        if (orta != null)
        {
            // Palm frame: dir runs from the wrist to the middle finger root, ust is the
            // pinky-to-index line made perpendicular to dir, and side is perpendicular to both;
            // the Max guards the division when the two bones coincide.
            Vector3 dir = orta.position - el.position;
            float uzunluk = dir.magnitude;
            dir /= Mathf.Max(uzunluk, 1e-5f);
            Vector3 ust = Vector3.ProjectOnPlane(isaret.position - serce.position, dir).normalized;
            Vector3 side = Vector3.Cross(dir, ust).normalized;
            Quaternion rot = Quaternion.LookRotation(dir, ust);
            // Tutus bilege degil avuc ortasina dayanir.
            transform.rotation = rot;
            // Example: with a palm length of 0.1 the grip point sits 0.062 along the palm and
            // 0.038 to the side of the wrist.
            transform.position = el.position + dir * uzunluk * 0.62f + side * uzunluk * 0.38f + rot * ofs;
            return;
        }

        // Fallback: aim from kol to el, or along body forward when ileri is set or there is no
        // forearm bone; a near-zero vector also falls back to body forward.
        Vector3 dogrultu = (ileri || kol == null)
            ? govde.forward : el.position - kol.position;
        if (dogrultu.sqrMagnitude < 1e-6f) dogrultu = govde.forward;
        dogrultu.Normalize();
        // Aims within about 18 degrees of straight up or down switch the up hint to body forward,
        // because LookRotation needs an up vector that is not parallel to the direction.
        Vector3 up = Mathf.Abs(Vector3.Dot(dogrultu, Vector3.up)) > 0.95f
            ? govde.forward : Vector3.up;
        Quaternion tutus = Quaternion.LookRotation(dogrultu, up);
        transform.rotation = tutus;
        transform.position = el.position + tutus * ofs;
    }
}

/// <summary>
/// Parmaklari bir kez kivirip tutus pozuna getirir; kivrik pozu her kare
/// animasyonun ustune yeniden yazar.
/// </summary>
public class ElKavra : MonoBehaviour
{
    /// <summary>
    /// Returns the first direct child of the hand whose lowercased name contains ad; deeper bones
    /// are not searched.
    /// </summary>
    public static Transform Parmak(Transform el, string ad)
    {
        foreach (Transform c in el)
            if (c.name.ToLower().Contains(ad)) return c;
        return null;
    }

    /// <summary>Parmak kokunden uca giden eklem zinciri.</summary>
    static System.Collections.Generic.List<Transform> Zincir(Transform kok)
    {
        // Follows the first child at each level and stops before any bone whose name contains
        // "leaf" or ends in "_end", so those end markers are left out; a null root gives an empty
        // list.
        System.Collections.Generic.List<Transform> eklemler =
            new System.Collections.Generic.List<Transform>();
        Transform c = kok;
        while (c != null &&
               !c.name.ToLower().Contains("leaf") && !c.name.ToLower().EndsWith("_end"))
        {
            eklemler.Add(c);
            c = (c.childCount > 0) ? c.GetChild(0) : null;
        }
        return eklemler;
    }

    /// <summary>
    /// eklem and kivrik are parallel lists: index i holds a joint and the local rotation it had
    /// right after curling.
    /// </summary>
    private readonly System.Collections.Generic.List<Transform> eklem =
        new System.Collections.Generic.List<Transform>();
    private readonly System.Collections.Generic.List<Quaternion> kivrik =
        new System.Collections.Generic.List<Quaternion>();

    /// <summary>
    /// Builds the same palm frame as ElSilah, then curls each finger about an axis perpendicular to
    /// its first segment and the palm normal. oran scales every angle, so 0.5 gives the index
    /// finger 36, 42.5 and 27.5 degrees. The component disables itself when a required finger is
    /// missing.
    /// </summary>
    public void Kur(Transform el, float oran = 1f)
    {
        Transform orta = Parmak(el, "middle");
        Transform isaret = Parmak(el, "index");
        Transform serce = Parmak(el, "pinky") ?? Parmak(el, "ring");
        if (orta == null || isaret == null || serce == null)
        {
            enabled = false;
            return;
        }
        Vector3 palm = (orta.position - el.position).normalized;           // avuc EKSENI
        Vector3 ust = Vector3.ProjectOnPlane(isaret.position - serce.position, palm).normalized;
        Vector3 normal = Vector3.Cross(palm, ust).normalized;

        // Per finger: root, middle and tip joint angles in degrees; the thumb bends far less than
        // the others.
        foreach ((string ad, float kokAci, float ortaAci, float ucAci) in new (string, float, float, float)[]
                 {
                     ("index", 72f, 85f, 55f), ("middle", 78f, 88f, 55f),
                     ("ring", 82f, 88f, 55f), ("pinky", 86f, 85f, 55f),
                     ("thumb", 18f, 28f, 22f)
                 })
        {
            Transform k = Parmak(el, ad);
            if (k == null) continue;
            System.Collections.Generic.List<Transform> zincir = Zincir(k);
            if (zincir.Count < 2) continue;
            Vector3 dir0 = (zincir[1].position - zincir[0].position).normalized;
            Vector3 axis = Vector3.Cross(dir0, normal);
            // Mixing the palm direction into the thumb's axis changes the plane it closes in
            // compared with the other fingers.
            if (ad == "thumb") axis = Vector3.Cross(dir0, normal + palm * 0.6f);
            // A first segment parallel to the normal gives no usable axis, so that finger stays
            // uncurled.
            if (axis.sqrMagnitude < 1e-6f) continue;
            axis.Normalize();
            float[] aci = { kokAci * oran, ortaAci * oran, ucAci * oran };
            // Turning a joint about its own position carries its children along, so the bends add
            // up toward the fingertip; joints past the third are carried but not bent.
            for (int i = 0; i < zincir.Count && i < 3; i++)
                zincir[i].RotateAround(zincir[i].position, axis, aci[i]);
            // Local rotations are captured after all bends, so they hold the full curled pose.
            foreach (Transform mk in zincir)
            {
                eklem.Add(mk);
                kivrik.Add(mk.localRotation);
            }
        }
    }

    /// <summary>
    /// Overwrites whatever the Animator set for these joints each frame, holding the grip pose;
    /// destroyed joints are skipped.
    /// </summary>
    void LateUpdate()
    {
        for (int i = 0; i < eklem.Count; i++)
            if (eklem[i] != null) eklem[i].localRotation = kivrik[i];
    }
}

/// <summary>
/// Bacaklari kalcadan disari acar; animasyon bacagi degistirdiginde ayni aciyi yeniden uygular.
/// </summary>
public class BacakDuzelt : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance: the fraction of the measured rest spread that is applied as extra
    /// turn.
    /// </summary>
    public static float Oran = 0.4f;
    private Animator an;
    private Transform lu, ru, lf, rf;
    private float isaret = 1f;                      // donme YONU, Kur'da bir kez olculur
    private float aci;
    /// <summary>
    /// Thigh local rotations as left by the last correction; at the start they hold the default
    /// quaternion, so the first comparison fails and the correction runs.
    /// </summary>
    private Quaternion sonL, sonR;
    public float Aci => aci;

    /// <summary>zorla verilirse aci olculmez, bu deger kullanilir.</summary>
    public void Kur(Animator a, float zorla = float.NaN)
    {
        // Needs all four leg bones; with any of them missing the component disables itself.
        an = a;
        lu = a.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        ru = a.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        lf = a.GetBoneTransform(HumanBodyBones.LeftFoot);
        rf = a.GetBoneTransform(HumanBodyBones.RightFoot);
        if (lu == null || ru == null || lf == null || rf == null)
        {
            enabled = false;
            return;
        }
        Vector3 right = a.transform.right, up = a.transform.up, fwd = a.transform.forward;
        Vector3 dl = lf.position - lu.position, dr = rf.position - ru.position;
        // Angle of each foot outward from its thigh in the character's right/up plane; the average
        // times Oran is clamped to 0..9 degrees. Example: 10 degrees on each side gives 4.
        float l = Mathf.Atan2(-Vector3.Dot(dl, right), -Vector3.Dot(dl, up)) * Mathf.Rad2Deg;
        float r = Mathf.Atan2(Vector3.Dot(dr, right), -Vector3.Dot(dr, up)) * Mathf.Rad2Deg;
        aci = Mathf.Clamp((l + r) * 0.5f * Oran, 0f, 9f);
        // Fixes the turn sign from the rig's axes: -1 when a positive turn about forward swings
        // the down vector toward right, so the left thigh turns out to the left.
        isaret = Vector3.Dot(Quaternion.AngleAxis(1f, fwd) * -up, right) > 0f ? -1f : 1f;
        // A forced angle replaces the measured one unclamped and skips the check that disables the
        // component below 1 degree.
        if (!float.IsNaN(zorla)) { aci = zorla; return; }
        if (aci < 1) enabled = false;
    }

    void LateUpdate()
    {
        if (an == null || !an.enabled || lu == null) return;
        // Reapplying only after the Animator has rewritten the thighs keeps the turn from stacking
        // up frame after frame on a held pose.
        if (lu.localRotation == sonL && ru.localRotation == sonR)
            return;                                  // anim bacagi degismedi = sifir islem
        Vector3 axis = an.transform.forward;
        // Each thigh turns outward about the character's forward axis, and its foot turns back by
        // the same angle about itself so the foot keeps its world orientation; the right side uses
        // mirrored signs.
        lu.RotateAround(lu.position, axis, isaret * aci);
        lf.RotateAround(lf.position, axis, -isaret * aci);
        ru.RotateAround(ru.position, axis, -isaret * aci);
        rf.RotateAround(rf.position, axis, isaret * aci);
        sonL = lu.localRotation;
        sonR = ru.localRotation;
    }
}

/// <summary>
/// Sumo gobegi: belin biraz ustunde govdeyi izler ve hafifce salinir.
/// </summary>
public class SumoGovde : MonoBehaviour
{
    Transform bel, govde;
    float t;

    /// <summary>
    /// Parents the belly to the torso while keeping its world pose, then places it at once.
    /// </summary>
    public void Kur(Transform b, Transform g)
    {
        bel = b;
        govde = g;
        transform.SetParent(g, true);
        LateUpdate();
    }

    void LateUpdate()
    {
        if (bel == null || govde == null) return;
        t += Time.deltaTime;
        float olcek = govde.lossyScale.y;

        // Scaling the 0.10 lift by the torso's world height keeps the same proportion on resized
        // characters.
        transform.position = bel.position + Vector3.up * 0.10f * olcek;
        transform.rotation = govde.rotation;
        // b swings between 0.995 and 1.045 about every 0.9 seconds; width and depth grow by b
        // while height shrinks by it, around a 0.8 base scale.
        float b = 1.02f + Mathf.Sin(t * 7f) * 0.025f;
        transform.localScale = new Vector3(0.8f * b, 0.8f / b, 0.8f * b);
    }
}

/// <summary>
/// Pozu sinirlar: kalca donusu, govde egimi, bas donusu ve elin basa uzakligi.
/// </summary>
[DefaultExecutionOrder(-50)]
public class PozSinir : MonoBehaviour
{
    Animator an;
    Transform kalca, omurga, bas, omuz, el, bacakL, bacakR;
    /// <summary>
    /// Limits in degrees for forward lean, backward lean and hip turn, plus the minimum
    /// hand-to-head distance in metres at unit scale.
    /// </summary>
    float onMax, arkaMax, elMin, donMax;
    public bool zaferDahil;     // true: "Zafer" durumunda da el uzakligi sinirlanir
    public float basMax;        // >0: basin gogse gore donebilecegi en buyuk aci
    Transform gogus;
    /// <summary>
    /// Head rotation relative to the chest at setup, used as the neutral pose for basMax.
    /// </summary>
    Quaternion basDinlenme;
    bool basHazir;
    /// <summary>
    /// Reference forward in character space; it stays Vector3.forward when the thighs give no
    /// direction at setup.
    /// </summary>
    Vector3 yerelIleri = Vector3.forward;

    public void Kur(Animator a, float onMaxDer, float arkaMaxDer, float elMinMetre,
                     float donMaxDer = 55f)
    {
        an = a;
        onMax = onMaxDer;
        arkaMax = arkaMaxDer;
        elMin = elMinMetre;
        donMax = donMaxDer;
        kalca = a.GetBoneTransform(HumanBodyBones.Hips);
        omurga = a.GetBoneTransform(HumanBodyBones.Spine);
        bas = a.GetBoneTransform(HumanBodyBones.Head);
        omuz = a.GetBoneTransform(HumanBodyBones.RightUpperArm);
        el = a.GetBoneTransform(HumanBodyBones.RightHand);
        bacakL = a.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        bacakR = a.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        if (kalca == null || omurga == null || bas == null || bacakL == null || bacakR == null)
        {
            enabled = false;
            return;
        }
        // Forward is captured in character space, and only when the thighs are apart horizontally.
        // GovdeIleri returns a unit vector or zero.
        Vector3 ilk = GovdeIleri();
        if (ilk.sqrMagnitude > 0.5f)
            yerelIleri = an.transform.InverseTransformDirection(ilk);
        gogus = a.GetBoneTransform(HumanBodyBones.UpperChest)
             ?? a.GetBoneTransform(HumanBodyBones.Chest) ?? omurga;
        if (gogus != null) { basDinlenme = Quaternion.Inverse(gogus.rotation) * bas.rotation; basHazir = true; }
    }

    /// <summary>
    /// Body forward from the thighs: the horizontal left-to-right thigh vector crossed with world
    /// up.
    /// </summary>
    Vector3 GovdeIleri()
    {
        Vector3 rl = bacakR.position - bacakL.position;
        rl.y = 0f;
        return rl.sqrMagnitude < 1e-8f ? Vector3.zero : Vector3.Cross(rl.normalized, Vector3.up);
    }

    void LateUpdate()
    {
        if (an == null) return;
        Vector3 up = Vector3.up;
        Vector3 onBak = an.transform.TransformDirection(yerelIleri);
        onBak.y = 0f;
        onBak.Normalize();
        // kalca donusu
        Vector3 gov = GovdeIleri();
        if (gov.sqrMagnitude > 0.5f && donMax > 0f)
        {
            // If the thigh forward turns more than donMax from the reference, the hips turn back
            // by only the excess; example: 70 degrees against a 55 limit turns them back 15.
            // Forward is then read again for the lean check.
            float ex = Vector3.SignedAngle(onBak, gov, up);
            if (Mathf.Abs(ex) > donMax)
            {
                kalca.RotateAround(kalca.position, up, -(ex - Mathf.Sign(ex) * donMax));
                gov = GovdeIleri();
            }
        }
        if (gov.sqrMagnitude < 0.5f) gov = onBak;
        // govde egimi
        Vector3 govde = bas.position - kalca.position;
        if (govde.sqrMagnitude > 1e-6f)
        {
            // The allowed tilt blends from arkaMax when leaning straight back (on = -1) to onMax
            // when leaning straight forward (on = 1); a sideways lean gets their average.
            float us = Vector3.Angle(up, govde);
            Vector3 yat = Vector3.ProjectOnPlane(govde, up);
            float on = yat.sqrMagnitude > 1e-6f ? Vector3.Dot(yat.normalized, gov) : 0f;
            float izn = Mathf.Lerp(arkaMax, onMax, Mathf.Clamp01(on * 0.5f + 0.5f));
            if (us > izn)
            {
                // Rotating about Cross(torso, up) brings the torso toward vertical, and pivoting
                // the spine at the hips removes exactly the excess.
                Vector3 ax = Vector3.Cross(govde, up);
                if (ax.sqrMagnitude > 1e-8f)
                    omurga.RotateAround(kalca.position, ax.normalized, us - izn);
            }
        }
        // bas donusu
        if (basMax > 0f && basHazir)
        {
            // A head turned more than basMax from its setup pose relative to the chest is slerped
            // back onto the limit; example: 60 degrees with a 30 limit uses t = 0.5.
            Quaternion cur = Quaternion.Inverse(gogus.rotation) * bas.rotation;
            float fark = Quaternion.Angle(basDinlenme, cur);
            if (fark > basMax)
                bas.rotation = gogus.rotation * Quaternion.Slerp(basDinlenme, cur, basMax / fark);
        }
        // elin basa uzakligi
        if (el != null && omuz != null && elMin > 0f && (zaferDahil || !an.GetCurrentAnimatorStateInfo(0).IsName("Zafer")))
        {
            // The shoulder turns in 10-degree steps, at most seven, toward gov*0.6 - up (forward
            // and down) until the hand is at least elMin, scaled, from the head. This is skipped
            // in the layer-0 "Zafer" state unless zaferDahil is set.
            float olcek = an.transform.lossyScale.y;
            float minM = elMin * olcek;
            for (int i = 0; i < 7; i++)
            {
                if ((el.position - bas.position).magnitude >= minM) break;
                Vector3 ax = Vector3.Cross(el.position - omuz.position, gov * 0.6f - up);
                if (ax.sqrMagnitude < 1e-8f) break;
                omuz.RotateAround(omuz.position, ax.normalized, 10f);
            }
        }
    }
}

/// <summary>
/// Tutulan silah govdeye/basa girecekse onu govdeden disari dogru dondurur.
/// </summary>
[DefaultExecutionOrder(20)]
public class SilahKacin : MonoBehaviour
{
    Animator an;
    Transform bas, kalca, uc;
    Transform bacakL, bacakR;
    float guvenli;
    /// <summary>
    /// Blend weight of the avoidance turn; it moves toward 1 while a collision is predicted and
    /// back toward 0 otherwise.
    /// </summary>
    float w;
    Quaternion yerel0;
    Vector3 basSagYerel;
    bool basSagVar;
    /// <summary>
    /// Used when there is no tip point: twelve ring points around the mesh plus its centre at index
    /// 12, in this object's local space.
    /// </summary>
    Vector3[] halka;
    /// <summary>
    /// Torso segment from just above the hips to just past the head, rebuilt each frame.
    /// </summary>
    Vector3 A, B;
    float olcek;
    Vector3 sagYon = Vector3.right;

    /// <summary>
    /// Stores the rest local rotation and the character's right direction in the head's local
    /// space, so later frames follow head turns.
    /// </summary>
    public void Kur(Animator a, Transform ucNokta, float kullanilmiyor, float guvenliMesafe)
    {
        an = a;
        uc = ucNokta;
        guvenli = guvenliMesafe;
        yerel0 = transform.localRotation;
        bas = a.GetBoneTransform(HumanBodyBones.Head);
        kalca = a.GetBoneTransform(HumanBodyBones.Hips);
        bacakL = a.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        bacakR = a.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        if (bas == null || kalca == null)
        {
            enabled = false;
            return;
        }
        if (bacakL != null && bacakR != null)
        {
            Vector3 sag = bacakR.position - bacakL.position;
            sag.y = 0f;
            if (sag.sqrMagnitude > 1e-6f)
            {
                basSagYerel = bas.InverseTransformDirection(sag.normalized);
                basSagVar = true;
            }
        }
        if (uc == null)
        {
            // Uc noktasi yoksa mesin ince eksenine dik bir halka ornegi alinir.
            MeshFilter mf = GetComponentInChildren<MeshFilter>();
            if (mf == null || mf.sharedMesh == null)
            {
                enabled = false;
                return;
            }
            Bounds sinir = mf.sharedMesh.bounds;
            Vector3 ext = sinir.extents;
            // The ring lies in the plane of the two larger bounds axes, with a radius equal to the
            // larger extent along them.
            Vector3 ince = ext.x <= ext.y && ext.x <= ext.z ? Vector3.right
                : ext.y <= ext.z ? Vector3.up : Vector3.forward;
            Vector3 u1 = ince == Vector3.up ? Vector3.right : Vector3.up;
            Vector3 u2 = Vector3.Cross(ince, u1);
            Vector3 mutlak1 = new Vector3(Mathf.Abs(u1.x), Mathf.Abs(u1.y), Mathf.Abs(u1.z));
            Vector3 mutlak2 = new Vector3(Mathf.Abs(u2.x), Mathf.Abs(u2.y), Mathf.Abs(u2.z));
            float yaricap = Mathf.Max(Vector3.Dot(ext, mutlak1), Vector3.Dot(ext, mutlak2));
            halka = new Vector3[13];
            for (int i = 0; i < 12; i++)
            {
                float aci = i / 12f * 6.2832f;
                Vector3 nokta = sinir.center + (u1 * Mathf.Cos(aci) + u2 * Mathf.Sin(aci)) * yaricap;
                halka[i] = transform.InverseTransformPoint(mf.transform.TransformPoint(nokta));
            }
            halka[12] = transform.InverseTransformPoint(mf.transform.TransformPoint(sinir.center));
        }
    }

    /// <summary>
    /// Closest point on segment a-b to p, clamped to the ends, with the division guarded for a
    /// zero-length segment.
    /// </summary>
    static Vector3 Yakin(Vector3 a, Vector3 b, Vector3 p)
    {
        Vector3 ab = b - a;
        float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(1e-6f, ab.sqrMagnitude));
        return a + ab * t;
    }

    /// <summary>
    /// Returns the clearance for a trial rotation; any value below guvenli times scale counts as a
    /// collision.
    /// </summary>
    float Bosluk(Quaternion rot)
    {
        Vector3 kok = transform.position;
        float enAz = 1e9f;
        float esik = guvenli * olcek;
        if (uc != null)
        {
            Vector3 yon = rot * Vector3.up;
            // Six points out to 1.35 times the tip distance are checked. Near or above the head
            // the sideways offset counts, with 0.3 m mapping to the threshold; lower down the
            // torso distance counts, with 0.14 m mapping to it. Example: guvenli 0.2 at scale 1,
            // 0.07 from the torso gives 0.1.
            float boy = Vector3.Distance(kok, uc.position) * 1.35f;
            for (int k = 1; k <= 6; k++)
            {
                Vector3 n = kok + yon * boy * k / 6f;
                float mesafe;
                if (n.y > bas.position.y - 0.15f * olcek)
                    mesafe = Mathf.Abs(Vector3.Dot(n - bas.position, sagYon)) * (esik / (0.3f * olcek));
                else
                    mesafe = (n - Yakin(A, B, n)).magnitude * (esik / (0.14f * olcek));
                enAz = Mathf.Min(enAz, mesafe);
            }
            return enAz;
        }

        Vector3 s = transform.lossyScale;
        // Ring points nearer the root than three quarters of the centre-to-first-point distance
        // are skipped; the rest are measured against the torso segment.
        float ic = (Vector3.Scale(halka[0], s) - Vector3.Scale(halka[12], s)).magnitude * 0.75f;
        for (int q = 0; q < 12; q++)
        {
            Vector3 r = rot * Vector3.Scale(halka[q], s);
            if (r.magnitude < ic) continue;
            Vector3 p = kok + r;
            enAz = Mathf.Min(enAz, (p - Yakin(A, B, p)).magnitude);
        }
        Vector3 merkez = kok + rot * Vector3.Scale(halka[12], s);
        Vector3 p0 = kok + rot * Vector3.Scale(halka[0], s);
        Vector3 p3 = kok + rot * Vector3.Scale(halka[3], s);
        // Two ring points a quarter turn apart define the disc plane, and the crossing point of
        // the segment comes from interpolating the signed distances da and db.
        Vector3 normal = Vector3.Cross(p0 - merkez, p3 - merkez);
        float yaricap = (p0 - merkez).magnitude;
        if (normal.sqrMagnitude > 1e-10f)
        {
            normal.Normalize();
            float da = Vector3.Dot(A - merkez, normal);
            float db = Vector3.Dot(B - merkez, normal);
            // Govde ekseni halka diskini kesiyorsa bosluk yok.
            if (da * db < 0f && (A + (B - A) * (da / (da - db)) - merkez).magnitude < yaricap)
                enAz = Mathf.Min(enAz, 0f);
        }
        return enAz;
    }

    void LateUpdate()
    {
        if (an == null) return;
        // Restoring the rest rotation first makes each result depend on the current pose and not
        // on last frame's turn.
        transform.localRotation = yerel0;
        if (basSagVar)
        {
            Vector3 sag = bas.TransformDirection(basSagYerel);
            sag.y = 0f;
            if (sag.sqrMagnitude > 1e-6f) sagYon = sag.normalized;
        }
        olcek = an.transform.lossyScale.y;
        float esik = guvenli * olcek;
        Vector3 eksen = (bas.position - kalca.position).normalized;
        A = kalca.position + eksen * 0.12f * olcek;
        B = bas.position + eksen * 0.22f * olcek;
        Quaternion simdi = transform.rotation;
        bool carpar = Bosluk(simdi) < esik;
        // At 9 per second the blend goes from 0 to 1 in about 0.11 seconds.
        w = Mathf.MoveTowards(w, carpar ? 1f : 0f, Time.deltaTime * 9f);
        if (w <= 0f) return;

        Vector3 kok = transform.position;
        Vector3 ileriYon = uc != null
            ? simdi * Vector3.up
            : (simdi * Vector3.Scale(halka[12], transform.lossyScale)).normalized;
        // Outward is the horizontal direction from the torso segment to the root, or the
        // character's right when the root lies on the axis.
        Vector3 disari = kok - Yakin(A, B, kok);
        disari.y = 0f;
        if (disari.sqrMagnitude < 0.0001f) disari = sagYon;
        disari.Normalize();

        Quaternion enIyi = simdi;
        float enIyiPuan = -1e9f;
        // Forty candidates: five elevations from -70 to 70 degrees times eight headings from -135
        // to 180 degrees around outward; each turns the current pointing direction onto the
        // candidate.
        for (int dikey = -2; dikey <= 2; dikey++)
        {
            for (int yatay = -3; yatay <= 4; yatay++)
            {
                float egim = dikey * 35f * Mathf.Deg2Rad;
                Vector3 hedef = Quaternion.AngleAxis(yatay * 45f, Vector3.up) * disari * Mathf.Cos(egim)
                    + Vector3.up * Mathf.Sin(egim);
                Quaternion aday = Quaternion.FromToRotation(ileriYon, hedef) * simdi;
                // Clearance is capped at 1.1 times the threshold and weighted by 6, so every clear
                // candidate scores 6.6 plus its alignment; among clear candidates the smallest
                // turn wins.
                float puan = Mathf.Min(Bosluk(aday), esik * 1.1f) / esik * 6f + Vector3.Dot(hedef, ileriYon);
                if (puan > enIyiPuan)
                {
                    enIyiPuan = puan;
                    enIyi = aday;
                }
            }
        }
        transform.rotation = Quaternion.Slerp(simdi, enIyi, w);
    }
}

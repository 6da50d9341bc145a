/*
 * Runs after animation each frame: it resets this object's local rotation, then blends up to three
 * pose corrections chosen from the Animator's state. These are a hit pose with tip-angle and
 * head-clearance limits, an idle lean outward from the hips, and aiming from the left hand in
 * "Yetenek". Kur must run first, storing the base rotation and the bones LateUpdate reads. Each
 * correction has its own weight easing between 0 and 1, so state changes fade instead of snapping.
 */
using UnityEngine;

[DefaultExecutionOrder(20)]
public class CekicDurus : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: VurusAci is a local Euler pose, MinSapAci an angle in degrees, and
    /// BasPay a distance multiplied by the character's y scale.
    /// </summary>
    public static Vector3 VurusAci = new Vector3(-8f, 0f, -35f);
    public static float   MinSapAci = 65f;
    public static float   BasPay    = 0.45f;

    Animator an;
    Transform uc, solEl, kalca;
    Quaternion yerel0;

    float wBekle, wIki, wVur;

    // Kol ile uç arasındaki açı ve uç ile baş arasındaki mesafe için kemikler.
    Transform dirsek, bas, elKemik;

    public void Kur(Animator a, Transform ucNokta)
    {
        an = a; uc = ucNokta;
        yerel0 = transform.localRotation;
        solEl  = a.GetBoneTransform(HumanBodyBones.LeftHand);
        kalca  = a.GetBoneTransform(HumanBodyBones.Hips);
        dirsek = a.GetBoneTransform(HumanBodyBones.RightLowerArm);
        bas    = a.GetBoneTransform(HumanBodyBones.Head);
        elKemik= a.GetBoneTransform(HumanBodyBones.RightHand);
        // The idle and skill blocks use solEl and kalca without null checks, so the component
        // switches itself off when either bone is missing; the other three bones only gate the
        // hit-pose limits.
        if (solEl == null || kalca == null) enabled = false;
    }

    void LateUpdate()
    {
        if (an == null) return;

        // Resetting first keeps the world-space rotations below from piling up frame after frame.
        transform.localRotation = yerel0;

        var st = an.GetCurrentAnimatorStateInfo(0);
        // İkinci katman "Bos" durumunda değilse bekleme pozu uygulanmaz.
        bool bosKat = an.layerCount < 2 || an.GetCurrentAnimatorStateInfo(1).IsName("Bos");
        bool bekle  = (st.IsName("Hareket") && bosKat && !an.IsInTransition(0));
        bool iki    = st.IsName("Yetenek");

        // Idle fades in at 3.5 per second (about 0.29 s) but out at 10 per second, so leaving it
        // is quicker than entering.
        wBekle = Mathf.MoveTowards(wBekle, bekle ? 1f : 0f, Time.deltaTime * (bekle ? 3.5f : 10f));
        wIki    = Mathf.MoveTowards(wIki,  iki    ? 1f : 0f, Time.deltaTime * 10f);
        // Bekleme ve yetenek dışındaki tüm durumlar vuruş pozu sayılır.
        float vurHedef = (!bekle && !iki) ? 1f : 0f;
        wVur = Mathf.MoveTowards(wVur, vurHedef, Time.deltaTime * 8f);

        if (wVur > 0f)
            transform.localRotation = Quaternion.Slerp(yerel0, Quaternion.Euler(VurusAci), wVur);

        var kok = transform.position;

        if (wVur > 0f && dirsek != null && bas != null && elKemik != null)
        {
            Vector3 kolD = (elKemik.position - dirsek.position).normalized;
            Vector3 ucD  = (uc.position - elKemik.position).normalized;
            float sapma = Vector3.Angle(kolD, ucD);
            // Example: at 40 degrees with wVur 1 the object turns 25 degrees about the axis normal
            // to both directions; when they are parallel the character's right axis is used
            // instead.
            if (sapma < MinSapAci)
            {
                Vector3 ek = Vector3.Cross(kolD, ucD);
                if (ek.sqrMagnitude < 1e-6f) ek = an.transform.right;
                transform.rotation = Quaternion.AngleAxis((MinSapAci - sapma) * wVur, ek.normalized) * transform.rotation;
            }

            float temasMesafesi = BasPay * an.transform.lossyScale.y;
            // At most six 8-degree steps (48 degrees at full weight), stopping once the tip is
            // BasPay times scale away from the head or the axis degenerates.
            for (int i = 0; i < 6; i++)
            {
                var toUc = uc.position - bas.position;
                if (toUc.magnitude >= temasMesafesi) break;
                Vector3 ecDir = (uc.position - elKemik.position).normalized;
                Vector3 ax = Vector3.Cross(ecDir, toUc.normalized);
                if (ax.sqrMagnitude < 1e-6f) break;
                transform.rotation = Quaternion.AngleAxis(8f * wVur, ax.normalized) * transform.rotation;
            }
        }

        if (wBekle > 0f)
        {
            float boy = Vector3.Distance(kok, uc.position) + 0.1f * an.transform.lossyScale.y;
            var y = kok - kalca.position; y.y = 0;
            y = y.sqrMagnitude < 1e-5f ? an.transform.right : y.normalized;
            // Example: pivot 0.83 above the character root and boy 1.0 give coz 0.8, so the up
            // axis points 0.8 down and 0.6 outward from the hips.
            float coz = Mathf.Clamp(
                (kok.y - an.transform.position.y - 0.03f) / Mathf.Max(0.05f, boy),
                0.2f, 0.985f);
            var hedef = Vector3.down * coz + y * Mathf.Sqrt(1f - coz*coz);
            var hedefRot = Quaternion.FromToRotation(transform.up, hedef) * transform.rotation;
            transform.rotation = Quaternion.Slerp(transform.rotation, hedefRot, wBekle);
        }

        if (wIki > 0f)
        {
            var t = kok - solEl.position;
            // Skipped when the left hand sits within 5 percent of scale of the pivot, where the
            // direction vector is nearly zero.
            if (t.magnitude > 0.05f * an.transform.lossyScale.y)
            {
                var hedefRot = Quaternion.FromToRotation(transform.up, t.normalized) * transform.rotation;
                transform.rotation = Quaternion.Slerp(transform.rotation, hedefRot, wIki);
            }
        }
    }
}

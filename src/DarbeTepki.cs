/*
 * Adds a springy hit reaction on top of a humanoid's animated pose. Vur sets a lean about a
 * horizontal axis across the hit plus a random twist, and each LateUpdate advances two damped
 * springs and rotates the spine, chest, neck and head by shares of the current angles.
 */
using UnityEngine;

// Vurulunca bel-göğüs-boyun-baş kemiklerini vuruş yönüne eğip buran, yay gibi sönen tepki
[DefaultExecutionOrder(-50)]
public class DarbeTepki : MonoBehaviour
{
    Transform bel, gogus, boyun, bas;
    Vector3 eksen; float aci, hiz, burgu, burguHiz;

    public void Kur(Animator an)
    {
        if (an == null || !an.isHuman) { enabled = false; return; }
        bel = an.GetBoneTransform(HumanBodyBones.Spine);
        gogus = an.GetBoneTransform(HumanBodyBones.Chest);
        boyun = an.GetBoneTransform(HumanBodyBones.Neck);
        bas = an.GetBoneTransform(HumanBodyBones.Head);
        if (bel == null) enabled = false;
    }

    public void Vur(Vector3 yon, float guc)
    {
        yon.y = 0;
        if (yon.sqrMagnitude < 0.0001f) return;
        yon.Normalize();
        eksen = Vector3.Cross(Vector3.up, yon);
        // Hits stack 13 degrees per unit of guc up to 26, so two hits at guc 1 give 13 and then
        // 26; a negative swing is first reset to 0.
        aci = Mathf.Min(26f, Mathf.Max(aci, 0) + 13f * guc);
        hiz = 60f * guc;
        burgu = Random.Range(7f, 13f) * guc * (Random.value < 0.5f ? -1 : 1);
        burguHiz = 0;
    }

    void LateUpdate()
    {
        if (bel == null) return;
        // Capping the step at 1/30 s keeps the stiff springs from overshooting on long frames.
        float dt = Mathf.Min(Time.deltaTime, 1f / 30f);
        if (dt > 0)
        {
            hiz += (-aci * 150f - hiz * 13f) * dt;
            aci += hiz * dt;
            burguHiz += (-burgu * 120f - burguHiz * 14f) * dt;
            burgu += burguHiz * dt;
        }
        // Once both springs have settled, the bones are left to the animation alone.
        if (Mathf.Abs(aci) < 0.05f && Mathf.Abs(burgu) < 0.05f && Mathf.Abs(hiz) < 1f) return;
        Uygula(bel, 0.4f);
        if (gogus != null) Uygula(gogus, 0.3f);
        if (boyun != null) Uygula(boyun, 0.25f);
        if (bas != null) Uygula(bas, 0.45f);
    }

    void Uygula(Transform t, float pay)
    {
        t.rotation = Quaternion.AngleAxis(aci * pay, eksen) * Quaternion.AngleAxis(burgu * pay, Vector3.up) * t.rotation;
    }
}

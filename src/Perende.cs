using UnityEngine;

/// Takla: birimin modelini yan ekseni çevresinde öne döndürür, bitince eski hâline koyar
/// (Akrobat'ın "Takla Hücumu"). Unit her karede kök dönüşünü yazdığı için LateUpdate'te uygulanır.
public class Perende : MonoBehaviour {
    Unit u;
    Transform model;
    Quaternion bas;
    Vector3 basPos;
    float t, sure, tur;
    bool donuyor;

    /// Birimin taklası; modeli yoksa null.
    public static Perende Ekle(Unit u) {
        if (u == null || u.rig == null || u.rig.model == null) return null;
        Perende p = u.GetComponent<Perende>();
        if (p == null) p = u.gameObject.AddComponent<Perende>();
        p.u = u;
        return p;
    }

    /// sure saniyede tur kez tam döner; yeniden çağrılırsa takla baştan başlar.
    public void Basla(float sure, float tur) {
        if (!donuyor || model != u.rig.model) { model = u.rig.model; bas = model.localRotation; basPos = model.localPosition; }
        this.sure = Mathf.Max(0.01f, sure); this.tur = tur; t = 0f; donuyor = true;
    }

    void LateUpdate() {
        if (!donuyor) return;
        // Birim öldüyse ya da modeli değiştiyse (enfekte) takla kesilir.
        if (u == null || u.dead || u.rig == null || model == null || u.rig.model != model) { Bitir(); return; }
        t += Time.deltaTime;
        if (t >= sure) { Bitir(); return; }
        // Ortada hızlı, başta ve sonda yumuşak; pozitif X açısı öne devrilme.
        float a = 360f * tur * Mathf.SmoothStep(0f, 1f, t / sure);
        Quaternion d = Quaternion.AngleAxis(a, Vector3.right);
        // Dönüş gövdenin ortası çevresinde: ayaklar değil bel ekseni.
        Vector3 merkez = new Vector3(0f, 0.9f * u.rig.scale, 0f);
        model.localRotation = d * bas;
        model.localPosition = merkez + d * (basPos - merkez);
    }

    void Bitir() {
        donuyor = false;
        if (model != null) { model.localRotation = bas; model.localPosition = basPos; }
    }
}

using System.Collections.Generic;
using UnityEngine;

// Ölen canavarın modelinin kopyası; ölüm animasyonunu oynar ya da devrilir, sonra zemine gömülüp silinir
public class Ceset : MonoBehaviour
{
    Vector3 hiz, ekseni; float t, omur, devrilme; bool animli; Quaternion bas;
    static readonly List<Ceset> hepsi = new List<Ceset>();

    /// <summary>
    /// localScale gets the world scale, so the size matches only when the new parent has unit
    /// scale.
    /// </summary>
    public static void Olustur(Transform model, Transform parent, Vector3 itme, bool buyuk)
    {
        if (model == null) return;
        var go = Instantiate(model.gameObject, parent);
        go.name = "Ceset";
        go.transform.position = model.position;
        go.transform.rotation = model.rotation;
        go.transform.localScale = model.lossyScale;
        foreach (var l in go.GetComponentsInChildren<Light>()) Destroy(l.gameObject);

        var c = go.AddComponent<Ceset>();
        c.hiz = itme;
        c.omur = buyuk ? 6f : 4.5f;
        c.bas = go.transform.rotation;
        // Ölüm animasyonu varsa onu oynat, yoksa gövde devrilir
        var an = go.GetComponentInChildren<Animator>();
        // The animated path needs a controller and an "Olum" state on layer 0. Otherwise the
        // Animator is switched off so it cannot undo the tipping.
        if (an != null && an.runtimeAnimatorController != null && an.HasState(0, Animator.StringToHash("Olum")))
        { an.cullingMode = AnimatorCullingMode.AlwaysAnimate; an.speed = 1f; an.SetTrigger("Olum"); c.animli = true; }
        else if (an != null) an.enabled = false;
        hepsi.Add(c);
        // At most 24 bodies: the oldest go first, and entries already destroyed are just removed.
        while (hepsi.Count > 24) { if (hepsi[0] != null) Destroy(hepsi[0].gameObject); hepsi.RemoveAt(0); }
    }

    // Yeni oyunda eskiler kalmasın
    public static void Temizle()
    {
        foreach (var c in hepsi) if (c != null) Destroy(c.gameObject);
        hepsi.Clear();
    }

    void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        transform.position += hiz * dt;
        hiz = Vector3.Lerp(hiz, Vector3.zero, Mathf.Min(1, dt * 6));
        if (!animli)
        {
            devrilme = Mathf.Min(1, devrilme + dt * 3.2f);
            // Tips around an axis across the push, falling away from it, and keeps that axis once the
            // push dies down. A body never pushed uses its forward, then right as a fallback.
            if (hiz.sqrMagnitude > 0.01f || ekseni == Vector3.zero)
                ekseni = Vector3.Cross(Vector3.up, hiz.sqrMagnitude > 0.01f ? hiz.normalized : transform.forward);
            // Built from the starting rotation each frame, so the tilt never accumulates past 85
            // degrees.
            transform.rotation = Quaternion.AngleAxis(-85f * Mathf.SmoothStep(0, 1, devrilme), ekseni.sqrMagnitude > 0.01f ? ekseni.normalized : transform.right) * bas;
        }
        if (t > omur - 1.4f) transform.position += Vector3.down * dt * 0.7f; // son saniyelerde zemine gömülür
        if (t > omur) { hepsi.Remove(this); Destroy(gameObject); }
    }
}

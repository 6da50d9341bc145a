/*
 * Plays the arrival effect for a gifted helper, chosen by its character id, and runs the juggler's
 * club rain. LobutYagmuru collects living enemies in range, sorts them nearest first and starts
 * one Lobut coroutine per club on Game, each delayed 0.09 s more than the previous. Each coroutine
 * drops its club over its target for DusmeSure seconds, then removes it and hits every living unit
 * of another team inside the impact circle. Which units take damage is decided from g.units at the
 * moment of impact, not when the spell is cast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Özel efektler: hediyeyle gelen yardımcının girişi ve Jonglör'ün "Lobut Yağmuru".
public static class OzelEfekt
{
    const float LobutMenzil = 14f, DusmeSure = 0.4f, DusmeYukseklik = 7f, LobutAlan = 1.2f;
    static readonly Color[] Konfeti = { KA.Hex("ff4d6d"), KA.Hex("ffd23c"), KA.Hex("4fc3ff"), KA.Hex("7dff5a") };

    /// Hediyeyle gelen yardımcının rolüne göre giriş efekti (toz ve halka MuttefikDogur'da zaten çıkar).
    public static void Giris(Game g, Unit u)
    {
        if (g == null || u == null || u.ch == null) return;
        Vector3 p = new Vector3(u.x, 0.15f, u.z);
        switch (u.ch.id)
        {
            case "sihirbaz": // duman bulutundan belirir
                for (int i = 0; i < 8; i++)
                    Fx.I.Toz(p + new Vector3(Random.Range(-0.6f, 0.6f), 0.2f, Random.Range(-0.6f, 0.6f)),
                        new Vector3(Random.Range(-1f, 1f), Random.Range(0.8f, 1.8f), Random.Range(-1f, 1f)), Random.Range(1f, 1.6f), Random.Range(0.8f, 1.2f), 0.4f);
                Fx.I.Burst(p + Vector3.up, new Color(0.75f, 0.6f, 1f), 30, 5f);
                break;
            case "palyaco": // konfeti
                for (int i = 0; i < Konfeti.Length; i++) Fx.I.Burst(p + Vector3.up * 1.4f, Konfeti[i], 12, 7f);
                break;
            case "sumo": // ağır adım: yer sarsılır
                Fx.I.Ring(p, 3f, KA.Hex("ffb020"), 0.45f);
                Fx.I.Burst(p, new Color(0.85f, 0.8f, 0.7f), 20, 6f);
                g.shake = Mathf.Max(g.shake, 0.4f);
                break;
            case "akrobat": // havadan taklayla iner
                // Sync is called after setting height and upward speed so that the unit starts the
                // jump from 2.2 in the air.
                u.y = 2.2f; u.vy = 3f; u.Sync();
                Perende pr = Perende.Ekle(u);
                // Havada kalma: 2.2 + 3t - 12t² = 0 → t ≈ 0.57 sn (yerçekimi 24); takla inişte biter.
                if (pr != null) pr.Basla(0.57f, 1f);
                break;
            default: // jonglör, boksör: kendi rengiyle parlar
                Fx.I.Burst(p + Vector3.up, u.ch.col, 24, 6f);
                for (int i = 0; i < 6; i++)
                    Fx.I.Spark(p + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.3f, 1.8f), Random.Range(-0.5f, 0.5f)), u.ch.col);
                break;
        }
    }

    /// Jonglör'ün "Lobut Yağmuru": src'ye en yakın düşmanların üstüne n lobut düşer. Her isabetin
    /// hasarı g.DmgOf(src, mult) ile, oyunun kendi vuruşuyla (Knock + Hurt) verilir.
    public static void LobutYagmuru(Game g, Unit src, int n, float mult, Color col)
    {
        if (g == null || src == null || n <= 0) return;
        List<Unit> hedefler = new List<Unit>();
        for (int i = 0; i < g.units.Count; i++)
        {
            Unit o = g.units[i];
            // Adding o.r to the range lets large units count as soon as their edge is within 14
            // units.
            if (!o.dead && o.team != src.team && src.Dist(o) < LobutMenzil + o.r) hedefler.Add(o);
        }
        // Nearest first; with i % Count, five clubs on two targets land on targets 0, 1, 0, 1, 0.
        hedefler.Sort((a, b) => src.Dist(a).CompareTo(src.Dist(b)));
        // Maçın kökü: maç temizlenince havadaki lobutlar da gider.
        Transform kok = src.transform.parent;
        for (int i = 0; i < n; i++)
        {
            // Hedef azsa lobutlar en yakınlara yeniden düşer; hiç yoksa önüne sıra hâlinde.
            Unit h = hedefler.Count > 0 ? hedefler[i % hedefler.Count] : null;
            // The offset centres the row on the caster's facing: with n = 3 it is -0.9, 0 and 0.9,
            // placed 4 units ahead.
            float yan = (i - (n - 1) / 2f) * 0.9f, c = Mathf.Cos(src.ang), s = Mathf.Sin(src.ang);
            Vector3 p = h != null ? h.Pos : new Vector3(src.x + c * 4f - s * yan, 0f, src.z + s * 4f + c * yan);
            g.StartCoroutine(Lobut(g, src, src.team, kok, h, p, i * 0.09f, mult, col));
        }
    }

    /// <summary>
    /// The team is taken when the spell is cast, so the hit test below does not read it from src.
    /// </summary>
    static IEnumerator Lobut(Game g, Unit src, int takim, Transform kok, Unit h, Vector3 p, float gecikme, float mult, Color col)
    {
        for (float t = 0f; t < gecikme; t += Time.deltaTime) yield return null;
        // The target may have moved during the delay, so its current position is read again.
        if (h != null && !h.dead) p = h.Pos;
        Vector3 ust = p + Vector3.up * DusmeYukseklik;
        GameObject go = Lunapark.Koy("lobut", kok, ust, Random.value * 360f, 1.6f);
        // If Lunapark.Koy returns null, a small coloured cylinder is used as the club instead.
        if (go == null) go = Models.Prim(PrimitiveType.Cylinder, kok, ust, new Vector3(0.16f, 0.3f, 0.16f), Models.Mat(col, 2f));
        Quaternion r0 = go.transform.rotation;
        float don = Random.Range(540f, 900f);
        for (float t = 0f; t < DusmeSure; t += Time.deltaTime)
        {
            if (go == null) yield break;
            // Hedef kaçarsa lobut onu izler; ivmeli düşüş.
            if (h != null && !h.dead) p = h.Pos;
            float f = t / DusmeSure;
            // The height is 0.3 + 7(1 - f²), so it falls faster and faster: 7.3 at f = 0, 5.55 at
            // f = 0.5 and close to 0.3 at the end.
            go.transform.position = p + Vector3.up * (0.3f + DusmeYukseklik * (1f - f * f));
            // Spinning at don degrees per second for 0.4 s gives about 216 to 360 degrees of turn
            // in total.
            go.transform.rotation = Quaternion.AngleAxis(don * t, Vector3.right) * r0;
            yield return null;
        }
        if (go == null) yield break;
        Object.Destroy(go);
        Fx.I.Burst(p + Vector3.up * 0.5f, col, 16, 6f);
        Fx.I.Ring(p + Vector3.up * 0.15f, LobutAlan, col, 0.25f);
        bool vurdu = false;
        for (int i = 0; i < g.units.Count; i++)
        {
            Unit o = g.units[i];
            if (o.dead || o.team == takim) continue;
            float dx = o.x - p.x, dz = o.z - p.z;
            // Squared distances are compared, so a unit with r = 0.5 is hit within 1.7 units of
            // the impact point.
            if (dx * dx + dz * dz > (LobutAlan + o.r) * (LobutAlan + o.r)) continue;
            bool kr;
            // Damage and critical hit are rolled separately for each unit that is hit.
            float hs = g.DmgOf(src, mult, out kr);
            o.Knock(dx, dz, 6f);
            if (!o.boss) o.stun = Mathf.Max(o.stun, 0.3f);
            g.Hurt(o, hs, src, kr);
            vurdu = true;
        }
        // The camera shakes only when the player cast the spell and at least one unit was hit.
        if (vurdu && src != null && src.isPlayer) g.shake = Mathf.Max(g.shake, 0.25f);
    }
}

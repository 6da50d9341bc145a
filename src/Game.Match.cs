/*
 * Runs the match-side rules of the game: reviving and placing units by mode, switching a fighter's
 * class, adding crates, pickups and traps, resolving area hits and sliding collisions, using the
 * player's held item, filling a wave's spawn queue, paying out gold at the end of a match, and the
 * per-frame Update that either animates the menu stage or hands off to Tick. The methods share the
 * lists units, obs, kasalar, picks and tuzaklar. A crate's box is also stored in obs, so placement
 * checks through InObs see it, and it is taken back out when the crate breaks. Camera shake is a
 * shared value that hits only raise, and the two item slots in esya are kept packed so that slot 0
 * empties first.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;

public partial class Game : MonoBehaviour {
    /// <summary>
    /// Places a dead unit by mode, applies any pending class choice for the player, then restores
    /// health and brief invulnerability. Position must be set before Resolve and Sync at the end.
    /// </summary>
    void Respawn(Unit e) {
        // TikTok modunda oyuncunun dönüşü sesli duyurulur.
        if (e.isPlayer && tiktok) {
            Ses.YeniUI("donus", 0.6f);
            Spiker.Soyle("kalkti");
        }
        // In normal team play, units return to their own side: team 1 at z = 21, every other team
        // at z = -21, with up to one unit of sideways jitter from spawnX.
        if (!zombieMode) {
            e.x = e.spawnX + UnityEngine.Random.Range(-1f, 1f);
            e.z = e.team == 1 ? 21f : -21f;
        } else if (tiktok) {
            // TikTok modu: herkes ortaya yakın doğar.
            e.x = UnityEngine.Random.Range(-2f, 2f);
            e.z = UnityEngine.Random.Range(-2f, 2f);
        } else if (salgin) {
            if (e.team == 0) EnfekteYap(e);
            // Kapı noktası varsa orada, yoksa rastgele bir kenarın önünde yeniden doğar.
            if (Lunapark.KapiNoktasi(out float kx, out float kz)) {
                e.x = kx; e.z = kz;
            } else {
                // Edge fallback: edges 0 and 1 fix x at -37 or 37 and use the random a for z;
                // edges 2 and 3 fix z and use a for x. For example, kenar = 2 and a = 5 gives (5,
                // -37).
                int kenar = UnityEngine.Random.Range(0, 4);
                float a = UnityEngine.Random.Range(-28.8f, 28.8f);
                float o = 37f; // her kenarın önü de aynı uzaklıkta
                e.x = kenar == 0 ? -o : kenar == 1 ? o : a;
                e.z = kenar == 2 ? -o : kenar == 3 ? o : a;
            }
        } else {
            Unit yakin = null;
            foreach (Unit u in units) if (!u.isZombie && !u.dead) { yakin = u; break; }
            // If no living non-zombie is left to spawn beside, the unit is not revived; resp is
            // set to 1 and the method returns before any of the revival steps below.
            if (yakin == null) { e.resp = 1f; return; }
            e.x = yakin.x + UnityEngine.Random.Range(-1.5f, 1.5f);
            e.z = yakin.z + UnityEngine.Random.Range(-1.5f, 1.5f);
        }
        // Seçilen sınıf yeniden doğunca uygulanır.
        if (e.isPlayer && !salgin) {
            // The class is switched only if a choice is pending and differs from the current one.
            // sinifSec is cleared either way, so a choice is used at most once.
            if (sinifSec >= 0 && KA.Chars[sinifSec] != e.ch) SinifDegis(e, sinifSec);
            sinifSec = -1;
        }
        // This runs after SinifDegis on purpose: hp is filled from the maxhp that the new class
        // has just set.
        e.dead = false; e.hp = e.maxhp;
        e.inv = e.isPlayer ? 2.5f : 1.8f;
        e.kx = e.kz = 0; e.stun = 0;
        e.gameObject.SetActive(true);
        e.Resolve(); e.Sync();
        Fx.I.Ring(new Vector3(e.x, 0.15f, e.z), 2f, salgin ? Enfekte : Color.white, 0.4f);
        if (salgin && e.isPlayer) Text(new Vector3(e.x, 2.8f, e.z), "ARKADAŞLARINI YAKALA!", Enfekte, true);
    }
    /// <summary>
    /// Swaps a unit's class in place by rebuilding its model and resetting its class stats and
    /// cooldowns. It does not touch hp, so callers must refill it themselves, as Respawn does.
    /// </summary>
    void SinifDegis(Unit e, int idx) {
        CharDef k = KA.Chars[idx];
        // The old model is destroyed before the new rig is built, so only one model stays under
        // the unit.
        if (e.rig != null && e.rig.model != null) Destroy(e.rig.model.gameObject);
        e.ch = k; e.lw = KA.Lw(idx); e.lo = KA.Lo(idx);
        // Max health is the class base scaled by the multiplier for the unit's lo value and
        // rounded; for example, 300 × 1.15 gives 345.
        e.maxhp = Mathf.Round(k.hp * KA.OMul(e.lo));
        e.spd = k.spd; e.adim = 0; e.sarj = 0; e.cd = e.scd = 0;
        e.rig = Models.BuildFighter(e.transform, k, e.lw, e.lo, e.gor);
        Banner(k.role.ToUpper());
    }

    #region Nesneler & tuzaklar

    /// <summary>
    /// Point test against every obstacle rectangle grown by pad on all sides. The bounds are
    /// strict, so a point exactly on a grown edge counts as outside.
    /// </summary>
    bool InObs(float x, float z, float pad) {
        for (int i = 0; i < obs.Count; i++) {
            Obs o = obs[i];
            if (x > o.x0 - pad && x < o.x1 + pad && z > o.z0 - pad && z < o.z1 + pad) return true;
        }
        return false;
    }

    /// <summary>
    /// Spawns a pickup marker at height 0.9. Types 0 to 3 each get their own color, and any other
    /// value falls back to a fifth color.
    /// </summary>
    void AddPick(float x, float z, int type) {
        Color c = type == 3 ? KA.Hex("c9a26b") :
                  type == 2 ? KA.Hex("ffd23c") :
                  type == 1 ? KA.Hex("5ab8ff") :
                  type == 0 ? KA.Hex("4dff88") : KA.Hex("e0402a");
        // Types 0 and 4 are drawn as spheres and all others as cubes, so the shape and the color
        // together tell the types apart.
        GameObject go = Models.Prim(type == 0 || type == 4 ? PrimitiveType.Sphere : PrimitiveType.Cube, matchRoot,
                                    new Vector3(x, 0.9f, z), Vector3.one * 0.6f, Models.Mat(c, type >= 3 ? 1.2f : 3f));
        picks.Add(new Pick { x = x, z = z, type = type, go = go });
    }


    /// <summary>
    /// Makes up to 30 random tries inside x ±21, z ±18. If every try is rejected, no crate is added
    /// on this call.
    /// </summary>
    void KasaEkle() {
        // Rastgele boş bir yer bul, oraya kasayı yerleştir (oyuncunun hemen yanına koymaz)
        for (int g = 0; g < 30; g++) {
            float x = UnityEngine.Random.Range(-21f, 21f);
            float z = UnityEngine.Random.Range(-18f, 18f);
            if (InObs(x, z, 1.7f)) continue;
            // Squared distance against 9 keeps crates at least 3 units from the player.
            if (player != null && (x-player.x)*(x-player.x)+(z-player.z)*(z-player.z) < 9f) continue;
            GameObject go = Models.Prim(PrimitiveType.Cube, matchRoot, new Vector3(x, 0.55f, z),
                                        Vector3.one * 1.1f, Models.Mat(KA.Hex("e0a93a"), 0f));
            go.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(-8f, 8f), 0);
            const float Es = 0.16f, Alan = 0.55f;
            Models.Prim(PrimitiveType.Cube, go.transform, Vector3.zero, new Vector3(1.04f, Es, 1.04f),
                        Models.Mat(KA.Hex("8a5a1c"), 0f)); // bant
            Models.Prim(PrimitiveType.Cube, go.transform, Vector3.zero, new Vector3(Es, 1.04f, 1.04f),
                        Models.Mat(KA.Hex("8a5a1c"), 0f));
            // The crate's 1.1-wide footprint is also registered as an obstacle. The Kasa keeps a
            // reference to it so KasaVur can remove that exact entry.
            Obs o = new Obs { x0 = x - Alan, x1 = x + Alan, z0 = z - Alan, z1 = z + Alan, h = 1.1f };
            obs.Add(o);
            kasalar.Add(new Kasa { x = x, z = z, hp = 260, go = go, o = o });
            return;
        }
    }
    #endregion

    #region Kasa & itme
    /// <summary>
    /// Applies a melee swing to crates in range and within the swing arc. A crate that breaks is
    /// removed and leaves behind a random pickup.
    /// </summary>
    public void KasaVur(Unit src, float range, float arcDeg, float dmg) {
        // Loops backwards because breaking a crate calls RemoveAt(i) during the loop.
        for (int i = kasalar.Count - 1; i >= 0; i--) {
            Kasa c = kasalar[i];
            float dx = c.x - src.x, dz = c.z - src.z;
            if (Mathf.Sqrt(dx*dx + dz*dz) > range + 0.85f) continue;
            // Any arc of 359 degrees or more skips the angle test. Otherwise the crate may lie up
            // to half the arc plus 15 degrees from the facing; a 90-degree swing reaches 60
            // degrees either side. src.ang is in radians.
            if (arcDeg < 359f && Mathf.Abs(Mathf.DeltaAngle(src.ang*Mathf.Rad2Deg, Mathf.Atan2(dz, dx)*Mathf.Rad2Deg)) > arcDeg*0.5f + 15f) continue;
            c.hp -= dmg; c.pop = 0.12f;
            Vector3 cp = new Vector3(c.x, 0.8f, c.z);
            Fx.I.Darbe(cp, new Vector3(dx, 0, dz), KA.Hex("ffd27a"), 6);
            Ses.Cal("vurus_hafif", cp, 0.7f, 0.8f, 0.08f);
            // Each player hit adds 0.1 shake, capped at 0.6, plus a short hit-stop.
            if (src.isPlayer) { shake = Mathf.Min(0.6f, shake + 0.1f); HitStop(0.03f); }
            if (c.hp <= 0) {
                Fx.I.Burst(cp, KA.Hex("d9a441"), 26, 8f);
                Fx.I.Burst(cp, KA.Hex("8a5a1c"), 14, 5f);
                Ses.Cal("vurus", cp, 1f, 0.7f, 0.08f);
                // The obstacle, the scene object and the list entry are all removed together, so a
                // broken crate no longer blocks placement or movement checks.
                obs.Remove(c.o); Destroy(c.go); kasalar.RemoveAt(i);
                float u = UnityEngine.Random.value;
                // The bands are u below 0.3 for type 3, then below 0.55 for 4, 0.55–0.75
                // for 0 (20%), 0.75–0.9 for 1 (15%) and the rest for 2 (10%).
                AddPick(c.x, c.z, u < 0.3f ? 3 : u < 0.55f ? 4 : u < 0.75f ? 0 : u < 0.9f ? 1 : 2);
            }
        }
    }

    /// <summary>
    /// Creates a trap owned by src's team at a point clamped to ±39. tur picks the radius r, the
    /// lifetime t and the look. src is dereferenced, so it must not be null.
    /// </summary>
    public void TuzakKoy(int tur, Unit src, float x, float z, float dmg) {
        const float Sinir = 39f;
        x = Mathf.Clamp(x, -Sinir, Sinir);
        z = Mathf.Clamp(z, -Sinir, Sinir);
        GameObject go = new GameObject("Tuzak" + tur);
        go.transform.SetParent(matchRoot, false);
        go.transform.position = new Vector3(x, 0f, z);
        Tuzak tz = new Tuzak { tur = tur, x = x, z = z, src = src, team = src.team, dmg = dmg, go = go };
        // The banana trap (tur 0) is the only kind that gets kalan = 2 and a vuruldu table.
        if (tur == 0) {
            tz.r = 1.1f; tz.t = 14f; tz.kalan = 2;
            tz.vuruldu = new Dictionary<Unit, float>();
            // When the loaded model is placed, only the ground disk is added and the method
            // returns early. That return keeps the trap from being added to tuzaklar a second time
            // at the end.
            if (Lunapark.Koy("muz", go.transform, Vector3.zero, UnityEngine.Random.Range(0f, 360f), 1.7f, null, null) != null) {
                Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.02f, 0f), new Vector3(2.2f, 0.01f, 2.2f),
                            Models.Mat(KA.Hex("fff3a0"), 1.4f));
                tuzaklar.Add(tz);
                return;
            }
            // Model bulunamazsa basit şekillerle kurulur
            Material sari = Models.Mat(KA.Hex("ffd92e"), 0.6f);
            Material sap = Models.Mat(KA.Hex("7a5a12"), 0f);
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.12f, 0f), new Vector3(0.42f, 0.22f, 0.42f), sari);
            for (int i = 0; i < 4; i++) {
                float a = i * Mathf.PI / 2f + 0.4f;
                Models.Prim(PrimitiveType.Cube, go.transform, new Vector3(Mathf.Cos(a) * 0.42f, 0.06f, Mathf.Sin(a) * 0.42f),
                            new Vector3(0.62f, 0.07f, 0.24f), sari).transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
            Models.Prim(PrimitiveType.Cube, go.transform, new Vector3(0f, 0.26f, 0f), new Vector3(0.09f, 0.12f, 0.09f), sap);
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.02f, 0f), new Vector3(2.2f, 0.01f, 2.2f),
                        Models.Mat(KA.Hex("fff3a0"), 1.4f));
        } else if (tur == 1) {
            tz.r = 3.4f; tz.t = 7f;
            if (Lunapark.Koy("tavsan", go.transform, Vector3.zero, 0f, 1.5f, null, null) != null) {
                go.name = "TuzakTavsan";
                tuzaklar.Add(tz);
                return;
            }
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.45f, 0f), Vector3.one * 0.9f, Models.Mat(KA.Hex("2a2f3a"), 0f));
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.9f, 0f), Vector3.one * 0.3f, Models.Mat(KA.Hex("ff3b2a"), 3f));
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.45f, 0f), new Vector3(1f, 0.06f, 1f), Models.Mat(KA.Hex("f0b818"), 1.2f));
        } else if (tur == 3) {
            tz.r = 1.6f; tz.t = 10f;
            Material bal = Models.Mat(KA.Hex("ffc83a"), 1.6f);
            bal.SetFloat("_Smoothness", 0.85f);
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.38f, 0f), new Vector3(0.55f, 0.5f, 0.55f), bal);
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.2f, 0f), new Vector3(0.66f, 0.06f, 0.66f), bal);
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.1f, 0f), Vector3.one * 0.16f, Models.Mat(KA.Hex("8a5a1c"), 0f));
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.66f, 0f), new Vector3(0.08f, 0.08f, 0.08f), Models.Mat(KA.Hex("d8221c"), 0f));
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.02f, 0f), new Vector3(3.2f, 0.01f, 3.2f), Models.Mat(KA.Hex("fff3a0"), 1.2f));
        } else {
            // Any tur other than 0, 1 or 3 falls here: it has the widest radius (4) and the
            // shortest life (2.2), and a ring is shown at once at that radius.
            tz.r = 4f; tz.t = 2.2f;
            Models.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.4f, 0f), Vector3.one * 0.8f, Models.Mat(KA.Hex("e8701a"), 0f));
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.85f, 0f), new Vector3(0.16f, 0.12f, 0.16f), Models.Mat(KA.Hex("ffb020"), 3f));
            Fx.I.Ring(new Vector3(x, 0.15f, z), tz.r, KA.Hex("ff8a2a"), 2.2f);
        }
        // Reached by the primitive paths of tur 0 and 1 and by every other kind.
        tuzaklar.Add(tz);
    }

    // Kayan bir birim yeterince hızlıysa çarptığı birimleri de kaydırır.
    public void KayCarp(Unit e) {
        // Speed is the length of the slide vector; below 3.5 nothing is pushed.
        float hiz = Mathf.Sqrt(e.kx*e.kx + e.kz*e.kz);
        if (hiz < 3.5f) return;
        for (int i = 0; i < units.Count; i++) {
            Unit u = units[i];
            // Skips self, dead units, bosses, units already sliding, and units on the team that
            // started the slide.
            if (u == e || u.dead || u.boss || u.kayT > 0f || u.team == e.kayTakim) continue;
            float dx = u.x - e.x, dz = u.z - e.z;
            // Touch distance is both radii plus 0.25; with radii 0.5 and 0.6 that is 1.35.
            float rr = e.r + u.r + 0.25f;
            if (dx*dx + dz*dz > rr*rr) continue;
            // The push keeps the slider's direction and adds twice the offset between the centers,
            // passing on 85% of the speed: a speed of 4 pushes at 3.4.
            u.Kay(e.kx + dx*2f, e.kz + dz*2f, hiz*0.85f, e.kayTakim);
            Fx.I.Burst(new Vector3(u.x, 0.8f, u.z), KA.Hex("ffe14a"), 10, 5f);
            Ses.Cal("vurus_hafif", new Vector3(u.x, 1f, u.z), 0.6f, 1f, 0.08f);
        }
    }

    // Bir halka hasarı, opsiyonel itme+sersemletmeyle birlikte. Hasarın kime ait
    // olduğu bilinsin diye src da iletilir.
    public void Patlat(Vector3 p, float r, float dmg, Unit src, Color c, float stun = 0) {
        Fx.I.Ring(p + Vector3.up*0.15f, r, c, 0.45f);
        Fx.I.Burst(p + Vector3.up, c, 50, 13f);
        Fx.I.Burst(p + Vector3.up, KA.Hex("ffe9a0"), 24, 8f);
        Ses.Cal("yetenek", p, 1f, 0.7f, 0.08f);
        if (src != null && src.isPlayer) shake = Mathf.Max(shake, 0.6f);
        // With no source, k is -1, so no unit is skipped by team unless its team is -1.
        int k = src != null ? src.team : -1;
        for (int i = 0; i < units.Count; i++) {
            Unit e = units[i];
            if (e.dead || e.team == k) continue;
            float dx = e.x - p.x, dz = e.z - p.z;
            // Circle overlap: the blast radius plus the unit's radius, compared squared.
            if (dx*dx + dz*dz > (r + e.r)*(r + e.r)) continue;
            e.Knock(dx, dz, 14f);
            // Stun never shortens an existing stun, and bosses never get it.
            if (stun > 0 && !e.boss) e.stun = Mathf.Max(e.stun, stun);
            Hurt(e, dmg, src, false);
        }
    }

    // Eşya kullanma
    void EsyaKullan() {
        // Always uses slot 0 when it holds an item, otherwise slot 1; -1 marks an empty slot.
        int slot = esya[0] >= 0 ? 0 : esya[1] >= 0 ? 1 : -1;
        if (slot < 0 || player == null || player.dead) return;
        if (esya[slot] == 3) {
            // Item 3 needs a target within 5.5. Without one, a message is shown and the item is
            // kept.
            Unit hedef = Nearest(player, 5.5f);
            if (hedef == null) { Text(new Vector3(player.x, 2.6f, player.z), "Yakında düşman yok", Color.white, false); return; }
            // The effect lasts 7 for normal units and 3 for bosses. kutuAng is the target's facing
            // plus about π, that is, turned around.
            hedef.kutuT = hedef.boss ? 3f : 7f;
            hedef.kutuAng = hedef.ang + 3.14f;
            Fx.I.Burst(new Vector3(hedef.x, 1.8f, hedef.z), KA.Hex("c9a26b"), 18, 5f);
            Ses.Cal("vurus_hafif", new Vector3(hedef.x, 1.6f, hedef.z), 0.9f, 0.6f, 0.08f);
            Text(new Vector3(hedef.x, 2.9f, hedef.z), "KUTU!", KA.Hex("ffd27a"), true);
            // Emptying slot 0 moves slot 1's item into it, keeping the slots packed.
            esya[slot] = -1; if (slot == 0) { esya[0] = esya[1]; esya[1] = -1; }
            return;
        }
        // Patlayıcı: kameranın baktığı yönde patlar
        float camA = CamAng;
        // Every item other than 3 is an explosive. It lands 6 units ahead along the camera's
        // ground angle, not the player's facing, and hits radius 4.4 for 420 times the player's
        // dm.
        Vector3 merkez = new Vector3(player.x + Mathf.Cos(camA)*6f, 0f, player.z + Mathf.Sin(camA)*6f);
        Color c = KA.Hex("ff8a2a");
        Fx.I.Ring(merkez + Vector3.up*0.15f, 4.4f, c, 0.45f);
        Fx.I.Burst(merkez + Vector3.up, c, 60, 14f);
        Fx.I.Burst(merkez + Vector3.up, KA.Hex("ffe9a0"), 30, 9f);
        Ses.Cal("yetenek", merkez, 1f, 0.7f, 0.08f);
        shake = 0.7f;
        for (int i = 0; i < units.Count; i++) {
            Unit e = units[i];
            if (e.dead || e.team == player.team) continue;
            float dx = e.x - merkez.x, dz = e.z - merkez.z;
            if (dx*dx + dz*dz > (4.4f + e.r)*(4.4f + e.r)) continue;
            e.Knock(dx, dz, 16f);
            Hurt(e, 420f * player.dm, player, false);
        }
        esya[slot] = -1;
        if (slot == 0) { esya[0] = esya[1]; esya[1] = -1; }
    }

    /// <summary>
    /// Sets the wave number and fills queue with enemy type codes for that wave. Every fifth wave
    /// is a boss wave that puts type 4 first.
    /// </summary>
    void StartWave(int n) {
        wave = n;
        bool boss = n % 5 == 0;
        // Boss waves are smaller: wave 5 gives 4 + 5 = 9 regular entries after the boss, while
        // wave 3 gives 5 + 9 = 14.
        int total = boss ? 4 + n : 5 + n * 3;
        queue.Clear();
        if (boss) queue.Add(4);
        for (int i = 0; i < total; i++) {
            float r = UnityEngine.Random.value;
            // Thresholds are checked in order and unlock by wave. On wave 3, a roll of 0.1 gives
            // type 2, because type 3 needs wave 4 or later; a roll of 0.4 gives type 1, and 0.6
            // gives type 0.
            queue.Add(n >= 4 && r < 0.15f ? 3 : n >= 3 && r < 0.27f ? 2 : n >= 2 && r < 0.55f ? 1 : 0);
        }
        Banner(boss ? "DALGA " + n + " — BOSS!" : "DALGA " + n);
        Ses.Arayuz("dalga", boss ? 1f : 0.55f);
        Ses.Muzik(boss ? "muzik_boss" : "muzik_zombi", boss ? 0.45f : 0.5f);
    }

    /// <summary>
    /// Ends the match: frees the cursor, resets time, builds the result text for the current mode,
    /// and adds and saves that mode's gold.
    /// </summary>
    void Finish(bool win, string title) {
        state = State.End;
        Kilit(false); // fareyi serbest bırak (fareyle tıklayıp Ana Menüye dönmek için)
        ZamanSifirla();
        Ses.Arayuz(win ? "zafer" : "olum", 0.8f);
        Ses.Muzik("muzik_menu", 0.35f);
        int gold;
        if (salgin) {
            // Oyuncunun sırası ve ilk üç gösterilir.
            List<Unit> sira = SalginSira();
            // IndexOf returns -1 when the player is not in the ranking, which would show rank 0
            // here.
            int sira_no = sira.IndexOf(player) + 1;
            // puan is divided with integer division. For example, 457 points at rank 1 gives 30 +
            // 45 + 100 = 175.
            gold = 30 + player.puan/10 + (sira_no == 1 ? 100 : 0);
            endText = "Sıran: " + sira_no + " / " + sira.Count + "   ·   Puanın: " + player.puan;
            for (int k = 0; k < Mathf.Min(3, sira.Count); k++)
                endText += "\n" + (k+1) + ".  " + sira[k].label + (sira[k].team == 2 ? "  (zombi)" : "") + "   " + sira[k].puan;
            endText += "\nKazanılan altın: " + gold;
        } else if (!zombieMode) {
            // A win with 5 kills gives 130 + 60 = 190, and a loss with 5 kills gives 100.
            gold = (win ? 130 : 40) + player.kills*12;
            if (win) KA.Wins++;
            endText = "Skor  " + score[0] + " – " + score[1] + "\nÖldürmelerin: " + player.kills + "\nKazanılan altın: " + gold
                    + (win ? "\nRakipler artık daha güçlü gelecek." : "");
        } else {
            gold = earned;
            // Best only increases, and the record note appears only when the wave reached beats
            // it.
            bool rekor = wave > KA.Best; if (rekor) KA.Best = wave;
            endText = "Ulaşılan dalga: " + wave + (rekor ? "  (yeni rekor)" : "")
                    + "\nÖldürülen zombi: " + zkills + "\nKazanılan altın: " + gold;
        }
        // Gold from each mode branch goes into the stored total and is saved at once.
        KA.Gold += gold;
        PlayerPrefs.Save();                  // ilerlemeyi her maçtan sonra kesin kaydet
        endTitle = title;
        endCol = win ? Gold : new Color(1f, 0.42f, 0.35f);
    }

    /// <summary>
    /// Runs every frame. Global hooks and hit-stop come first, and they use unscaled time so they
    /// keep working while timeScale is lowered. After that, the menu stage or, in play state, Tick.
    /// </summary>
    void Update() {
        if (TestKare != null) TestKare();
        Ayarlar.Kare();
        // The static instance is set again on every frame.
        I = this;
        // The hataDinle flag makes sure the log handler is added only once.
        if (!hataDinle) { hataDinle = true; Application.logMessageReceived += HataDinle; }
        if (cam != null) YesilEkran();
        OtoOynat.Kare(state == State.Play && !duraklatildi, locked);
        Ekran();
        // Vuruş duraklaması: stopT bitene kadar zaman yavaşlar (bkz. HitStop).
        if (stopT > 0 && !duraklatildi) { stopT -= Time.unscaledDeltaTime; Time.timeScale = stopT > 0 && state == State.Play ? 0.05f : 1; }

        // Caps each step at 0.033, so a 0.1 s hitch advances the simulation only 0.033. This is
        // scaled time, so during hit-stop it is about 5% of real time.
        float dt = Mathf.Min(Time.deltaTime, 0.033f);
        t += dt;
        Sehir.Canlandir(t, dt);
        Lunapark.Canlandir(t, dt);
        if (flash > 0) flash -= dt;

        if (state == State.Menu) {
            // Perde sahnesi: kamera ekranın yönüne göre konumlanır.
            if (cam.aspect < 1f) {
                // Dikey ekran: perdenin önüne yaklaş.
                cam.fieldOfView = 30f;
                cam.transform.position = new Vector3(StudyoX, 1.05f, -7.4f);
                cam.transform.rotation = Quaternion.LookRotation(new Vector3(StudyoX, 0.92f, 0) - cam.transform.position);
            } else {
                // Geniş ekran: biraz daha geri çekil.
                cam.fieldOfView = 28f;
                cam.transform.position = new Vector3(StudyoX + 0.95f, 1.03f, -5.9f);
                cam.transform.rotation = Quaternion.LookRotation(new Vector3(StudyoX + 0.95f, 0.89f, 0) - cam.transform.position);
            }
            if (previewRoot != null) {
                // The preview swings 14 degrees either side of 196 degrees.
                previewRoot.rotation = Quaternion.Euler(0, 196 + Mathf.Sin(Time.unscaledTime * .45f) * 14, 0);
                // Perde ve arka plan rengi seçili sekmenin rengine yumuşakça geçer.
                zeminRenk = Color.Lerp(zeminRenk, SekmeRenk[sekme], 1f - Mathf.Exp(-7 * Time.unscaledDeltaTime));
                if (studyoMat != null) studyoMat.color = zeminRenk;
                cam.backgroundColor = zeminRenk * 0.22f;
                int tilka = KA.TierOf(KA.Lo(view)), tsil = KA.TierOf(KA.Lw(view));
                // Chance of a spark per frame is dt × tier × 8; tier 2 at dt 0.016 gives about
                // 0.26.
                if (tilka > 0 && UnityEngine.Random.value < dt * tilka * 8)
                    Fx.I.Spark(previewRoot.position + new Vector3(UnityEngine.Random.Range(-0.5f,0.5f), UnityEngine.Random.Range(0.1f,1.7f), UnityEngine.Random.Range(-0.5f,0.5f)), KA.Tier[tilka]);
                if (tsil > 0 && previewRig != null && UnityEngine.Random.value < dt * tsil * 8)
                    Fx.I.Spark(previewRig.weaponTip.position, KA.Tier[tsil]);
            }
            return;
        }
        if (state != State.Play) return;

        // Esc either resumes from pause or pauses, and consumes the frame in both cases.
        if (In.Esc()) { if (duraklatildi) Kilit(true); else Kilit(false, true); return; } // duraklatılsa Esc devam ettirir
        if (tiktok && !locked && !duraklatildi && Application.isFocused && In.ClickDown()) Kilit(true);
        // While paused, Tick still runs only when In.Bot is set and In.Oto is not.
        if (duraklatildi) { if (!In.Bot || In.Oto) return; }

        // Tick gets the capped dt, so game logic never sees a frame step above 0.033.
        Tick(dt);
    }
    #endregion
}

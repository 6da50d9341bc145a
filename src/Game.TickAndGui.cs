/*
 * Advances one frame of the match in Tick and draws the immediate-mode interface in OnGUI. Tick
 * runs in a fixed order: camera input and timers, unit updates and respawns, pairwise separation,
 * projectiles, traps, floating texts, crates, item use, pickups, then the rules of the active mode
 * (salgin, team score or zombie waves), and places the camera last unless a mode ends the match
 * first. Lists that lose entries mid-loop are walked backwards so RemoveAt does not skip items.
 * OnGUI sets st, gs and VW before any drawing helper runs, and every helper draws in a virtual
 * space 1080 units tall.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

public partial class Game : MonoBehaviour
{
    // ---------- simulation ----------
    void Tick(float dt)
    {
        // A bot-controlled frame goes to BotSur and skips mouse look; a human steers the camera
        // only while locked is set.
        if (In.Bot)
            BotSur(dt);
        else if (locked) // stance controls
        {
            Vector2 lk = In.Look();
            // Each pending lookSkip frame discards that frame's look delta, so with lookSkip at 2
            // the next two deltas are dropped.
            if (lookSkip > 0) { lookSkip--; lk = Vector2.zero; }
            // Yaw wraps into 0–360 so it never grows without bound; pitch stays between -12 and 55
            // degrees.
            camYaw = Mathf.Repeat(camYaw + lk.x * Hassasiyet, 360f);
            camPitch = Mathf.Clamp(camPitch - lk.y * Hassasiyet, -12f, 55f);
            float z = In.Scroll();
            // A scroll value of 400 moves the camera 1 unit closer; the distance is clamped to
            // 2.2–7.
            if (z != 0) camDist = Mathf.Clamp(camDist - z * 0.0025f, 2.2f, 7f); // free zoom, no snap
        }
        float ang = CamAng;
        aimOk = true;
        // The aim point lies 10 units from the player on the ground plane, along the camera angle.
        aim = player.Pos + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * 10f;
        if (banT > 0) banT -= dt;
        // The combo count is cleared only on the frame its timer crosses zero.
        if (comboT > 0) { comboT -= dt; if (comboT <= 0) combo = 0; }
        // Below a quarter of max health (hp 24 of 100) a heartbeat plays at once, because kalpT
        // was reset to 0 while healthy, then every 0.95 seconds.
        if (player != null && !player.dead && player.hp < player.maxhp * 0.25f)
        {
            if ((kalpT -= dt) <= 0) { kalpT = 0.95f; Ses.YeniUI("kalp", 0.5f); }
        }
        else kalpT = 0;
        // At most one feed entry expires per frame, always the one at index 0, so entries are
        // expected in time order.
        if (feed.Count > 0 && t - feed[0].t > 5f) feed.RemoveAt(0);

        for (int i = 0; i < units.Count; i++)
        {
            Unit u = units[i];
            // Dead non-zombie units count down resp and respawn at zero; dead zombies are left for
            // the mode code below to remove.
            if (u.dead) { if (!u.isZombie) { u.resp -= dt; if (u.resp <= 0) Respawn(u); } continue; }
            u.Tick(dt);
        }
        SaldiriDagit();

        // unit-vs-unit separation
        for (int i = 0; i < units.Count; i++)
        {
            // Overlapping live units are pushed apart along the line between their centres;
            // dashing units neither push nor get pushed.
            Unit a = units[i];
            if (a.dead || a.dashing) continue;
            for (int j = i + 1; j < units.Count; j++)
            {
                Unit b = units[j];
                if (b.dead || b.dashing) continue;
                float dx = b.x - a.x, dz = b.z - a.z;
                float min = a.r + b.r, dd = dx * dx + dz * dz;
                // Exactly coincident units are skipped because d would be zero and the push
                // direction undefined.
                if (dd >= min * min || dd < 1e-6f) continue;
                float d = Mathf.Sqrt(dd), o = min - d;
                // w is a's share of the correction. Two radius-0.5 units 0.8 apart overlap by 0.2
                // and each moves 0.1; if a is a boss it moves 0.02 and b 0.18. When both are
                // bosses a's flag decides.
                float w = a.boss ? 0.1f : b.boss ? 0.9f : 0.5f; // bosses are heavy
                a.x -= dx / d * o * w; a.z -= dz / d * o * w;
                b.x += dx / d * o * (1 - w); b.z += dz / d * o * (1 - w);
            }
        }

        for (int i = projs.Count - 1; i >= 0; i--)
        {
            Proj p = projs[i];
            // A returning shot turns once life drops below 62% of omur (omur 2 turns at life
            // 1.24); clearing hit lets a piercing shot strike the same units again on the way
            // back.
            if (p.donus)
            {
                // döndürülmüş mermi: artık sahibine geri uçar
                if (!p.dondu && p.life < p.omur * 0.62f)
                {
                    p.dondu = true;
                    p.hit.Clear(); // şimdi vurduklarına yeniden isabet edebilsin
                }
                if (p.dondu && p.src != null)
                {
                    float hx = p.src.x - p.x, hz = p.src.z - p.z;
                    float hm = Mathf.Max(0.001f, Mathf.Sqrt(hx * hx + hz * hz));
                    // Velocity eases toward 19 units per second aimed at the source at rate 6*dt,
                    // so the turn is a curve rather than a snap; within 1 unit of the source the
                    // shot ends.
                    p.vx = Mathf.Lerp(p.vx, hx / hm * 19f, 6f * dt);
                    p.vz = Mathf.Lerp(p.vz, hz / hm * 19f, 6f * dt);
                    if (hm < 1f) p.life = 0;
                }
                p.go.transform.Rotate(0, 900f * dt, 0, Space.World);
            }
            p.x += p.vx * dt; p.z += p.vz * dt; p.life -= dt;
            Vector3 pp = new Vector3(p.x, 1.15f, p.z);
            if (p.go.name == "elma") // yay çizerek uçar
            {
                // e is flight progress from 0 to 1, and since e*1.3 is clamped the sine term is
                // zero from e≈0.77 on: at e=0.5 the height is about 1.45+0.80-0.25=2.00, at e=1 it
                // is 0.95.
                float e = 1 - p.life / Mathf.Max(0.01f, p.omur);
                pp.y = 1.45f + Mathf.Sin(Mathf.Clamp01(e * 1.3f) * Mathf.PI) * 0.9f - e * 0.5f;
                p.go.transform.Rotate(520f * dt, 0f, 260f * dt, Space.Self);
            }
            p.go.transform.position = pp;
            if (p.go.name == "kart") p.go.transform.Rotate(0, 900f * dt, 0, Space.World);
            else if (p.go.name == "baskettopu") p.go.transform.Rotate(540f * dt, 0, 0, Space.Self);
            else if (p.go.name == "lobut") p.go.transform.Rotate(900f * dt, 0, 0, Space.Self);
            if (p.yumruk)
            {
                // arkasında vuruş izi bırakır
                float mg = Mathf.Sqrt(p.vx * p.vx + p.vz * p.vz) + 1e-4f;
                // The 1e-4 keeps the direction defined for a stopped shot; three puffs are laid
                // 0.55, 0.85 and 1.15 units behind it, each higher and smaller.
                Vector3 arka = new Vector3(-p.vx / mg, 0, -p.vz / mg);
                Fx.I.Trail(pp + arka * 0.55f, p.col, 0.5f);
                Fx.I.Trail(pp + arka * 0.85f + Vector3.up * 0.22f, new Color(1f, 0.9f, 0.4f), 0.36f);
                Fx.I.Trail(pp + arka * 1.15f + Vector3.up * 0.45f, new Color(1f, 0.35f, 0.08f), 0.28f);
            }
            else if (Random.value < 0.7f) Fx.I.Trail(pp, p.col, p.rad * 1.6f);

            // A shot ends when its life runs out; non-returning shots also end outside the
            // ±KA.Half square or inside an obstacle, while returning ones pass through both.
            bool hit = p.life <= 0f || (!p.donus && (Mathf.Abs(p.x) > KA.Half || Mathf.Abs(p.z) > KA.Half || InObs(p.x, p.z, 0)));
            if (!hit)
            {
                // Units on the shot's team and units already in hit are ignored; a non-piercing
                // shot stops at the first overlap.
                for (int j = 0; j < units.Count && !hit; j++)
                {
                    Unit o = units[j];
                    if (o.dead || o.team == p.team) continue;
                    if (p.hit != null && p.hit.Contains(o)) continue;
                    float ddx = o.x - p.x, ddz = o.z - p.z;
                    if (ddx * ddx + ddz * ddz > (p.rad + o.r) * (p.rad + o.r)) continue;
                    o.Knock(p.vx, p.vz, p.itme); // per-shot knockback (salvos vary)
                    if (p.kaldir > 0 && !o.boss) o.vy = Mathf.Max(o.vy, p.kaldir); // roketatar havaya uçurur
                    if (p.go != null && p.go.name == "elma") Ses.Yeni("elma_carpma", new Vector3(o.x, 1.3f, o.z), 0.6f, 0.08f);
                    // Knockback and lift are applied before Hurt, so they act even on the hit that
                    // kills.
                    Hurt(o, p.dmg, p.src, p.crit);
                    if (p.yumruk)
                    {
                        Fx.I.Ring(new Vector3(o.x, 0.15f, o.z), 2.2f, Color.white, 0.25f);
                        // Hit-stop and screen shake follow only fist shots fired by the player;
                        // shake is raised to 0.6, never lowered.
                        if (p.src != null && p.src.isPlayer)
                        {
                            HitStop(0.12f); shake = Mathf.Max(shake, 0.6f);
                        }
                    }
                    if (p.pierce) { p.hit.Add(o); } // pass through the unit
                    else { hit = true; break; }
                }
            }

            // On a hit a burst plays at the shot, and both its GameObject and its list entry are
            // removed.
            if (hit)
            {
                Fx.I.Burst(pp, p.col, 4, 4f);
                Destroy(p.go); projs.RemoveAt(i);
            }
        }

        // traps
        for (int i = tuzaklar.Count - 1; i >= 0; i--)
        {
            Tuzak z = tuzaklar[i];
            z.t -= dt;
            // kill marks expiry; for every trap type other than 0 expiry also sets patladi, so
            // those traps explode when their time runs out even without contact, while type 0 just
            // disappears.
            bool kill = z.t <= 0;
            bool patladi = z.tur != 0 && kill;
            if (z.tur == 3) // DİKEN BOMBASI
            {
                z.go.transform.rotation = Quaternion.Euler(Mathf.Sin(t * 6f) * 8f, t * 40f, 0); // hafif zil gibi sallanır
                // Contact with any enemy overlapping the trap radius sets patladi, which also ends
                // the search.
                for (int j = 0; j < units.Count && !patladi; j++)
                {
                    Unit o = units[j];
                    if (o.dead || o.team == z.team) continue;
                    if ((o.x - z.x) * (o.x - z.x) + (o.z - z.z) * (o.z - z.z) < (z.r + o.r) * (z.r + o.r))
                        patladi = true;
                }
                if (patladi) { Text(new Vector3(z.x, 2.2f, z.z), "DING!", KA.Hex("ffd23c"), false); Fx.I.Ring(new Vector3(z.x, 0.15f, z.z), 4.2f, Color.white, 0.5f); }
            }
            else if (z.tur == 1) // KAPAN: en yakın düşmana doğru ilerler
            {
                // bd starts at 64 (8 squared), so only enemies closer than 8 units are chased, and
                // the nearest one wins.
                Unit hedef = null; float bd = 64;
                for (int j = 0; j < units.Count; j++)
                {
                    Unit o = units[j];
                    if (o.dead || o.team == z.team) continue;
                    float dd = (o.x - z.x) * (o.x - z.x) + (o.z - z.z) * (o.z - z.z);
                    if (dd < bd) { bd = dd; hedef = o; }
                }
                if (hedef != null)
                {
                    float mesafe = Mathf.Sqrt(bd);
                    // Within 1 unit plus the target's radius the trap explodes; otherwise it moves
                    // 3.6 units per second straight at the target.
                    if (mesafe < 1f + hedef.r) patladi = true;
                    else
                    {
                        const float hiz = 3.6f;
                        z.x += (hedef.x - z.x) / mesafe * hiz * dt;
                        z.z += (hedef.z - z.z) / mesafe * hiz * dt;
                        if (z.go.name == "TuzakTavsan")
                        {
                            // tavşan: zıplayarak hedefe döner
                            z.go.transform.position = new Vector3(z.x, Mathf.Abs(Mathf.Sin(t * 11f)) * 0.45f, z.z);
                            // Atan2 of the x offset over the z offset gives the yaw that faces the
                            // target.
                            z.go.transform.rotation = Quaternion.Euler(0, Mathf.Atan2(hedef.x - z.x, hedef.z - z.z) * Mathf.Rad2Deg, 0);
                        }
                        else { z.go.transform.position = new Vector3(z.x, 0f, z.z); z.go.transform.Rotate(0, 260f * dt, 0); }
                    }
                }
            }
            else if (z.tur == 0) // KAMIŞ ALANI: üstünden geçenleri kaydırır
            {
                for (int j = 0; j < units.Count; j++) // ÜSTÜNDE DURANLAR HASAR ALIR (hız farkeder)
                {
                    Unit o = units[j];
                    if (o.dead || o.team == z.team) continue;
                    if ((o.x - z.x) * (o.x - z.x) + (o.z - z.z) * (o.z - z.z) > (z.r + o.r) * (z.r + o.r)) continue;
                    // vuruldu stores, per unit, the time before which it cannot be hit again, so
                    // one unit is affected at most once every 2.5 seconds.
                    if (z.vuruldu.TryGetValue(o, out float after) && t < after) continue;
                    z.vuruldu[o] = t + 2.5f;
                    // The stamp is written before the boss check, so bosses are stamped but take
                    // neither damage nor slide.
                    if (o.boss) continue;
                    float sp = Mathf.Sqrt(o.vx * o.vx + o.vz * o.vz); // hareketsizse: merkezden dışa kayar
                    // Units moving faster than 0.5 slide along their own velocity; nearly still
                    // ones are pushed away from the trap's centre.
                    float fx = sp > 0.5f ? o.vx : o.x - z.x, fz = sp > 0.5f ? o.vz : o.z - z.z;
                    Hurt(o, z.dmg, z.src, false);
                    // Slide strength grows with speed: 7 at rest, 9.7 at speed 6. Only units that
                    // survive the damage slide.
                    if (!o.dead) o.Kay(fx, fz, 7f + sp * 0.45f, z.team);
                    if (o.isPlayer) Text(new Vector3(o.x, 2.6f, o.z), "KAYDIN!", KA.Hex("ffd92e"), true);
                    Fx.I.Burst(new Vector3(o.x, 0.3f, o.z), KA.Hex("ffe14a"), 14, 6f);
                    // Each affected unit uses up one of kalan; at zero the area is removed this
                    // same frame.
                    z.kalan--;
                }
                // A chance of dt*2 per frame gives about two sparks per second whatever the frame
                // rate.
                if (Random.value < dt * 2f) Fx.I.Spark(new Vector3(z.x + Random.Range(-0.6f, 0.6f), 0.3f, z.z + Random.Range(-0.6f, 0.6f)), KA.Hex("ffe14a")); // üstü sarı
                if (z.kalan <= 0) kill = true;
            }
            if (patladi)
            {
                // Type 3 explodes with a fixed 4.2 radius and 2.2 as last argument; other types
                // use their own r and 0.
                if (z.tur == 3) Patlat(new Vector3(z.x, 0f, z.z), 4.2f, z.dmg, z.src, KA.Hex("ffd23c"), 2.2f); // yumruk bombası
                else Patlat(new Vector3(z.x, 0f, z.z), z.r, z.dmg, z.src, KA.Hex("ff8a2a"), 0f);
            }
            if (kill || patladi) { Destroy(z.go); tuzaklar.RemoveAt(i); }
        }

        for (int i = texts.Count - 1; i >= 0; i--)
        {
            texts[i].life -= dt;
            // Floating texts rise 1.6 units per second and are dropped when their life ends.
            texts[i].pos.y += 1.6f * dt;
            if (texts[i].life <= 0) texts.RemoveAt(i);
        }

        // kasaT keeps falling while the cap of 10 is reached, so a crate taken at the cap is
        // replaced on the next frame.
        kasaT -= dt;
        if (!tiktok && kasaT <= 0 && kasalar.Count < 10)
        {
            // The interval is chosen from the count before adding, so crates arrive 0.2 seconds
            // apart until seven exist, then 7 seconds apart.
            kasaT = kasalar.Count < 6 ? 0.2f : 7.0f;    // ilk 6 kasa hızlı gelir
            KasaEkle();
        }
        for (int i = 0; i < kasalar.Count; i++) // açılma anı: şişip iner
        {
            Kasa k = kasalar[i];
            if (k.pop <= 0) continue;
            k.pop -= dt;
            // The scale starts above 1.1 and settles there: pop 0.2 gives 1.1×1.3=1.43, and Max
            // keeps a pop below zero from shrinking it further.
            k.go.transform.localScale = Vector3.one * (1.1f * (1 + Mathf.Max(0, k.pop) * 1.5f));
        }

        // item key
        if (In.Use()) EsyaKullan();
        if (player.dead && !salgin)
        {
            // While the player is dead outside salgin, keys 1 to Sinif.Length pick Sinif[num-1]; a
            // bot picks a random class only when none is chosen yet.
            int num = In.Sayi();
            if (!tiktok && num >= 1 && num <= Sinif.Length) sinifSec = Sinif[num - 1];
            if (!tiktok && In.Bot && sinifSec < 0) sinifSec = Sinif[Random.Range(0, Sinif.Length)];
        }

        // drops
        for (int i = picks.Count - 1; i >= 0; i--)
        {
            Pick pk = picks[i];
            pk.t += dt;
            pk.go.transform.position = new Vector3(pk.x, 0.9f + Mathf.Sin(pk.t * 3f) * 0.15f, pk.z);
            pk.go.transform.rotation = Quaternion.Euler(0, pk.t * 120f, 0);
            for (int j = 0; j < units.Count; j++)
            {
                Unit u = units[j];
                // Zombies and team 2 never collect drops; the pick radius is the unit's radius
                // plus 0.7.
                if (u.dead || u.isZombie || u.team == 2) continue;
                float ex = u.x - pk.x, ez = u.z - pk.z;
                if (ex * ex + ez * ez > (u.r + 0.7f) * (u.r + 0.7f)) continue;
                Color gc;
                if (pk.type >= 3) // eşya kutusu
                {
                    if (!u.isPlayer) continue; // yalnız oyuncu alır, boş yuvaya konur
                    // Slot values below zero count as empty and slot 0 is filled first; with both
                    // slots full the box stays on the ground until one is freed.
                    int bo = esya[0] < 0 ? 0 : esya[1] < 0 ? 1 : -1;
                    if (bo < 0) continue;
                    esya[bo] = pk.type;
                    Ses.Cal("seviye", new Vector3(u.x, 1, u.z), 0.7f, 1f, 0.08f);
                    Text(new Vector3(u.x, 2.8f, u.z), pk.type == 3 ? "KUTU ALINDI  (E)" : "BOMBA ALINDI  (E)", KA.Hex("ffd27a"), true);
                    pk.dead = true;
                    break;
                }
                gc = pk.type == 0 ? KA.Hex("4dff88") : pk.type == 1 ? KA.Hex("5ab8ff") : KA.Hex("ffd23c");
                if (u.isPlayer) Ses.Cal("seviye", new Vector3(u.x, 1, u.z), 0.7f, 1f, 0.08f);
                // Type 0 heals 40% of max health, capped (hp 150 of 200 becomes 200); type 1 sets
                // bufDef to 10 and any other type bufSpd to 8.
                if (pk.type == 0) u.hp = Mathf.Min(u.maxhp, u.hp + u.maxhp * 0.4f);
                else if (pk.type == 1) u.bufDef = 10;
                else u.bufSpd = 8;
                Fx.I.Ring(new Vector3(u.x, 0.15f, u.z), 1.7f, gc, 0.4f);
                Fx.I.Burst(new Vector3(u.x, 1f, u.z), gc, 16, 5f);
                if (u.isPlayer)
                    Text(new Vector3(u.x, 2.8f, u.z), pk.type == 0 ? "CAN YENİLEME" : pk.type == 1 ? "SAVUNMA ARTIŞI" : "HIZLANMA", gc, true);
                // Each drop goes to the first unit in list order that touches it.
                pk.dead = true;
                break;
            }
            if (pk.dead) { Destroy(pk.go); picks.RemoveAt(i); }
        }

        if (salgin) // Sadece Salgın: zombilere karşı 3 dk hayatta kal.
        {
            time -= dt;
            // Elapsed time is 180 minus the remaining time, so wave is 1 for 0–49 seconds, 2 from
            // 50, 3 from 100 and 4 from 150.
            float gecen = 180f - time;
            wave = 1 + Mathf.FloorToInt(gecen / 50f);             // 50 sn'de bir zorlaşır
            int zc = 0, al = 0, ar = 0; Unit son = null;
            // Dead zombies are destroyed and removed; zc counts live zombies, al living team-0
            // units and ar every team-2 unit, alive or dead.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                Unit u = units[i];
                if (u.isZombie) { if (u.dead) { Destroy(u.gameObject); units.RemoveAt(i); } else zc++; continue; }
                if (u.team == 0 && !u.dead) { al++; son = u; }
                else if (u.team == 2) ar++;
            }
            salT += dt;
            // Every whole second each living team-0 unit gets 3 points; subtracting 1 keeps the
            // leftover fraction for the next second.
            if (salT >= 1f) { salT -= 1f; foreach (Unit u in units) if (!u.isZombie && u.team == 0 && !u.dead) u.puan += 3; }
            // The announcement fires once, when exactly one team-0 unit is alive, and remembers
            // that unit for the final bonus.
            if (al == 1 && !sonDuyuru) { sonDuyuru = true; sonKalan = son; Banner(son.isPlayer ? "SON KALAN SENSİN!" : "SON KALAN: " + son.label.ToUpper()); Ses.Arayuz("dalga", 0.8f); }
            if (al == 0 || time <= 0f)
            {
                // Outlasting the timer gives every living team-0 unit 300; otherwise the
                // remembered last survivor gets it. b is true only when the player heads
                // SalginSira, and the return skips CamPlace this frame.
                if (time <= 0f) { foreach (Unit u in units) if (!u.isZombie && u.team == 0 && !u.dead) u.puan += 300; }
                else if (sonKalan != null) sonKalan.puan += 300;
                var ss = SalginSira(); bool b = ss.Count > 0 && ss[0] == player;
                Finish(b, b ? "BİRİNCİ!" : (time <= 0f && player.team == 0) ? "HAYATTA KALDIN" : "SALGIN BİTTİ");
                return;
            }
            spawnT -= dt;
            // The live-zombie cap grows by one every 12 seconds from 8 up to 18, minus 2 per
            // team-2 unit, never below 4: at 60 seconds with one team-2 unit it is 8+5-2=11.
            int zkap = Mathf.Max(4, Mathf.Min(18, 8 + Mathf.FloorToInt(gecen / 12f)) - ar * 2); // yaşayan zombi sınırı
            if (spawnT <= 0f && zc < zkap)
            {
                spawnT = 0.45f;
                float r = Random.value;
                // One roll picks the type, with higher types only in later waves: wave 3 with
                // r=0.2 gives 2, wave 2 with r=0.2 gives 1, and r of 0.55 or more always gives 0.
                int tur = (wave >= 4 && r < 0.15f) ? 3 : (wave >= 3 && r < 0.27f) ? 2 : (wave >= 2 && r < 0.55f) ? 1 : 0;
                ZombiDogur(tur);
            }
        }
        else if (!zombieMode)
        {
            time -= dt;
            // Team play ends at 10 points for either side or when time runs out; a tie reports
            // BERABERE with win false.
            if (score[0] >= 10 || score[1] >= 10 || time <= 0)
            {
                bool win = score[0] > score[1];
                Finish(win, win ? "ZAFER!" : (score[0] == score[1] ? "BERABERE" : "YENİLGİ"));
            }
        }
        else
        {
            int zc = 0, al = 0;
            for (int i = units.Count - 1; i >= 0; i--)
            {
                Unit u = units[i];
                if (u.isZombie)
                {
                    if (u.dead) { Destroy(u.gameObject); units.RemoveAt(i); } else zc++;
                    continue;
                }
                // Here al counts every living non-zombie unit, whatever its team.
                if (!u.dead) al++;
            }
            if (tiktok)
            {
                // In tiktok play TikTokMod.I receives the live zombie count, and the loss check
                // and wave queue below are skipped.
                if (TikTokMod.I != null) TikTokMod.I.Tick(dt, zc);
            }
            else
            {
                if (al == 0) { Finish(false, "SALGIN KAZANDI"); return; }
                // Queued zombie types are spawned from the front, one every 0.4 seconds, while
                // fewer than 26 are alive.
                if (queue.Count > 0 && zc < 26)
                {
                    spawnT -= dt;
                    if (spawnT <= 0f)
                    {
                        spawnT = 0.4f;
                        int zt = queue[0]; queue.RemoveAt(0);
                        ZombiDogur(zt);
                    }
                }
                // A wave is cleared when the queue is empty, no zombie lives and no intermission
                // runs; a 3.5-second intermission then starts.
                if (queue.Count == 0 && zc == 0 && inter <= 0)
                {
                    inter = 3.5f;
                    if (wave > 0)
                    {
                        // Clearing wave 3 adds 75 to earned, while wave 0 gives no reward or
                        // healing. Dead units respawn first, then every non-zombie regains 35% of
                        // max health, capped.
                        earned += wave * 25;
                        Banner("DALGA TEMİZLENDİ");
                        foreach (Unit u in units) if (!u.isZombie)
                        {
                            if (u.dead) Respawn(u);
                            u.hp = Mathf.Min(u.maxhp, u.hp + u.maxhp * 0.35f);
                        }
                    }
                }
                if (inter > 0)
                {
                    // The intermission is counted down in the same frame it starts; when it
                    // reaches zero the next wave begins.
                    inter -= dt;
                    if (inter <= 0) StartWave(wave + 1);
                }
            }
        }

        // The camera is placed after all movement so it follows this frame's positions.
        CamPlace(dt);
    }

    // ---------- GUI ----------
    public void YayinciPanelAc()
    {
        // Unscaled time keeps the six-second window independent of Time.timeScale.
        yayinciPanelT = Time.unscaledTime + 6f;
    }

    public static float UstKay {
        // The offset is KamAlanKayma only while KamAlan is set, else 0.
        get { return KamAlan ? KamAlanKayma : 0f; }
    }

    void OnGUI()
    {
        if (st == null)
        {
            // The style is built once and shared by every text helper; the first listed system
            // font found is used at size 32, otherwise the skin's font stays.
            st = new GUIStyle(GUI.skin.label);
            st.fontStyle = FontStyle.Bold;    // yazı inceliyordu: metin çakma çıkıyordu
            Font os = Font.CreateDynamicFontFromOSFont(new[] { "Bahnschrift", "Segoe UI", "Arial" }, 32);
            if (os != null) st.font = os;
            st.richText = true;
            st.wordWrap = false;
            st.clipping = TextClipping.Overflow;
        }
        // GUI units are scaled so the screen is always 1080 units tall: 1920×1080 gives gs 1 and
        // VW 1920, 2560×1440 gives gs 1.333 and VW 1920, and 3440×1440 gives VW 2580.
        gs = Screen.height / 1080f;
        VW = Screen.width / gs;
        GUI.matrix = Matrix4x4.Scale(new Vector3(gs, gs, 1));
        // duzRenk is reset on every call, so text colours pass through unconverted unless it is
        // set false later in the frame.
        duzRenk = true;

        if (HudGizle && state == State.Play) return; // HUD gizliyse oyunda hiçbir şey çizilmez
        bool kilitli = onayMod != null;
        // While a confirmation or error is up, the screens below are drawn disabled so they ignore
        // clicks; GUI.enabled is restored before the dialogs are drawn on top, the error last.
        if (kilitli || hataEkrani) GUI.enabled = false;
        if (state == State.Menu) MenuGUI();
        else { HudGUI(); OtoOynat.Simge(); if (state == State.End) EndGUI(); }
        GUI.enabled = true;
        if (kilitli) OnayGUI();
        if (hataEkrani) HataGUI();
    }

    // Dikey saydamlık geçişi; bir kerelik üretilir.
    static Texture2D Grad()
    {
        if (gradUst == null)
        {
            // A 1×64 texture whose alpha rises as (i/63)² from 0 in row 0 to 1 in row 63, with row
            // 32 at about 0.26; Clamp keeps the ends from wrapping into each other.
            gradUst = new Texture2D(1, 64, TextureFormat.RGBA32, false);
            for (int i = 0; i < 64; i++)
            {
                float t = i / 63f;
                gradUst.SetPixel(0, i, new Color(1, 1, 1, t * t));
            }
            gradUst.wrapMode = TextureWrapMode.Clamp;
            gradUst.Apply();
        }
        return gradUst;
    }

    // Köşeleri yuvarlatılmış dolu kutu.
    void Yuvar(Rect r, Color c, float rad, Texture2D img = null)
    {
        // Drawn only during Repaint; rad is passed as the corner radius, c tints the texture, and
        // white is used when no image is given.
        if (Event.current.type != EventType.Repaint) return;
        GUI.DrawTexture(r, img != null ? img : Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, rad);
    }

    // ZEMİN GÖLGESİ: kutunun çevresine yumuşak gölge dokusu çizer.
    void Golge(Rect r, float a)
    {
        if (Event.current.type != EventType.Repaint) return;
        // The style is built once with a 52-unit nine-slice border; if the texture is missing
        // nothing is drawn.
        if (golgeSt == null)
        {
            golgeSt = new GUIStyle();
            golgeSt.normal.background = Resources.Load<Texture2D>("Arayuz2/golge");
            golgeSt.border = new RectOffset(52, 52, 52, 52);
        }
        if (golgeSt.normal.background == null) return;
        Color onceki = GUI.color;
        GUI.color = new Color(1, 1, 1, a);
        // The shadow extends 30 units left and right, 18 up and 42 down, so it sits below the box;
        // a sets its opacity through GUI.color, which is restored after.
        golgeSt.Draw(new Rect(r.x - 30, r.y - 18, r.width + 60, r.height + 60), false, false, false, false);
        GUI.color = onceki;
    }

    void KalinYazi(Rect r, string s, int size, Color c)
    {
        // Every text call sets size and alignment on the shared style, so no caller can rely on
        // settings left by an earlier one.
        st.fontSize = size;
        st.alignment = TextAnchor.MiddleCenter;
        st.normal.textColor = new Color(0.02f, 0.02f, 0.04f, c.a * 0.9f);
        // Eight dark copies offset 2.5 units in every direction form an outline before the text
        // itself is drawn on top.
        for (int ox = -1; ox <= 1; ox++)
            for (int oy = -1; oy <= 1; oy++)
                if (ox != 0 || oy != 0)
                    GUI.Label(new Rect(r.x + ox * 2.5f, r.y + oy * 2.5f, r.width, r.height), s, st);
        // With duzRenk set the colour is used as given, otherwise converted to linear with its
        // alpha kept.
        Color lin = c.linear; lin.a = c.a;
        st.normal.textColor = duzRenk ? c : lin;
        GUI.Label(r, s, st);
    }

    void Lbl(Rect r, string s, int size, Color c, TextAnchor a, bool outline = true)
    {
        st.fontSize = size; st.alignment = a;
        if (outline)
        {
            st.normal.textColor = new Color(0, 0, 0, c.a * 0.85f);
            // The shadow copy has color tags stripped so it stays black; the lazy match stops at
            // the first '>', and other rich-text tags are kept.
            string plain = s.IndexOf('<') >= 0 ? Regex.Replace(s, "</?color.*?>", "") : s;
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), plain, st);
        }
        Color lin = c.linear; lin.a = c.a;
        st.normal.textColor = duzRenk ? c : lin;
        GUI.Label(r, s, st);
    }

    static Texture2D Doku(string ad)
    {
        // Results are cached by name, including null for a missing texture, so Resources.Load runs
        // once per name.
        if (!dokular.TryGetValue(ad, out Texture2D d))
        {
            d = Resources.Load<Texture2D>("Arayuz/" + ad);
            dokular[ad] = d;
        }
        return d;
    }

    void Fill(Rect r, Color c)
    {
        Color onceki = GUI.color;
        Color lin = c.linear; lin.a = c.a;   // sRGB → doğrusal, alfa öyle kalsın
        GUI.color = lin;
        Texture2D b = Doku("kutu");
        Texture2D k = Doku("kutu_k");
        // A plain rectangle is drawn when a texture is missing, the rect spans nearly the full
        // virtual width, or either side is under 23 units; otherwise a nine-slice box, with the
        // small style for sides under 40.
        if (b == null || k == null || r.width >= VW - 2f || r.height < 23f || r.width < 23f)
            GUI.DrawTexture(r, Texture2D.whiteTexture);
        else if (Event.current.type == EventType.Repaint)
        {
            // The box styles and parlakSt are created on the first repaint that reaches here, and
            // Btn draws its glare only once parlakSt exists.
            if (yuvB == null)
            {
                yuvB = new GUIStyle(); yuvB.normal.background = b; yuvB.border = new RectOffset(18, 18, 18, 18);
                yuvK = new GUIStyle(); yuvK.normal.background = k; yuvK.border = new RectOffset(11, 11, 11, 11);
                parlakSt = new GUIStyle(); parlakSt.normal.background = Doku("parlak");
                parlakSt.border = new RectOffset(18, 18, 18, 30);
            }
            (r.height < 40f || r.width < 40f ? yuvK : yuvB).Draw(r, false, false, false, false);
        }
        GUI.color = onceki;
    }

    void Resim(Rect r, string ad, Color c)
    {
        Texture2D t = Doku(ad);
        // A missing image falls back to a filled box in the same colour.
        if (t == null) { Fill(r, c); return; }
        Color onceki = GUI.color;
        Color lin = c.linear; lin.a = c.a;
        GUI.color = lin;
        GUI.DrawTexture(r, t, ScaleMode.StretchToFill, true);
        GUI.color = onceki;
    }

    bool Btn(Rect r, string s, Color bg, int size, bool enabled = true)
    {
        bool hov = enabled && r.Contains(Event.current.mousePosition);
        // Hover enlarges the rect by 3 units on each side, and the click area below grows with it.
        if (hov) r = new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6); // üzerine gelinince büyür
        Fill(new Rect(r.x, r.y + 6, r.width, r.height), new Color(0, 0, 0, 0.45f)); // gölge
        Fill(r, enabled ? Color.Lerp(bg, Color.black, 0.35f) : new Color(0.1f, 0.12f, 0.17f));
        // The layers are a shadow 6 units lower, a rim 35% darker than bg, and a face inset 3
        // units and 9 units shorter so the rim shows as a bottom lip.
        Fill(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 9), enabled
            ? (hov ? Color.Lerp(bg, Color.white, 0.2f) : bg) : new Color(0.16f, 0.19f, 0.27f));
        // The glare is drawn only for buttons at least 40 units tall and is dimmed when disabled.
        if (parlakSt != null && r.height >= 40f && Event.current.type == EventType.Repaint)
        {
            Color onceki = GUI.color; GUI.color = new Color(1, 1, 1, enabled ? 1f : 0.4f);
            parlakSt.Draw(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 9), false, false, false, false);
            GUI.color = onceki;
        }
        Lbl(r, s, size, enabled ? Color.white : new Color(0.45f, 0.48f, 0.55f), TextAnchor.MiddleCenter);
        // The invisible GUI.Button still runs for disabled buttons, but their clicks return false
        // and play no sound.
        bool tiklandi = GUI.Button(r, GUIContent.none, GUIStyle.none) && enabled;
        if (tiklandi) Ses.Arayuz("tik", 0.5f);
        return tiklandi;
    }

    bool ToGui(Vector3 world, out Vector2 p)
    {
        // Screen y counts up from the bottom while GUI y counts down from the top, hence the flip
        // before dividing by gs.
        Vector3 s = cam.WorldToScreenPoint(world);
        p = new Vector2(s.x / gs, (Screen.height - s.y) / gs);
        // With KamAlan set, points in the top KamAlanUst fraction are rejected (0.2 on a
        // 1080-pixel screen hides the top 216 pixels); points behind the camera (s.z ≤ 0) also
        // give false, and p is filled either way.
        if (KamAlan && Screen.height - s.y < Screen.height * KamAlanUst) return false;
        return s.z > 0;
    }
}

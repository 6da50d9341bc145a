/*
 * Runs one fighter, bot or zombie each frame. Tick counts timers down, applies gravity, and then
 * reads input for the player or runs AIFighter or AIZombie. Move then applies walking, dash and
 * knockback velocity, and Resolve pushes the unit out of the arena edge and obstacles; Animate and
 * Sync write the result to the transform. Attack, Agir, SarjVur, Skill and Yetenek2 often only arm
 * delay timers (vurT, yagmurT, alanT, atisT, hamleAtilT), which Tick fires later and drops if the
 * unit is stunned or dead. Hits scan g.units for living units of another team. Init must run
 * before Tick, because almost every path reads g.
 */
using UnityEngine;
using System.Collections.Generic;

/// Tek dövüşçü: oyuncu, bot ya da zombi.
public class Unit : MonoBehaviour {
    public bool isZombie;
    public bool isPlayer;
    public bool boss;
    public int team;
    GameObject kutuGo;
    public CharDef ch;
    public Gorunum gor;
    public ZDef zd;
    public string label = "";
    public float dm = 1f;
    /// <summary>
    /// lw and lo are only passed to KA.TierOf. A result above zero from lo adds body sparks, and
    /// one from lw adds weapon-tip sparks and tints shots and hit arcs.
    /// </summary>
    public int lw, lo;
    public float r = 0.5f;
    public float x, z, ang;
    public float hp, maxhp, spd, dmg;
    /// <summary>
    /// cd, scd, dcd, stun and inv are countdowns that Tick lowers by dt every frame with no floor,
    /// so they go negative; code tests them only with &gt; 0 or &lt;= 0. kx and kz are a separate
    /// impulse velocity that Move adds to position and decays each frame.
    /// </summary>
    public float cd, scd, dcd, stun, inv, swing, kx, kz, resp;
    public float bufDef, bufSpd, pop;
    public bool dead, dashing;
    public int kills;
    public int hand;
    public float swingMax = 0.2f;
    public Rig rig;
    public float spawnX;
    /// <summary>
    /// Boss timers read only in AIZombie. Their starting values delay the first slam by 4 s and the
    /// first summon by 8 s.
    /// </summary>
    public float tele, slamT = 4f, sumT = 8f;
    // Zombinin oyuncu çevresinde dolaştığı halka.
    float halkaR, halkaDonT;
    int halkaYon = 1;
    float kolT, inleT;

    // Hareket ve dash
    public float vx, vz;
    /// <summary>
    /// Dash state. dvx and dvz are the fixed dash velocity and dashT is the time left. dashMult is
    /// the damage multiplier; zero (as in Dodge) means the dash hits nothing. dashItme is the
    /// knockback for each hit.
    /// </summary>
    float dashT, dvx, dvz, dashMult, dashItme;
    Color dashCol;
    /// <summary>
    /// Holds the units already hit by the current dash so each is hit only once; every dash start
    /// clears it.
    /// </summary>
    readonly HashSet<Unit> dashHit = new HashSet<Unit>();
    /// <summary>
    /// Forward and sideways lean in degrees, smoothed in Animate and applied by Sync as pitch and
    /// roll on top of the yaw.
    /// </summary>
    float egOne, egYan;
    float atisT, elGizle;
    /// <summary>
    /// Set by Kay. While kayT is positive, Move decays knockback more slowly and calls g.KayCarp
    /// every frame.
    /// </summary>
    public float kayT;
    public int kayTakim;
    public Renderer halka;
    Game g;
    bool moving;
    float walk;

    // Zıplama
    public float y, vy;

    // Şarj, yan dash, kombo
    public float sarj;        // ağır tuşun basılı tutulduğu süre
    public float karsiT;      // karşı saldırı pencere süresi (sn)
    public float komboT;      // kombo penceresi (sn); dolunca kombo sıfırlanır
    public int adim;          // 0, 1, 2, 3 sıradaki yumruk
    /// <summary>
    /// A charge fraction k is derived from these as (sarj - SarjEsik) / (SarjTam - SarjEsik). For
    /// example, sarj = 0.69 gives 0.41 / 0.82 = 0.5. Below SarjEsik a release counts as a plain
    /// heavy attack.
    /// </summary>
    const float SarjEsik = 0.28f;
    const float SarjTam = 1.1f;

    // Yetenek 2 durumları
    public float cd2;
    /// <summary>
    /// Spinning state: donT is the time left, donAci is the extra yaw that Sync adds, and donVurT
    /// is the time to the next damage pulse.
    /// </summary>
    float donT, donAci, donVurT;
    // Dash bitince patlama yapılır.
    bool sayiVurusu;
    /// <summary>
    /// tutulan is the unit being lifted and tutT is the time left until the throw. firlatilan is
    /// the thrown unit awaiting its landing blast, and firlatT caps that wait.
    /// </summary>
    Unit tutulan, firlatilan;
    float tutT, firlatT;

    public int puan;
    bool devYumruk;       // bu dash vurduğunda yukarı fırlatır
    IkincilHareket ih;
    bool ihArandi;
    Unit kilit;           // saldırı anında kilitlenen hedef
    /// <summary>
    /// HedefAci uses kilit only while kilitT is positive. Attack sets kilitT to the hit delay plus
    /// 0.12 s, so facing stays on the target through the swing.
    /// </summary>
    float kilitT;
    /// <summary>
    /// Parameters of a pending hit, stored by Attack or Agir and read by VurusUygula when vurT runs
    /// out. Setting vurT to zero (on stun, death, Kay or Dodge) cancels the hit.
    /// </summary>
    float vurT, vurCarp, vurItme;
    int vurTur;           // 1 normal, 2 ağır
    bool vurKarsi, vurSon; // karşı saldırı vuruşu, 3-lü yumruğun sonu
    float atkT;
    /// <summary>
    /// The centre distance at which Attack's lunge aims to stop in front of its target.
    /// </summary>
    public const float TemasMesafe = 1f + 0.12f;

    // Boksör yetenekleri
    float yagmurT, yagmurK, hamleT, hamleAtilT, tozT;
    bool ucus;
    public const float ParlaSure = 0.10f;
    public const float KacisCd = 0.9f;
    /// <summary>
    /// parla is the time left on the hit flash. parlaAcik stays true for one extra ParlaUygula
    /// call, so the shader property is written back to zero alpha after the flash ends.
    /// </summary>
    float parla;
    bool parlaAcik;
    Renderer[] parlaR;
    MaterialPropertyBlock parlaB;
    static readonly int ParlaId = Shader.PropertyToID("_Parla");
    Transform sagEl;
    float sarjYayT;

    // AI
    float aiT, stuck, sd = 1f;
    float lx, lz, ct;

    /// <summary>
    /// Public static delays, in seconds, between a ranged attack and its projectile, read through
    /// AtisGecikme.
    /// </summary>
    public static float AtisSihirbaz = 0.26f;
    public static float AtisBasketbolcu = 0.33f;
    static readonly Color SarjRenk = new Color(1f, 0.78f, 0.2f);

    /// <summary>
    /// Only two ids get a delay; any other id, or a null ch, returns 0, so AtisYap fires on the
    /// same frame.
    /// </summary>
    float AtisGecikme {
        get {
            if (ch == null) return 0f;
            if (ch.id == "sihirbaz") return AtisSihirbaz;
            if (ch.id == "basketbolcu") return AtisBasketbolcu;
            return 0f;
        }
    }

    /// <summary>
    /// Cooldown that Yetenek2 writes into cd2 after one of the five named cases. Ids that take
    /// Yetenek2's default SarjVur path return from it before cd2 is set, so the 0 here never limits
    /// them.
    /// </summary>
    public float Cd2Max {
        get {
            if (ch == null) return 0f;
            switch (ch.id) {
                case "sihirbaz": return 7f;
                case "palyaco": return 7f;
                case "basketbolcu": return 7f;
                case "sumo": return 11f;
                case "akrobat": return 6f;
                default: return 0f;
            }
        }
    }

    Transform solEl;
    /// <summary>
    /// Runs only for the boksor id while running and moving, and only on humanoid rigs. Hand bones
    /// are looked up once and cached. Dust spawns 0.3 behind the unit every 0.16 s, and only while
    /// grounded.
    /// </summary>
    void KosuAlev(float dt) {
        if (rig == null || rig.anim == null || !rig.anim.isHuman) return;
        if (sagEl == null) sagEl = rig.anim.GetBoneTransform(HumanBodyBones.RightHand);
        if (solEl == null) solEl = rig.anim.GetBoneTransform(HumanBodyBones.LeftHand);
        tozT -= dt;
        if (tozT <= 0f && y <= 0f) {
            tozT = 0.16f;
            Fx.I.Burst(new Vector3(x - Mathf.Cos(ang) * 0.3f, 0.12f, z - Mathf.Sin(ang) * 0.3f),
                new Color(0.8f, 0.76f, 0.68f), 2, 1.2f);
        }
    }

    /// <summary>
    /// With an Animator, this feeds blend parameters and returns. Without one, it poses legs and
    /// arms by hand from walk and swing.
    /// </summary>
    void Animate(float dt) {
        if (rig == null) return;
        if (kosu && moving && !dead && ch != null && ch.id == "boksor") KosuAlev(dt);
        if (rig.anim != null) {
            rig.yuruyor = moving && stun <= 0f;
            if (rig.Ust) {
                float hd = Mathf.Cos(ang), hy = Mathf.Sin(ang);
                // Splits world velocity into the part along the facing direction (vimp) and the
                // part across it (vyan). Both are zeroed while dashing or stunned, so no step
                // cycle plays during those moves.
                float vimp = vx * hd + vz * hy, vyan = vx * hy - vz * hd;
                if (dashing || stun > 0f) { vimp = 0f; vyan = 0f; }
                // Dividing by the rendered body height lets one set of animator speed thresholds
                // fit any model scale. A height below 0.01 is treated as 1 to avoid dividing by
                // near zero.
                float boy = rig.anim.humanScale * rig.anim.transform.lossyScale.y;
                if (boy < 0.01f) boy = 1f;
                vimp /= boy; vyan /= boy;
                float mag = Mathf.Sqrt(vimp * vimp + vyan * vyan);
                float izinli = 1f, adimOlcek = 1f;
                // While running the blend is 1. Otherwise, if the rig has a distinct run speed, it
                // ramps from 0 at 1.15 × vIleri up to 1 at vKosu.
                float kosuBlend = kosu ? 1f : (rig.vKosu > rig.vIleri + 0.2f ? Mathf.Clamp01((mag - rig.vIleri * 1.15f) / Mathf.Max(0.1f, rig.vKosu - rig.vIleri * 1.15f)) : 0f);
                if (mag > 0.2f) {
                    float ax = Mathf.Abs(vimp), ay = Mathf.Abs(vyan);
                    // izinli is the animation's own speed for this direction, weighting the
                    // forward (or back) and side speeds by the velocity's components. Example:
                    // vimp 3, vyan 1, vIleri 2, vYan 1.5, blend 0 gives (6 + 1.5) / 4 = 1.875. mag
                    // is about 3.16, so AdimHizi becomes 1.69 and both components are scaled by
                    // 0.59.
                    izinli = (ax * ((vimp >= 0f) ? Mathf.Lerp(rig.vIleri, rig.vKosu, kosuBlend) : rig.vGeri) + ay * rig.vYan) / (ax + ay);
                    adimOlcek = Mathf.Clamp(mag / izinli, 0.75f, 2.4f);
                    float o = Mathf.Min(1f, izinli / mag); // sınırlamanın yönü değişmesin, hız sınırlanır
                    vimp *= o; vyan *= o;
                }
                rig.Sayi("HizX", vyan, 0.15f, dt);
                rig.Sayi("HizZ", vimp, 0.15f, dt);
                rig.Sayi("Kosu", mag > 0.2f ? kosuBlend : 0f, 0.25f, dt);
                rig.Sayi("AdimHizi", adimOlcek, 0.15f, dt);
                // Direction values are normalised by izinli and clamped to ±1, then turned into a
                // lean of up to 7° forward (11° when running) and 6° sideways.
                float tx = mag > 0.2f ? vimp / Mathf.Max(0.1f, izinli) : 0f;
                float ty = mag > 0.2f ? vyan / Mathf.Max(0.1f, izinli) : 0f;
                // 1 - e^(-7·dt) gives smoothing that does not depend on frame rate; at 60 fps it
                // is about 0.11 per frame.
                float t = 1f - Mathf.Exp(-7f * dt);
                egOne = Mathf.Lerp(egOne, Mathf.Clamp(tx, -1f, 1f) * (kosu ? 11f : 7f), t);
                egYan = Mathf.Lerp(egYan, Mathf.Clamp(ty, -1f, 1f) * 6f, t);
                rig.Ayar("Yuru", rig.yuruyor);
            } else {
                rig.anim.SetFloat("Hiz", rig.yuruyor ? (kosu ? 2f : 1f) : 0f, 0.08f, dt);
            }
            rig.Ayar("Sarj", sarj > SarjEsik && !dashing);

            if (ch != null && ch.id == "boksor") KurmaGuncelle();

            // pop briefly enlarges the model, by half its value here and by 2.2× it in the
            // fallback path.
            float pf = pop > 0 ? 1f + pop * 0.5f : 1f;
            rig.model.localScale = Vector3.one * (rig.scale * pf);
            return;
        }
        // --- Prosedürel yedek ---
        if (moving && stun <= 0f) walk += dt * spd * 1.7f;
        float legA = moving ? Mathf.Sin(walk) * 38f : 0f;
        if (rig.legR != null) rig.legR.localRotation = Quaternion.Euler(legA, 0, 0);
        if (rig.legL != null) rig.legL.localRotation = Quaternion.Euler(-legA, 0, 0);
        // armA rises from 0 to 1 and back as swing counts down from swingMax to 0, peaking halfway
        // through the swing.
        float armA = swing > 0 ? Mathf.Sin((1 - swing / swingMax) * Mathf.PI) : 0f;
        float reacR = rig.rest, reacL = rig.rest;
        // With rig.alt, only the hand chosen by hand swings; Attack flips hand on every attack.
        // Otherwise the right arm swings, and the left joins it when rig.both is set.
        if (rig.alt) {
            if (hand == 1) reacR = Mathf.Lerp(rig.rest, rig.hit, armA);
            else reacL = Mathf.Lerp(rig.rest, rig.hit, armA);
        } else {
            reacR = Mathf.Lerp(rig.rest, rig.hit, armA);
            if (rig.both) reacL = reacR;
        }
        if (isZombie) { reacR += Mathf.Sin(walk * 0.7f) * 8f; reacL -= Mathf.Sin(walk * 0.7f) * 8f; }
        rig.armR.localRotation = Quaternion.Euler(reacR, 0, 0);
        rig.armL.localRotation = Quaternion.Euler(reacL, 0, 0);
        float pfb = pop > 0 ? 1f + pop * 2.2f : 1f;
        rig.model.localScale = Vector3.one * (rig.scale * pfb);
        rig.model.localRotation = Quaternion.Euler(dashing ? 25f : (moving ? 6f : 0f), 0, 0);
    }

    /// <summary>
    /// Stores the Game and seeds Unstick's position sample from the spawn position. x, z and ang
    /// must already be set, because Sync writes them to the transform here.
    /// </summary>
    public void Init(Game game) { g = game; lx = x; lz = z; Sync(); }

    /// <summary>
    /// Ground position; y (the jump height) is left out on purpose so distance and effect math stay
    /// planar.
    /// </summary>
    public Vector3 Pos { get { return new Vector3(x, 0, z); } }

    /// <summary>
    /// Chooses the sound name for Skill (ikinci false) or Yetenek2 (ikinci true). A null ch falls
    /// to the default.
    /// </summary>
    string RolSes(bool ikinci) {
        switch (ch != null ? ch.id : "") {
            case "boksor": return ikinci ? "dalis" : "aparkat";
            case "basketbolcu": return "jonglor";
            case "sihirbaz": return "sihirbaz";
            case "palyaco": return ikinci ? "palyaco_korna" : "palyaco";
            case "sumo": return "gucluadam";
            case "akrobat": return "akrobat";
            default: return "yetenek";
        }
    }

    /// <summary>
    /// Planar centre-to-centre distance; callers add the radii themselves.
    /// </summary>
    public float Dist(Unit o) { float dx = o.x - x, dz = o.z - z; return Mathf.Sqrt(dx * dx + dz * dz); }

    /// <summary>
    /// ang is in radians with x = cos and z = sin, so the Unity yaw is 90° minus ang in degrees.
    /// Example: ang 0 (facing +x) gives yaw 90. While spinning, donAci is added on top.
    /// </summary>
    public void Sync() {
        transform.position = new Vector3(x, y, z);
        float gorunumAci = 90f - ang * Mathf.Rad2Deg + ((donT > 0f) ? donAci : 0f);
        // The yaw snaps on the first call (gorY is NaN), during dashes and spins, and when time is
        // paused. Otherwise it turns toward the target at up to 1100°/s for the player and 520°/s
        // for others.
        if (float.IsNaN(gorY) || dashing || donT > 0f || Time.deltaTime <= 0f) gorY = gorunumAci;
        else gorY = Mathf.MoveTowardsAngle(gorY, gorunumAci, (isPlayer ? 1100f : 520f) * Time.deltaTime);
        transform.rotation = Quaternion.Euler(0, gorY, 0) * Quaternion.Euler(egOne, 0f, -egYan);
    }
    float gorY = float.NaN;

    /// <summary>
    /// Order matters. Timers tick first, then gravity, then delayed actions fire, then input or AI
    /// picks a move direction. Move and Resolve run next, then effects, Animate and Sync. The dead
    /// checks stop a unit that died during this frame from moving or being redrawn.
    /// </summary>
    public void Tick(float dt) {
        cd2 -= dt;
        kilitT -= dt;
        cd -= dt; scd -= dt; dcd -= dt; stun -= dt; inv -= dt; bufDef -= dt; bufSpd -= dt;
        karsiT -= dt; komboT -= dt;
        // Yerçekimi
        if (y > 0f || vy > 0f) {
            y += vy * dt;
            vy -= 24f * dt;
            if (y <= 0f) {
                if (vy < -6f) Fx.I.Burst(new Vector3(x, 0.15f, z), new Color(0.85f, 0.8f, 0.7f), 6, 3f);
                y = 0f; vy = 0f;
            }
        }
        // Cleared every frame; only the player input branch sets it again, so AI units never run.
        kosu = false;

        if (atkT > 0f) atkT -= dt;
        // Stun or death cancels a pending hit instead of letting it land late.
        if (vurT > 0f) {
            if (stun > 0f || dead) vurT = 0f;
            else { vurT -= dt; if (vurT <= 0f) VurusUygula(); }
        }
        if (yagmurT > 0f) {
            if (stun > 0f || dead) yagmurT = 0f;
            else {
                yagmurT -= dt;
                if (yagmurT <= 0f) {
                    if (sagEl == null && rig != null && rig.anim != null && rig.anim.isHuman) sagEl = rig.anim.GetBoneTransform(HumanBodyBones.RightHand);
                    bool kk;
                    // Charged punch multiplier: 2.1 + 1.3k, so 2.1 at threshold charge and 3.4 at
                    // full charge. The attacker recoils 3.5 backwards along its facing.
                    float hs = g.DmgOf(this, 2.1f + 1.3f * yagmurK, out kk);
                    Fx.I.YayliYumruk(g, this, sagEl, yagmurK, hs, kk);
                    kx -= Mathf.Cos(ang) * 3.5f; kz -= Mathf.Sin(ang) * 3.5f;
                    if (isPlayer) g.shake = Mathf.Max(g.shake, 0.35f + 0.25f * yagmurK);
                }
            }
        }
        OzelGuncelle(dt);
        if (alanT > 0f) {
            if (stun > 0f || dead) alanT = 0f;
            else { alanT -= dt; if (alanT <= 0f) AlanVur(alanRenk); }
        }
        if (atisT > 0f) {
            if (stun > 0f || dead) atisT = 0f;
            else { atisT -= dt; if (atisT <= 0f) AtisYap(); }
        }
        // Shows the held weapon tip again after AtisYap or Yetenek2 hid it.
        if (elGizle > 0f) { elGizle -= dt; if (elGizle <= 0f && rig != null && rig.weaponTip != null) rig.weaponTip.gameObject.SetActive(true); }
        if (swing > 0f) swing -= dt;
        if (pop > 0) pop -= dt;
        if (parla > 0f || parlaAcik) ParlaUygula(dt);
        // After the 0.15 s wind-up set by Agir, the boksor dive starts unless a stun cut it off.
        if (hamleAtilT > 0f) { hamleAtilT -= dt; if (stun > 0f || dead) hamleAtilT = 0f; else if (hamleAtilT <= 0f) DalisBasla(); }
        if (hamleT > 0f) {
            hamleT -= dt;
            if (sagEl == null && rig != null && rig.anim != null && rig.anim.isHuman) sagEl = rig.anim.GetBoneTransform(HumanBodyBones.RightHand);
            if (sagEl != null) {
                Fx.I.Trail(sagEl.position, new Color(1f, 0.5f, 0.1f), 0.42f);
                Fx.I.Trail(sagEl.position, new Color(1f, 0.9f, 0.45f), 0.22f);
                Fx.I.Spark(sagEl.position, new Color(1f, 0.6f, 0.15f));
            }
        }

        float mx = 0, mz = 0;
        if (isPlayer) {
            // Camera-relative stick input, clamped to unit length so diagonals are not faster.
            Vector2 m = g.CamRelative(In.Move());
            mx = m.x; mz = m.y;
            float ml = Mathf.Sqrt(mx * mx + mz * mz);
            if (ml > 1f) { mx /= ml; mz /= ml; }

            if (stun <= 0f) {
                Vector2 cubuk = In.Move();
                bool sift = In.Shift();
                bool atak = In.Attack();
                bool agr = In.Heavy();
                // The skill fires from its own button or from attack and heavy pressed together;
                // that combination takes priority over both single actions.
                bool skl = In.Skill() || atak && agr;
                // While any attack is active, facing turns quickly toward the locked target (or
                // the camera angle); otherwise it follows the move direction more slowly.
                bool trg = skl | atak | agr || swing > 0f || atkT > 0f;
                if (trg) ang = Mathf.LerpAngle(ang * Mathf.Rad2Deg, HedefAci(g.CamAng) * Mathf.Rad2Deg,
                    1f - Mathf.Exp(-22f * dt)) * Mathf.Deg2Rad;
                else if (ml > 0.1f) {
                    float hd = Mathf.Atan2(mz, mx);
                    ang = Mathf.LerpAngle(ang * Mathf.Rad2Deg, hd * Mathf.Rad2Deg,
                        1f - Mathf.Exp(-11f * dt)) * Mathf.Deg2Rad;
                }
                // Running needs shift, the stick mostly forward, and no charge in progress.
                kosu = sift && cubuk.y > 0.5f && Mathf.Abs(cubuk.x) < 0.5f && sarj <= 0f;
                // Önce yetenek (L1+R1).
                if (skl) { sarj = 0f; if (scd <= 0f) Skill(); }
                else {
                    // Hafif yumruk/darbeler: şarjdan bağımsız, hemen atar.
                    if (atak) Attack();
                    // Non-melee characters have no charge: holding heavy calls Yetenek2 every
                    // frame, and only its own cooldown and state checks limit it.
                    if (agr && ch.type != AtkType.Melee) Yetenek2(0f); // yay/tüfek: şarj 2. yetenek
                    else if (agr && !dashing) {
                        // Comparing against the value before this frame makes the full-charge ring
                        // and sound play only on the frame the threshold is crossed.
                        bool onceDolu = sarj >= SarjTam;
                        sarj += dt;
                        if (!onceDolu && sarj >= SarjTam) {
                            if (ch.id != "boksor") Fx.I.Ring(new Vector3(x, 0.15f, z), 1.6f, SarjRenk, 0.25f);
                            Ses.Ya("silah", "yetenek", new Vector3(x, 1.2f, z), 0.3f, 1.5f, 0.08f);
                        }
                        if (ch.id != "boksor" && sarj > SarjEsik && Random.value < dt * 30f)
                            Fx.I.Spark(new Vector3(x + Mathf.Cos(ang) * 0.45f + Random.Range(-0.25f, 0.25f), 1.25f + y + Random.Range(-0.2f, 0.2f), z + Mathf.Sin(ang) * 0.45f + Random.Range(-0.25f,0.25f)), SarjRenk);
                        // Past the threshold, movement is slowed to 50% (85% for boksor), and
                        // boksor shows glove sparks instead of the generic ones.
                        if (sarj > SarjEsik) {
                            float slw = (ch.id == "boksor") ? 0.85f : 0.5f;
                            mx *= slw; mz *= slw;
                            if (ch.id == "boksor") SarjGorsel(dt);
                        }
                    }
                    else if (sarj > 0f) {
                        // On release, a short tap becomes Agir. A longer hold passes the 0..1
                        // fraction to Yetenek2 and falls back to Agir if Yetenek2 refuses. sarj is
                        // reset either way.
                        if (sarj < SarjEsik || !Yetenek2(Mathf.Clamp01((sarj - SarjEsik) / (SarjTam - SarjEsik)))) Agir();
                        sarj = 0f;
                    }
                }
                // Dodges from the dodge button, or from shift with the stick pushed sideways or
                // backwards; shift with the stick forward runs instead.
                if (dcd <= 0f && (In.Dodge() || (sift && (Mathf.Abs(cubuk.x) > 0.5f || cubuk.y < -0.5f))))
                    Dodge(mx, mz);
                // Zıplama
                if (In.Jump() && y <= 0f && !dashing) {
                    vy = 8.2f;
                    if (rig != null) rig.Tetik("Zipla");
                    Fx.I.Burst(new Vector3(x, 0.15f, z), new Color(0.85f, 0.8f, 0.7f), 5, 2.5f);
                }
            } else sarj = 0f;
        } else if (kutuT > 0f) {
            kutuT -= dt;
            kutuAng += Random.Range(-5f, 5f) * dt;
            mx = Mathf.Cos(kutuAng) * 0.5f; mz = Mathf.Sin(kutuAng) * 0.5f;
            ang = kutuAng;
        } else if (!isZombie) {
            AIFighter(dt, out mx, out mz);
        } else AIZombie(dt, out mx, out mz);

        if (dead) return;
        Move(mx, mz, dt);

        if (dead) return;
        if (!isZombie) {
            // Tier sparks fire with a probability proportional to dt and tier, so about 6 × tier
            // per second, regardless of frame rate.
            int et = KA.TierOf(lo);
            int ei = KA.TierOf(lw);
            if (et > 0 && Random.value < dt * et * 6f) {
                Vector3 v = new Vector3(x + Random.Range(-0.5f, 0.5f), Random.Range(0.2f, 1.7f), z + Random.Range(-0.5f, 0.5f));
                Fx.I.Spark(v, KA.Tier[et]);
            }
            if (ei > 0 && rig != null && rig.weaponTip != null && Random.value < dt * ei * 6f)
                Fx.I.Spark(rig.weaponTip.position, KA.Tier[ei]);
        }
        if (stun > 0f && Random.value < dt * 10f) Fx.I.Spark(new Vector3(x, 2.1f, z), KA.Hex("ffe14a"));

        Animate(dt);
        Sync();

        // Kutu taşıyan birim: kutu başının üstünde durur.
        if (kutuT > 0f) {
            // The box is created on first need, larger for bosses, and held above the head bone.
            // It is destroyed as soon as kutuT runs out.
            if (kutuGo == null) kutuGo = Models.Prim(PrimitiveType.Cube, transform, Vector3.zero,
                Vector3.one * (boss ? 1.5f : 0.78f), Models.Mat(KA.Hex("c9a26b"), 0f));
            Transform bas = (rig != null && rig.anim != null && rig.anim.isHuman) ? rig.anim.GetBoneTransform(HumanBodyBones.Head) : null;
            kutuGo.transform.position = bas != null ? bas.position + Vector3.up * 0.08f
                : new Vector3(x, y + 1.6f * (rig != null ? rig.scale : 1f), z);
        } else if (kutuGo != null) { Destroy(kutuGo); kutuGo = null; }
    }

    // === Animasyon ===
    public bool kosu;

    public float kutuT, kutuAng;

    // === Savrulma / itme ===
    public void Kay(float ax, float az, float hiz, int takim) {
        if (boss || dead) return;
        float l = Mathf.Sqrt(ax * ax + az * az);
        if (l < 0.3f) { ax = Mathf.Cos(ang); az = Mathf.Sin(ang); l = 1f; }
        kx = ax / l * hiz; kz = az / l * hiz;
        vx = 0f; vz = 0f;
        kayT = 0.9f; kayTakim = takim;
        dashing = false; sarj = 0f; vurT = 0f;
        stun = Mathf.Max(stun, 1.7f);
        vy = Mathf.Max(vy, 3.2f);
        if (rig != null && !isZombie) rig.Tetik("Savrul", null);
    }

    /// <summary>
    /// Adds to existing knockback rather than replacing it, and a zero vector is ignored. Bosses
    /// take 20% of the force. A force of 9 or more also launches and briefly stuns non-bosses; for
    /// example, f = 14 gives a vertical speed of at least 3.5 + 3.08 = 6.58.
    /// </summary>
    public void Knock(float ax, float az, float f) {
        if (boss) f *= 0.2f;
        float l = Mathf.Sqrt(ax * ax + az * az);
        if (l < 0.0001f) return;
        kx += ax / l * f; kz += az / l * f;
        if (f >= 9f && !boss) {
            vy = Mathf.Max(vy, 3.5f + f * 0.22f);
            stun = Mathf.Max(stun, 0.35f);
            if (rig != null && !isZombie) rig.Tetik("Savrul", null);
        }
    }

    // === Saldırı ===
    public void Attack() {
        if (cd > 0f || stun > 0f || dashing) return;
        cd = ch.rate;
        if (isPlayer) Game.OlcSaldiri++;
        bool boks = ch.id == "boksor";
        float carp = 1f;
        float itme = ch.id == "sumo" ? 9f : boks ? 2.6f : 4f;
        bool karsi = false;
        if (!isZombie && ch.type == AtkType.Melee) {
            if (komboT <= 0f) adim = 0;
            adim = adim % 3 + 1;
            komboT = ch.rate + 0.6f;
            if (adim == 2) { carp = 1.15f; if (!boks) itme++; }
            if (adim == 3) { carp = 1.7f; itme = 13f; cd = ch.rate * 1.5f; }
            if (karsiT > 0f) { karsi = true; karsiT = 0f; carp = 2.2f; itme = 14f; adim = 0; }
        }
        swingMax = Mathf.Min(0.22f, ch.rate * 0.8f);
        swing = swingMax;
        hand = 1 - hand;
        if (rig != null) rig.Tetik(karsi ? "Karsi" : adim > 0 ? "Saldiri" + adim : "Saldiri", "Saldiri");
        Ses.Cal("savur", new Vector3(x, 1.2f, z), isPlayer ? 0.45f : 0.2f, 1f, 0.15f);

        // Ranged attacks skip the melee path. With a delay they arm atisT and fire later in Tick;
        // otherwise AtisYap runs at once.
        if (ch.type == AtkType.Ranged) {
            float gec = rig != null && rig.Ust ? AtisGecikme : 0f;
            atkT = gec + 0.2f;
            if (gec > 0f) { atisT = gec; return; }
            AtisYap();
            return;
        }
        vurTur = 1; vurCarp = carp; vurItme = itme; vurKarsi = karsi; vurSon = adim == 3;
        bool sert = karsi || adim == 3;
        float gecikme = 0f;
        // Delays apply only to rigs with rig.Ust; without one, the hit resolves on the same frame.
        if (rig != null && rig.Ust) {
            if (ch.id == "palyaco") gecikme = sert ? 0.38f : adim == 2 ? 0.29f : 0.36f;
            else if (ch.id == "sumo" && sert) gecikme = 0.43f;
            else gecikme = sert ? 0.19f : adim == 2 ? 0.15f : 0.12f;
        }
        atkT = gecikme + 0.22f;
        // The lunge speed is chosen so that knockback decaying at rate 7 covers the gap to
        // TemasMesafe by the time the hit lands, using distance = v / 7 × (1 - e^(-7t)). Example:
        // gap 1, delay 0.12 gives 7 / 0.568 ≈ 12.3, within the 0 to 15 clamp. Without a target,
        // there is a small fixed forward step.
        Unit hedef = isZombie ? null : VurusHedefi(ch.range + 1.1f, 55f);
        if (hedef != null) {
            kilit = hedef; kilitT = gecikme + 0.12f;
            if (!isPlayer) ang = Mathf.Atan2(hedef.z - z, hedef.x - x);
            float kalan = Dist(hedef) - TemasMesafe;
            float sure = Mathf.Max(0.06f, gecikme);
            Atil(Mathf.Clamp(kalan * 7f / (1f - Mathf.Exp(-7f * sure)), 0f, 15f), Mathf.Atan2(hedef.z - z, hedef.x - x));
        } else Atil(sert ? 4.5f : 2.6f);
        if (gecikme > 0f) { vurT = gecikme; return; }
        VurusUygula();
    }

    /// <summary>
    /// The projectile starts 1.1 ahead with ±0.03 rad of spread and lives range / pspd seconds, so
    /// it travels about ch.range. Its size grows with the weapon tier.
    /// </summary>
    void AtisYap() {
        int or = KA.TierOf(lw);
        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
        bool kr;
        float hs = g.DmgOf(this, 1f, out kr);
        float aa = ang + Random.Range(-0.03f, 0.03f);
        g.Shoot(this, x + c * 1.1f, z + s * 1.1f, Mathf.Cos(aa) * ch.pspd, Mathf.Sin(aa) * ch.pspd, hs, kr,
            ch.range / ch.pspd, 0.16f + 0.03f * or, or > 0 ? KA.Tier[or] : KA.Hex("9fe8ff"), false);
        Fx.I.Burst(new Vector3(x + c * 1.2f, 1.2f, z + s * 1.2f), KA.Hex("ffe9a0"), 2, 2f);
        // Only a weapon tip whose name starts with "Eldeki" is hidden, for at least 0.18 s.
        if (rig != null && rig.weaponTip != null && rig.weaponTip.name.StartsWith("Eldeki")) {
            rig.weaponTip.gameObject.SetActive(false);
            elGizle = Mathf.Max(0.18f, ch.rate * 0.55f);
        }
    }

    void Atil(float f) { Atil(f, ang); }

    /// <summary>
    /// Adds a forward impulse to the knockback velocity. Zombies and units already dashing never
    /// lunge.
    /// </summary>
    void Atil(float f, float yon) {
        if (isZombie || dashing) return;
        kx += Mathf.Cos(yon) * f;
        kz += Mathf.Sin(yon) * f;
    }

    /// <summary>
    /// Returns the closest living enemy within menzil plus its radius and within ±yarimAci degrees
    /// of the view direction. The player uses the camera angle, so aiming follows the camera rather
    /// than the body. Returns null if none qualifies.
    /// </summary>
    Unit VurusHedefi(float menzil, float yarimAci) {
        Unit en = null;
        float enD = 1e9f;
        float bakis = isPlayer ? g.CamAng : ang;
        for (int i = 0; i < g.units.Count; i++) {
            Unit o = g.units[i];
            if (o.dead || o.team == team) continue;
            float d = Dist(o);
            if (d > menzil + o.r || d >= enD) continue;
            if (Mathf.Abs(Mathf.DeltaAngle(bakis * Mathf.Rad2Deg, Mathf.Atan2(o.z - z, o.x - x) * Mathf.Rad2Deg)) > yarimAci) continue;
            enD = d; en = o;
        }
        return en;
    }

    /// <summary>
    /// Falls back to the given angle when there is no live lock or it has expired.
    /// </summary>
    float HedefAci(float varsayilan) {
        if (kilitT <= 0f || kilit == null || kilit.dead) return varsayilan;
        return Mathf.Atan2(kilit.z - z, kilit.x - x);
    }

    /// <summary>
    /// The child lookup runs once; a missing component is remembered as null and not searched
    /// again.
    /// </summary>
    IkincilHareket Ih() {
        if (!ihArandi) { ihArandi = true; ih = GetComponentInChildren<IkincilHareket>(); }
        return ih;
    }

    /// <summary>
    /// Returns false and p zero when there is no glove; callers then use a fixed point in front of
    /// the chest.
    /// </summary>
    public bool EldivenNoktasi(out Vector3 p) {
        p = Vector3.zero;
        IkincilHareket h = Ih();
        if (h == null || !h.EldivenVar) return false;
        p = h.OnEldiven(new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)));
        return true;
    }

    /// <summary>
    /// Resolves a hit stored by Attack or Agir and clears vurT first, so it cannot fire twice.
    /// Heavy hits reach 0.3 further. Every enemy in range and arc is knocked back and hurt, not
    /// just the locked target.
    /// </summary>
    void VurusUygula() {
        vurT = 0f;
        if (dead || ch == null) return;
        bool agir = vurTur == 2;
        float carp = vurCarp, itme = vurItme;
        int or = KA.TierOf(lw);
        Color col = agir || vurKarsi ? SarjRenk : or > 0 ? KA.Tier[or] : Color.white;
        float menzil = ch.range + (agir ? 0.3f : 0f);
        if (vurKarsi && isPlayer) g.Text(new Vector3(x, 2.6f, z), "KARŞI SALDIRI!", SarjRenk, true);
        if (agir && ch.id == "boksor")
            Fx.I.Burst(new Vector3(x + Mathf.Cos(ang) * 1.2f, 1.25f + y, z + Mathf.Sin(ang) * 1.2f), new Color(1f, 0.5f, 0.1f), 8, 7f);
        if (ch.id != "boksor" && ch.id != "sumo" && ch.id != "enfekte")
            Fx.I.Arc(new Vector3(x, 1f + y, z), ang, ch.arcDeg * Mathf.Deg2Rad, ch.range + (agir ? 0.6f : vurSon || vurKarsi ? 0.7f : 0.3f), col);
        g.KasaVur(this, ch.range + (agir ? 0.5f : 0.3f), ch.arcDeg, ch.dmg * carp);
        var lst = g.units;
        int say = 0;
        for (int i = 0; i < lst.Count; i++) {
            Unit o = lst[i];
            if (o.dead || o.team == team) continue;
            float d = Dist(o);
            if (d > menzil + o.r) continue;
            // Yay dışında kalsa da gövdeye değen hedef vurulur.
            if (Mathf.Abs(Mathf.DeltaAngle(ang * Mathf.Rad2Deg, Mathf.Atan2(o.z - z, o.x - x) * Mathf.Rad2Deg)) > ch.arcDeg / 2f && d > o.r + r) continue;
            bool kr;
            float hs = g.DmgOf(this, carp, out kr);
            // A counter that did not crit is forced to crit with 1.8× damage.
            if (vurKarsi && !kr) { kr = true; hs *= 1.8f; }
            o.Knock(o.x - x, o.z - z, itme);
            g.Hurt(o, hs, this, kr);
            say++;
        }
        // The glove pop and, for the player, hit stop and shake happen only if at least one enemy
        // was struck.
        if (say > 0 && !isZombie) {
            bool sert = vurSon || vurKarsi || agir;
            IkincilHareket h = Ih();
            if (h != null) h.Pop(new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)), sert ? 1.5f : 1f);
            if (isPlayer && sert) { g.HitStop(0.13f); g.shake = Mathf.Max(g.shake, 0.5f); }
        }
    }

    /// <summary>
    /// For melee characters this is a slow single heavy hit at 1.65× with knockback 10. Others
    /// simply fall back to Attack.
    /// </summary>
    public void Agir() {
        if (cd > 0f || stun > 0f || dashing) return;
        if (ch.type != AtkType.Melee) { Attack(); return; }
        // Boksor has no direct heavy hit: it only arms hamleAtilT, and Tick starts the dive after
        // 0.15 s.
        if (ch.id == "boksor") {
            cd = 0.75f; adim = 0;
            swingMax = 0.26f; swing = swingMax;
            atkT = 0.55f; vurT = 0f;
            if (rig != null) rig.Tetik("Agir", "Yetenek");
            Ses.Cal("savur", new Vector3(x, 1.2f, z), isPlayer ? 0.6f : 0.25f, 0.8f, 0.1f);
            hamleAtilT = 0.15f;
            float ba = Random.value * 6.28f;
            for (int i = 0; i < 2; i++) Fx.I.Arc(new Vector3(x, 0.6f + i * 0.4f + y, z), ba + i * 3.1f, 2.2f, 1.1f, Color.white);
            return;
        }
        cd = ch.rate * 1.7f; adim = 0;
        swingMax = 0.26f; swing = swingMax;
        if (rig != null) rig.Tetik("Agir", "Yetenek");
        Ses.Cal("savur", new Vector3(x, 1.2f, z), isPlayer ? 0.6f : 0.25f, 0.8f, 0.1f);
        vurTur = 2; vurCarp = 1.65f; vurItme = 10f; vurKarsi = false; vurSon = false;
        float gecikme = rig != null && rig.Ust ? (ch.id == "palyaco" ? 0.27f : 0.22f) : 0f;
        atkT = gecikme + 0.25f;
        Atil(4f);
        if (gecikme > 0f) { vurT = gecikme; return; }
        VurusUygula();
    }

    /// <summary>
    /// The dive covers 3.6 units in 0.2 s, a speed of 18 per second, at 1.65× damage. ucus makes
    /// the first hit launch the target and cut the dash to at most 0.04 s.
    /// </summary>
    void DalisBasla() {
        dashing = true; dashT = 0.2f;
        dvx = Mathf.Cos(ang) * 3.6f / 0.2f; dvz = Mathf.Sin(ang) * 3.6f / 0.2f;
        dashMult = 1.65f; dashCol = new Color(1f, 0.6f, 0.15f);
        dashHit.Clear();
        inv = Mathf.Max(inv, 0.22f);
        dashItme = 13f; ucus = true; devYumruk = false;
        hamleT = 0.22f;
        vy = Mathf.Max(vy, 2.4f);
        Fx.I.Burst(new Vector3(x, 0.2f, z), new Color(0.85f, 0.8f, 0.7f), 10, 4f);
    }

    /// <summary>
    /// Non-boksor charged dash. Example k = 0.5 gives distance 5.35, speed 26.75, damage 2.75× and
    /// knockback 15. Boksor instead arms yagmurT, and Tick fires the punch.
    /// </summary>
    public void SarjVur(float k) {
        if (stun > 0f || dashing) return;
        cd = 0.45f; adim = 0;
        if (ch.id == "boksor") {
            yagmurK = k;
            yagmurT = rig != null && rig.Ust ? 0.1f : 0.001f;
            swingMax = 0.3f; swing = 0.3f;
            atkT = Mathf.Max(atkT, 0.5f);
            if (rig != null) rig.Tetik("SarjVur", "Yetenek");
            Ses.Ya("dalis", "yetenek", new Vector3(x, 1.2f, z), isPlayer ? 0.8f : 0.4f, 1.2f, 0.08f);
            if (isPlayer && k >= 1f) g.Text(new Vector3(x, 2.6f, z), "TAM ŞARJ!", SarjRenk, true);
            return;
        }
        float mesafe = 3.2f + 4.3f * k, sure = 0.2f;
        dashing = true; dashT = sure;
        dvx = Mathf.Cos(ang) * mesafe / sure; dvz = Mathf.Sin(ang) * mesafe / sure;
        dashMult = 2.1f + 1.3f * k; dashCol = SarjRenk;
        dashHit.Clear();
        inv = 0.25f;
        dashItme = 12f + 6f * k;
        devYumruk = false; ucus = false;
        swingMax = 0.3f; swing = 0.3f;
        if (rig != null) rig.Tetik("SarjVur", "Yetenek");
        Ses.Ya("dalis", "yetenek", new Vector3(x, 1.2f, z), isPlayer ? 0.8f : 0.4f, 1.2f, 0.08f);
        Fx.I.Burst(new Vector3(x, 1.1f, z), SarjRenk, 14 + (int)(k * 16f), 8f);
        if (isPlayer) {
            g.shake = Mathf.Max(g.shake, 0.25f + 0.3f * k);
            if (k >= 1f) g.Text(new Vector3(x, 2.6f, z), "TAM ŞARJ!", SarjRenk, true);
        }
    }

    /// <summary>
    /// Restarts the flash at full strength; Tick then calls ParlaUygula until it has faded and been
    /// cleared.
    /// </summary>
    public void Parla() { parla = ParlaSure; }

    /// <summary>
    /// Fades the shader property's alpha linearly from 0.09 to 0 over ParlaSure. The renderer list
    /// is fetched once, so renderers added later are not tinted, and particle renderers are
    /// skipped.
    /// </summary>
    void ParlaUygula(float dt) {
        parla -= dt;
        if (parlaR == null) parlaR = GetComponentsInChildren<Renderer>();
        if (parlaB == null) parlaB = new MaterialPropertyBlock();
        float k = Mathf.Clamp01(parla / ParlaSure);
        Color c = new Color(1f, 0.95f, 0.86f); c.a = parla > 0f ? k * 0.09f : 0f;
        parlaAcik = parla > 0f;
        for (int i = 0; i < parlaR.Length; i++) {
            Renderer rd = parlaR[i];
            if (rd == null || rd is ParticleSystemRenderer) continue;
            rd.GetPropertyBlock(parlaB);
            parlaB.SetColor(ParlaId, c);
            rd.SetPropertyBlock(parlaB);
        }
    }

    /// <summary>
    /// The spark interval shrinks from 0.12 s at threshold to 0.04 s at full charge. Example: k =
    /// 0.5 gives 0.08 s.
    /// </summary>
    void SarjGorsel(float dt) {
        // Boksör şarjı: eldivende kıvılcım; şarj doldukça sıklaşır, tam şarjda eldiven parlar.
        sarjYayT -= dt;
        if (sarjYayT > 0f) return;
        float k = Mathf.Clamp01((sarj - SarjEsik) / (SarjTam - SarjEsik));
        sarjYayT = Mathf.Lerp(0.12f, 0.04f, k);
        Vector3 p;
        if (!EldivenNoktasi(out p)) p = new Vector3(x + Mathf.Cos(ang) * 0.45f, 1.25f + y, z + Mathf.Sin(ang) * 0.45f);
        Fx.I.Spark(p, k >= 1f ? Color.white : SarjRenk);
        if (k >= 1f) Fx.I.Trail(p, SarjRenk, 0.4f);
    }

    /// <summary>
    /// The 0.001 floor keeps kurma non-zero for the whole charge, even right at the threshold; any
    /// other state writes 0.
    /// </summary>
    void KurmaGuncelle() {
        if (!ihArandi) { ihArandi = true; ih = GetComponentInChildren<IkincilHareket>(); }
        if (ih == null) return;
        bool var = !dead && stun <= 0f && !dashing && sarj > SarjEsik;
        ih.kurma = var ? Mathf.Max(0.001f, Mathf.Clamp01((sarj - SarjEsik) / (SarjTam - SarjEsik))) : 0f;
    }

    // ===================== ÖZEL YETENEK & YETENEK 2 =====================
    float alanT;
    Color alanRenk;

    /// <summary>
    /// Area hit of radius skR plus target radius, dealt by immediate skills or later by Tick via
    /// alanT. Boksor hits knock back at 9 and launch non-bosses straight up; others knock back at
    /// 14. A skStun above zero overwrites the stun of non-bosses.
    /// </summary>
    void AlanVur(Color col) {
        alanT = 0f;
        if (dead || ch == null) return;

        Fx.I.Ring(new Vector3(x, 0.15f, z), ch.skR, col, 0.35f);
        if (ch.id != "boksor") {
            Fx.I.Ring(new Vector3(x, 0.15f, z), ch.skR * 0.6f, Color.white, 0.3f);
            Fx.I.Burst(new Vector3(x, 0.5f, z), col, 36, 12f);
        }
        if (ch.id == "palyaco") {
            Vector3 pc = new Vector3(x + Mathf.Cos(ang) * 0.9f, 0.15f, z + Mathf.Sin(ang) * 0.9f);
            Fx.I.Ring(pc, ch.skR * 1.25f, KA.Hex("ffe9a0"), 0.55f);
            Fx.I.Ring(pc, ch.skR * 0.35f, Color.white, 0.2f);
            for (int i = 0; i < 12; i++) {
                float aa = i / 12f * 6.283f;
                Fx.I.Toz(pc + new Vector3(Mathf.Cos(aa) * 0.4f, 0, Mathf.Sin(aa) * 0.4f),
                    new Vector3(Mathf.Cos(aa) * 3.2f, 0.5f, Mathf.Sin(aa) * 3.2f), Random.Range(0.5f, 0.8f), Random.Range(0.5f, 0.8f), 0.22f);
            }
            g.shake = Mathf.Max(g.shake, isPlayer ? 0.75f : 0.5f);
            Ses.Cal("vurus", pc, 1f, 1f, 0.08f);
        }

        bool boks = ch.id == "boksor";
        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
        int salsay = 0;
        if (boks) {
            vy = Mathf.Max(vy, 4.6f);
            for (int i = 0; i < 10; i++) {
                float aa = i / 10f * 6.283f;
                Fx.I.Toz(new Vector3(x + Mathf.Cos(aa) * 0.35f, 0.12f, z + Mathf.Sin(aa) * 0.35f),
                    new Vector3(Mathf.Cos(aa) * 2.6f, 0.35f, Mathf.Sin(aa) * 2.6f), Random.Range(0.45f, 0.7f), Random.Range(0.5f, 0.8f), 0.22f);
            }
            Fx.I.Isabet(new Vector3(x + c * 0.7f, 1.7f, z + s * 0.7f), Vector3.up, 1.3f);
        }
        var lst = g.units;
        for (int i = 0; i < lst.Count; i++) {
            Unit o = lst[i];
            if (o.dead || o.team == team) continue;
            if (Dist(o) > ch.skR + o.r) continue;
            bool skKrit;
            float hs = g.DmgOf(this, ch.skMult, out skKrit);
            o.Knock(o.x - x, o.z - z, boks ? 9f : 14f);
            if (boks && !o.boss) o.vy = Mathf.Max(o.vy, 10.5f);
            if (ch.skStun > 0f && !o.boss) o.stun = ch.skStun;
            g.Hurt(o, hs, this, skKrit);
            salsay++;
        }
        if (boks && salsay > 0 && isPlayer) { g.HitStop(0.13f); g.shake = Mathf.Max(g.shake, 0.7f); }
    }

    /// <summary>
    /// Sihirbaz teleports, and sumo tries a grab first, falling through to the generic skills if
    /// nobody is in front. Then come area skills, the basketbolcu special, a fan of shots, and
    /// otherwise a dash of skDist. The cooldown and callouts happen before any of these, so they
    /// play even if the skill finds no target.
    /// </summary>
    public void Skill() {
        if (scd > 0f || stun > 0f || dashing) return;
        int or = KA.TierOf(lw);
        Color col = or > 0 ? KA.Tier[or] : ch.col;
        scd = ch.skCd;
        if (rig != null) rig.Tetik("Yetenek");
        Ses.Ya(RolSes(false), "yetenek", new Vector3(x, 1.2f, z), isPlayer ? 0.9f : 0.55f, 1f, 0.08f);
        if (isPlayer) { g.Text(new Vector3(x, 2.6f, z), ch.skillName.ToUpper(), col, true); g.shake = 0.5f; }
        else if (!isZombie) g.Text(new Vector3(x, 2.5f * (rig != null ? rig.scale : 1f), z), ch.skillName.ToUpper(), col, false);

        if (ch.id == "sihirbaz") { Kaybol(col); return; }
        if (ch.id == "sumo" && KaldirBasla()) return;

        if (ch.skill == SkillKind.Wide || ch.skill == SkillKind.Slam) {
            swingMax = 0.3f; swing = 0.3f;
            // With rig.Ust, boksor and palyaco delay the area hit through alanT so it lands later
            // in the animation; otherwise it lands now.
            if (ch.id == "boksor" && rig != null && rig.Ust) { alanT = 0.24f; alanRenk = col; atkT = Mathf.Max(atkT, 0.45f); Fx.I.Ring(new Vector3(x, 0.15f, z), 1.2f, col, 0.22f); return; }
            if (ch.id == "palyaco" && rig != null && rig.Ust) { alanT = 0.67f; alanRenk = col; atkT = Mathf.Max(atkT, 1.05f); swingMax = 0.9f; swing = 0.9f; return; }
            AlanVur(col);
        } else if (ch.id == "basketbolcu") {
            OzelEfekt.LobutYagmuru(g, this, ch.skN, ch.skMult, col);
        } else if (ch.skill == SkillKind.Fan) {
            for (int i = 0; i < ch.skN; i++) {
                // Shots are spread 0.13 rad apart and centred on the facing. Example: skN = 5
                // gives offsets -0.26, -0.13, 0, 0.13, 0.26.
                float aa = ang + (i - (ch.skN - 1) / 2f) * 0.13f;
                bool skKrit;
                float hs = g.DmgOf(this, ch.skMult, out skKrit);
                g.Shoot(this, x, z, Mathf.Cos(aa) * 28f, Mathf.Sin(aa) * 28f, hs, skKrit, 0.6f, 0.22f + 0.03f * or, col, true);
            }
        } else {
            // Speed is set so the dash covers skDist in 0.18 s.
            float sp = ch.skDist / 0.18f;
            dashing = true; dashT = 0.18f;
            dvx = Mathf.Cos(ang) * sp; dvz = Mathf.Sin(ang) * sp;
            dashMult = ch.skMult; dashCol = col;
            dashHit.Clear(); inv = 0.3f;
            dashItme = 8f;
            if (ch.id == "akrobat") {
                vy = Mathf.Max(vy, 6.5f); inv = 0.55f;
                Perende p = Perende.Ekle(this);
                if (p != null) p.Basla(0.54f, 1f);
                Fx.I.Ring(new Vector3(x, 0.15f, z), 1.6f, KA.Hex("ff6a8a"), 0.3f);
            }
        }
    }

    /// <summary>
    /// Fires eight shots in a full circle, then jumps 5.5 units directly away from the nearest
    /// enemy within 15 (or backwards if there is none). The landing is clamped to ±38.5 and then
    /// passed through Resolve. Afterwards the unit faces that enemy and is invulnerable for 0.8 s.
    /// </summary>
    void Kaybol(Color col) {
        Vector3 eski = new Vector3(x, 1f, z);
        for (int i = 0; i < 10; i++) Fx.I.Toz(new Vector3(x + Random.Range(-0.6f, 0.6f), 0.3f, z + Random.Range(-0.6f, 0.6f)),
            new Vector3(Random.Range(-1.2f, 1.2f), Random.Range(0.8f, 2f), Random.Range(-1.2f, 1.2f)), Random.Range(1.2f, 2f), Random.Range(0.9f, 1.3f), 0.45f);
        Fx.I.Burst(eski, new Color(0.55f, 0.5f, 0.62f), 40, 6f);
        Fx.I.Burst(eski, new Color(0.85f, 0.8f, 0.95f), 20, 3f);
        Fx.I.Ring(new Vector3(x, 0.15f, z), 2.2f, new Color(0.7f, 0.5f, 1f), 0.35f);
        for (int i = 0; i < 8; i++) {
            float aa = i / 8f * Mathf.PI * 2f;
            bool kr;
            float hs = g.DmgOf(this, ch.skMult, out kr);
            g.Shoot(this, x, z, Mathf.Cos(aa) * 20f, Mathf.Sin(aa) * 20f, hs, kr, 0.45f, 0.22f, col, true);
        }
        Unit en = g.Nearest(this, 15f);
        float tx = en != null ? x - en.x : -Mathf.Cos(ang);
        float tz = en != null ? z - en.z : -Mathf.Sin(ang);
        float tl = Mathf.Max(0.001f, Mathf.Sqrt(tx * tx + tz * tz));
        float arad = 38.5f;
        x = Mathf.Clamp(x + tx / tl * 5.5f, -arad, arad);
        z = Mathf.Clamp(z + tz / tl * 5.5f, -arad, arad);
        if (en != null) ang = Mathf.Atan2(en.z - z, en.x - x);
        inv = 0.8f; vx = 0f; vz = 0f;
        Resolve(); Sync();
        Fx.I.Burst(new Vector3(x, 1f, z), new Color(0.75f, 0.6f, 1f), 30, 5f);
        Ses.Cal("savur", new Vector3(x, 1f, z), isPlayer ? 0.7f : 0.35f, 1.6f, 0.08f);
    }

    /// Önündeki en yakın düşmanı kaldırır; bulamazsa false.
    bool KaldirBasla() {
        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
        Unit en = null;
        float enD = 3f;
        foreach (Unit o in g.units) {
            if (o.dead || o.team == team || o.boss) continue;
            float dx = o.x - x, dz = o.z - z;
            float d = Mathf.Sqrt(dx * dx + dz * dz);
            // The dot-product test accepts enemies up to about 101.5° off the facing (cos = -0.2),
            // so units slightly beside or behind can still be grabbed. Only units closer than 3
            // count.
            if (d < enD && dx * c + dz * s > -0.2f * d) { enD = d; en = o; }
        }
        if (en == null) return false;
        tutulan = en; tutT = 0.7f;
        en.stun = Mathf.Max(en.stun, 2.2f);
        swingMax = 0.7f; swing = 0.7f;
        atkT = Mathf.Max(atkT, 0.7f);
        Fx.I.Burst(new Vector3(en.x, 1f, en.z), new Color(0.85f, 0.8f, 0.7f), 12, 4f);
        return true;
    }


    // ===================== YETENEK 2 =====================
    public bool Yetenek2(float k) {
        if (stun > 0f || dashing || cd2 > 0f || ch == null) return false;
        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
        bool kr;
        switch (ch.id) {
            case "palyaco":
                donT = 1.8f; donVurT = 0f;
                break;
            case "sihirbaz": g.TuzakKoy(1, this, x + c * 1.8f, z + s * 1.8f, g.DmgOf(this, 5f, out kr)); break;
            case "basketbolcu": g.TuzakKoy(3, this, x + c * 3.5f, z + s * 3.5f, g.DmgOf(this, 1.5f, out kr)); break;
            case "sumo": GogusGer(); break;
            case "akrobat":
                g.Bumerang(this, g.DmgOf(this, 1.4f, out kr), kr);
                if (rig != null && rig.weaponTip != null && rig.weaponTip.name.StartsWith("Eldeki")) { rig.weaponTip.gameObject.SetActive(false); elGizle = 1.35f; }
                break;
            default: SarjVur(k); return true;
        }
        cd2 = Cd2Max;
        if (rig != null) rig.Tetik("Agir", "Yetenek");
        Ses.Ya(RolSes(true), "yetenek", new Vector3(x, 1.2f, z), isPlayer ? 0.7f : 0.5f, 1.3f, 0.08f);
        if (isPlayer) g.Text(new Vector3(x, 2.6f, z), ch.skill2Name.ToUpper(), SarjRenk, true);
        else if (!isZombie) g.Text(new Vector3(x, 2.5f * (rig != null ? rig.scale : 1f), z), ch.skill2Name.ToUpper(), SarjRenk, false);
        return true;
    }

    /// Göğüs gerip etraftaki düşmanları üstüne çeker (sumo; bkz. karakter tanımı).
    void GogusGer() {
        inv = Mathf.Max(inv, 3f);
        Fx.I.Ring(new Vector3(x, 0.15f, z), 7.5f, KA.Hex("ffb020"), 0.6f);
        Fx.I.Ring(new Vector3(x, 0.15f, z), 4f, Color.white, 0.4f);
        foreach (Unit o in g.units) {
            if (o.dead || o.team == team || o.boss) continue;
            float dx = x - o.x, dz = z - o.z;
            if (dx * dx + dz * dz > 7.5f * 7.5f) continue;
            o.Knock(dx, dz, 9f);
            o.stun = Mathf.Max(o.stun, 0.8f);
        }
        if (isPlayer) g.shake = Mathf.Max(g.shake, 0.5f);
    }

    /// <summary>
    /// Advances the three multi-frame Yetenek abilities: the palyaco spin, the sumo lift and throw,
    /// and the landing blast of the thrown unit.
    /// </summary>
    void OzelGuncelle(float dt) {
        // === Palyaço dönüş ===
        if (donT > 0f) {
            if (stun > 0f || dead) donT = 0f;
            else {
                donT -= dt;
                // The spin turns 1080°/s and deals a pulse at once, then every 0.22 s, so about
                // nine pulses over 1.8 s. Each pulse hits enemies within 2.6 plus their radius for
                // 0.7×.
                donAci += 1080f * dt;
                donVurT -= dt;
                if (sagEl == null && rig != null && rig.anim != null && rig.anim.isHuman) sagEl = rig.anim.GetBoneTransform(HumanBodyBones.RightHand);
                if (rig != null && rig.weaponTip != null) {
                    Fx.I.Trail(rig.weaponTip.position, KA.Hex("ffd23c"), 0.5f);
                    Fx.I.Trail(rig.weaponTip.position, KA.Hex("ff4a2a"), 0.3f);
                }
                if (donVurT <= 0f) {
                    donVurT = 0.22f;
                    foreach (Unit o in g.units) {
                        if (o.dead || o.team == team) continue;
                        float dx = o.x - x, dz = o.z - z;
                        if (dx * dx + dz * dz > (2.6f + o.r) * (2.6f + o.r)) continue;
                        bool kr;
                        float hs = g.DmgOf(this, 0.7f, out kr);
                        o.Knock(dx, dz, 9f);
                        g.Hurt(o, hs, this, kr);
                    }
                    Fx.I.Ring(new Vector3(x, 0.15f, z), 2.6f, KA.Hex("ffd23c"), 0.18f);
                }
                if (donT <= 0f) donAci = 0f;
            }
        }

        // === Sumo Kaldır-Fırlat ===
        if (tutulan != null) {
            // Releases the lifted unit if either side dies or the lifter is stunned, dropping it
            // to the ground.
            if (tutulan.dead || dead || stun > 0f) { if (tutulan != null) tutulan.y = 0f; tutulan = null; }
            else {
                float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
                tutT -= dt;
                // Over 0.7 s the target is drawn from 0.9 to 0.15 in front and raised from 0.4 to
                // 2.5. The height reaches its top at 62.5% of the lift because tm is scaled by
                // 1.6.
                float tm = Mathf.Clamp01(1f - tutT / 0.7f);
                tutulan.x = x + c * Mathf.Lerp(0.9f, 0.15f, tm);
                tutulan.z = z + s * Mathf.Lerp(0.9f, 0.15f, tm);
                tutulan.y = Mathf.Lerp(0.4f, 2.5f, Mathf.Min(1f, tm * 1.6f));
                tutulan.vy = 0;
                tutulan.vx = tutulan.vz = 0;
                tutulan.stun = Mathf.Max(tutulan.stun, 0.5f);
                // The throw knocks the target along the facing with force 26. Because Knock adds
                // force 9 or more, it also launches, and vy is then set to 7.
                if (tutT <= 0f) {
                    Unit o = tutulan; tutulan = null;
                    o.Knock(c, s, 26f); o.vy = 7f; o.stun = Mathf.Max(o.stun, 1.2f);
                    bool kr;
                    g.Hurt(o, g.DmgOf(this, ch.skMult * 0.6f, out kr), this, kr);
                    firlatilan = o; firlatT = 1.2f;
                    Ses.Cal("savur", new Vector3(x, 1.5f, z), isPlayer ? 0.8f : 0.4f, 0.8f, 0.08f);
                    if (isPlayer) g.shake = Mathf.Max(g.shake, 0.4f);
                }
            }
        }

        // === Fırlatılan yere düşünce patlar ===
        if (firlatilan != null) {
            firlatT -= dt;
            // The blast waits at least 0.15 s so the target has left the ground, then triggers on
            // landing, or after 1.2 s at most.
            if ((firlatilan.y <= 0.01f && firlatilan.vy <= 0f && firlatT < 1.05f) || firlatT <= 0f) {
                bool kr;
                g.Patlat(new Vector3(firlatilan.x, 0f, firlatilan.z), 3f, g.DmgOf(this, ch.skMult * 0.8f, out kr), this, KA.Hex("ffb020"), 1f);
                firlatilan = null;
            }
        }
    }

    // ===================== KAÇIŞ =====================
    public void Dodge(float mx, float mz) {
        if (dcd > 0f || stun > 0f || dashing) return;
        // Hareket yoksa baktığı yöne kaçar.
        bool sallanmaz = mx == 0f && mz == 0f;
        if (sallanmaz) { mx = Mathf.Cos(ang); mz = Mathf.Sin(ang); }
        float d = Mathf.Sqrt(mx * mx + mz * mz);
        dashing = true; dashT = 0.24f;
        dvx = mx / d * 18f; dvz = mz / d * 18f;
        dashMult = 0f; dashCol = Color.white;
        dashHit.Clear();
        vurT = 0f; dcd = isPlayer ? KacisCd : 2.5f; inv = 0.34f; sarj = 0f;
        // Kaçıştan sonra kısa bir karşı saldırı penceresi açılır.
        if (isPlayer) karsiT = 0.75f;
        Fx.I.Burst(new Vector3(x, 0.2f, z), new Color(0.85f, 0.8f, 0.7f), 8, 3f);
        if (rig != null) rig.Tetik("Kacis");
        Ses.Ya("kacis", "savur", new Vector3(x, 1f, z), isPlayer ? 0.5f : 0.2f, 1.45f, 0.08f);
    }

    // ===================== MOVE / COLLIDE =====================
    public void Resolve() {
        float b = KA.Half - r - 0.2f;
        x = Mathf.Clamp(x, -b, b);
        z = Mathf.Clamp(z, -b, b);
        var items = g.obs;
        for (int i = 0; i < items.Count; i++) {
            Obs o = items[i];
            // The closest point of the box to the centre; its distance decides overlap against r.
            float qx = Mathf.Clamp(x, o.x0, o.x1);
            float qz = Mathf.Clamp(z, o.z0, o.z1);
            float dx = x - qx, dz = z - qz;
            float d = dx * dx + dz * dz;
            if (d >= r * r) continue;
            if (d > 1e-6f) {
                float L = Mathf.Sqrt(d);
                x = qx + dx / L * r;
                z = qz + dz / L * r;
            } else {
                // Merkez engelin içine girmiş: en yakın kenara kayma
                float l = x - o.x0, rgt = o.x1 - x, near = z - o.z0, far = o.z1 - z;
                float m = Mathf.Min(Mathf.Min(l, rgt), Mathf.Min(near, far));
                if (m == l) x = o.x0 - r;
                else if (m == rgt) x = o.x1 + r;
                else if (m == near) z = o.z0 - r;
                else z = o.z1 + r;
            }
        }
    }

    /// <summary>
    /// A dash moves at its fixed velocity and ignores input. Otherwise velocity accelerates toward
    /// the input target unless the unit is stunned. Knockback is added in both cases, then Resolve
    /// runs.
    /// </summary>
    void Move(float mx, float mz, float dt) {
        moving = false;
        if (dashing) {
            x += dvx * dt; z += dvz * dt;
            dashT -= dt;
            Fx.I.Trail(new Vector3(x, 1f + y, z), dashCol, 0.7f);
            if (ucus) {
                float dl = Mathf.Sqrt(dvx * dvx + dvz * dvz) + 1e-4f;
                Vector3 eli = new Vector3(x + dvx / dl * 0.9f, 1.25f + y, z + dvz / dl * 0.9f);
                Fx.I.Trail(eli, Color.white, 0.45f);
                Fx.I.Trail(eli, dashCol, 0.9f);
                Fx.I.Spark(new Vector3(x - dvx / dl * 0.4f + Random.Range(-0.2f, 0.2f), 1f + y + Random.Range(-0.3f, 0.3f),
                    z - dvz / dl * 0.4f + Random.Range(-0.2f, 0.2f)), dashCol);
            }
            if (dashMult > 0f) {
                if (!isZombie) g.KasaVur(this, 1.3f, 360f, ch.dmg * dashMult);
                var lst = g.units;
                for (int i = 0; i < lst.Count; i++) {
                    Unit o = lst[i];
                    if (o.dead || o.team == team) continue;
                    if (dashHit.Contains(o)) continue;
                    // Dash hits reach 0.9 beyond touching radii.
                    if (Dist(o) > r + o.r + 0.9f) continue;
                    dashHit.Add(o);
                    bool kr;
                    float hs = g.DmgOf(this, dashMult, out kr);
                    o.Knock(dvx, dvz, dashItme);
                    g.Hurt(o, hs, this, kr);
                    Fx.I.Arc(new Vector3(o.x, 1f, o.z), Random.value * 6.28f, 2.4f, 1.7f, dashCol);
                    if (ucus || devYumruk) {
                        if (!o.boss) o.vy = Mathf.Max(o.vy, 7f);
                        if (isPlayer) { g.HitStop(0.12f); g.shake = Mathf.Max(g.shake, 0.6f); }
                        if (ucus) dashT = Mathf.Min(dashT, 0.04f);
                    }
                }
            }
            if (dashT <= 0f) {
                // On ending, a dash leaves 25% of its speed as walking velocity so the stop is not
                // abrupt.
                dashing = false; vx = dvx * 0.25f; vz = dvz * 0.25f; devYumruk = false;
                if (ucus) {
                    ucus = false;
                    Fx.I.Ring(new Vector3(x, 0.15f, z), 1.3f, new Color(0.9f, 0.85f, 0.75f), 0.3f);
                    Fx.I.Burst(new Vector3(x, 0.2f, z), new Color(0.85f, 0.8f, 0.7f), 8, 3.5f);
                }
                if (sayiVurusu) {
                    sayiVurusu = false;
                    bool kr;
                    g.Patlat(new Vector3(x, 0f, z), 3.8f, g.DmgOf(this, 2.4f, out kr), this, SarjRenk, 0.7f);
                }
            }
        } else if (stun <= 0f) {
            // Speed multipliers stack. Example: spd 5 while running gives 7.25; while attacking
            // gives 3, or 2.55 when also moving backwards.
            float spM = spd * (bufSpd > 0 ? 1.35f : 1f) * (kosu ? 1.45f : 1f) * (atkT > 0f && !isZombie ? 0.6f : 1f);
            // Saldırırken bakışa zıt (geri) hareket biraz daha yavaş.
            if (atkT > 0f && !isZombie && mx * Mathf.Cos(ang) + mz * Mathf.Sin(ang) < -0.3f) spM *= 0.85f;
            float txx = mx * spM, tzz = mz * spM;
            // Acceleration is 4.2 × spd when speeding up and 6 × spd when slowing down, with spd
            // taken as at least 3. The velocity moves toward the target by at most that much per
            // second. Zombies skip the ramp and snap to the target velocity.
            float ivme = (txx * txx + tzz * tzz > vx * vx + vz * vz) ? 4.2f : 6f;
            ivme *= Mathf.Max(spd, 3f);
            float ad = ivme * dt;
            float ddx = txx - vx, ddz = tzz - vz;
            float fark = Mathf.Sqrt(ddx * ddx + ddz * ddz);
            if (fark <= ad || isZombie) { vx = txx; vz = tzz; }
            else { vx += ddx / fark * ad; vz += ddz / fark * ad; }
            x += vx * dt; z += vz * dt;
            moving = (vx * vx + vz * vz) > 0.25f;
        } else { vx = 0f; vz = 0f; }
        x += kx * dt; z += kz * dt;
        // Knockback decays by about 7 per second, or 2.2 per second while sliding from Kay, so
        // slides carry much further.
        float k = Mathf.Max(0f, 1f - (kayT > 0f ? 2.2f : 7f) * dt);
        kx *= k; kz *= k;
        if (kayT > 0f) { kayT -= dt; g.KayCarp(this); }
        Resolve();
    }

    // ===================== AI =====================
    void Unstick(ref float mx, ref float mz, float dt) {
        ct += dt;
        if (ct > 0.45f) {
            float dx = x - lx, dz = z - lz;
            if (mx != 0f || mz != 0f) {
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d < spd * 0.12f) { stuck = 0.7f; sd = Random.value < 0.5f ? 1f : -1f; }
            }
            lx = x; lz = z; ct = 0f;
        }
        if (stuck > 0f) {
            stuck -= dt;
            float ox = mx;
            mx = -mz * sd; mz = ox * sd;
        }
    }

    float aiS = 1f;
    void AIFighter(float dt, out float mx, out float mz) {
        mx = 0f; mz = 0f;
        // In zombie mode, non-team-2 fighters look only 17 units for a target.
        Unit t = g.Nearest(this, g.zombieMode && team != 2 ? 17f : 99f);
        bool tikSert = g.tiktok && team == 0 && g.player != null && !g.player.dead;
        // In tiktok mode, team-0 allies ignore targets more than 12 units (144 = 12²) from the
        // player.
        if (tikSert && t != null) { float dx = t.x - g.player.x, dz = t.z - g.player.z; if (dx * dx + dz * dz > 144f) t = null; }
        aiT -= dt;
        if (aiT <= 0f) { aiT = Random.Range(0.8f, 1.8f); aiS = Random.value < 0.5f ? 1f : -1f; }

        if (t == null) {
            float wx = 0f, wz = 0f;
            // Without a target, the unit follows its own-team player in zombie mode; otherwise it
            // heads to the arena origin. It stops within 5 (3.2 in tiktok mode).
            if (g.zombieMode && g.player != null && !g.player.dead && g.player.team == team) { wx = g.player.x; wz = g.player.z; }
            float wd = Mathf.Sqrt((wx - x) * (wx - x) + (wz - z) * (wz - z));
            if (wd > (tikSert ? 3.2f : 5f)) { mx = (wx - x) / wd; mz = (wz - z) / wd; ang = Mathf.Atan2(mz, mx); }
            Unstick(ref mx, ref mz, dt);
            return;
        }
        float dlx = t.x - x, dlz = t.z - z;
        float d = Mathf.Max(0.001f, Mathf.Sqrt(dlx*dlx + dlz*dlz));
        float nx = dlx / d, nz = dlz / d;
        ang = Mathf.Atan2(nz, nx);

        bool ranged = ch.type == AtkType.Ranged;
        // Ranged units hold at 72% of their range and back off below 60% of that. Melee units
        // close to 60% of range plus the target's radius.
        float hedef = ranged ? ch.range * 0.72f : ch.range * 0.6f + t.r;
        if (d > hedef) { mx = nx; mz = nz; }
        else if (ranged && d < hedef * 0.6f) { mx = -nx; mz = -nz; }

        // A constant strafe at 0.45 weight circles the target; aiS flips randomly every 0.8 to 1.8
        // s.
        mx += -nz * aiS * 0.45f;
        mz += nx * aiS * 0.45f;

        // Ranged units below 30% health retreat directly, overriding the strafe.
        if (ranged && hp < maxhp * 0.3f) { mx = -nx; mz = -nz; }

        if (d < ch.range + t.r) Attack();
        float sMenz = ch.skill == SkillKind.Fan ? 11f : ch.skill == SkillKind.Dash ? ch.skDist : ch.skR * 0.8f;
        if (scd <= 0 && d < sMenz + t.r && Random.value < dt * 2.5f)
            Skill();
        // Yetenek 2: uygun olduğunda bazen kullan
        if (cd2 <= 0f && Random.value < dt * 0.7f) {
            // Yetenek2 is tried at random about 0.7 times per second when in range. Except for
            // palyaco and sumo, it is not used within 2.5 units.
            if (d < (ranged ? 9f : 6f)) { if (ch.id == "palyaco" || ch.id == "sumo" || d > 2.5f) Yetenek2(0.6f); }
        }
        // Under 40% health and within 4 units, the AI dodges away from the target, angled to the
        // strafe side.
        if (dcd <= 0 && hp < maxhp * 0.4f && d < 4f && Random.value < dt * 1.5f)
            Dodge(-nx + nz * aiS, -nz - nx * aiS);
        float am = Mathf.Sqrt(mx * mx + mz * mz);
        if (am > 0.0001f) { mx /= am; mz /= am; }
        Unstick(ref mx, ref mz, dt);
    }

    /// <summary>
    /// Zombies always chase the nearest target. The boss adds a telegraphed slam and timed summons.
    /// Regular zombies that fail g.SaldiriHakki while targeting the player circle around instead of
    /// attacking.
    /// </summary>
    void AIZombie(float dt, out float mx, out float mz) {
        mx = 0f; mz = 0f;
        Unit t = g.Nearest(this, 999f);
        if (t == null) return;
        float dlx = t.x - x, dlz = t.z - z;
        float d = Mathf.Max(0.001f, Mathf.Sqrt(dlx*dlx + dlz*dlz));
        float nx = dlx / d, nz = dlz / d;

        // === Patron ===
        if (boss) {
            // While tele counts down, the boss does nothing else. When it ends, every non-team-2
            // unit within 6 plus its radius is knocked back at 17 and hurt for 1.7 × dmg.
            if (tele > 0f) {
                tele -= dt;
                if (tele <= 0f) {
                    Color kc = KA.Hex("ff3da0");
                    Fx.I.Ring(new Vector3(x, 0.15f, z), 6f, kc, 0.5f);
                    Fx.I.Burst(new Vector3(x, 0.5f, z), kc, 50, 14f);
                    g.shake = 0.7f;
                    var lst = g.units;
                    for (int i = 0; i < lst.Count; i++) {
                        Unit o = lst[i];
                        if (o.dead || o.team == 2) continue;
                        if (Dist(o) > 6f + o.r) continue;
                        o.Knock(o.x - x, o.z - z, 17f);
                        g.Hurt(o, dmg * 1.7f, this, false);
                    }
                }
                return;
            } else {
                slamT -= dt; sumT -= dt;
                // A slam is telegraphed for 0.9 s only when the target is within 6.5, and it
                // repeats at most every 5 s.
                if (slamT <= 0f && d < 6.5f) { tele = 0.9f; slamT = 5f; return; }
                if (sumT <= 0f) {
                    sumT = 11f;
                    Fx.I.Ring(new Vector3(x, 0.15f, z), 4f, KA.Hex("8dff5a"), 0.5f);
                    // Example: wave 12 summons 3 + 12 / 5 = 5 zombies, using integer division, on
                    // a 3-unit circle.
                    int n = 3 + g.wave / 5;
                    for (int i = 0; i < n; i++) {
                        float a = Random.value * 6.28f;
                        g.SpawnZombie(1, x + Mathf.Cos(a) * 3f, z + Mathf.Sin(a) * 3f);
                    }
                }
            }
        }

        // === Saldırı sırası yoksa oyuncunun çevresinde dolaş ===
        if (!t.isPlayer) {
            // A zombie whose target is not the player calls g.SaldiriBirak and then attacks
            // normally.
            g.SaldiriBirak(this);
        } else if (!boss && !g.SaldiriHakki(this)) {
            // Orbit settings are randomised once, and the radius and direction are re-rolled every
            // 3 to 7 s, so idle zombies do not move in lockstep.
            if (halkaR <= 0f) { halkaR = Random.Range(3f, 5f); halkaYon = Random.value < 0.5f ? -1 : 1; halkaDonT = Random.Range(3f, 7f); kolT = Random.Range(1f, 4f); inleT = Random.Range(2f, 12f); }
            if ((halkaDonT -= dt) <= 0f) { halkaDonT = Random.Range(3f, 7f); if (Random.value < 0.5f) halkaYon = -halkaYon; halkaR = Random.Range(3f, 5f); }
            // The waypoint lies 0.3 rad further around the ring from the zombie's current bearing,
            // so following it circles the target.
            float w = Mathf.Atan2(z - t.z, x - t.x) + halkaYon * 0.3f;
            float wx = t.x + Mathf.Cos(w) * halkaR - x, wz = t.z + Mathf.Sin(w) * halkaR - z;
            float wd = Mathf.Sqrt(wx * wx + wz * wz);
            // Inside the ring (more than 1 unit in) the zombie moves out at 55% speed. Near the
            // ring it slows with distance to the waypoint, between 25% and 40%. More than 3 units
            // outside it may reach full speed.
            float hizOran = d < halkaR - 1f ? 0.55f : Mathf.Clamp(wd / 2f, 0.25f, d > halkaR + 3f ? 1f : 0.4f);
            if (wd > 0.2f) { mx = wx / wd * hizOran; mz = wz / wd * hizOran; Unstick(ref mx, ref mz, dt); }
            ang = (hizOran < 0.5f && d < halkaR + 1.5f) ? Mathf.Atan2(dlz, dlx) : Mathf.Atan2(mz, mx);
            // Fake swings and groans on random timers while circling; these deal no damage.
            if ((kolT -= dt) <= 0f && d < halkaR + 1.5f) { kolT = Random.Range(2.5f, 5.5f); swingMax = 0.25f; swing = 0.25f; if (rig != null) rig.Tetik("Saldiri"); }
            if ((inleT -= dt) <= 0f) { inleT = Random.Range(7f, 15f); Ses.Ya("zombi_dogus", "inilti", new Vector3(x, 1.5f, z), 0.3f, 1f, 0.08f); }
            return;
        }

        // In tiktok mode, a tunable spacing scales the attack cooldown, with a floor of 0.2.
        float aralik = g.tiktok ? Mathf.Max(0.2f, Ayarlar.V.denge.zombiSaldiriAraligi) : 1f;
        ang = Mathf.Atan2(dlz, dlx);
        if (zd.ranged) {
            if (d < zd.range && cd <= 0) {
                cd = zd.rate * aralik;
                swingMax = 0.25f; swing = 0.25f;
                if (rig != null) rig.Tetik("Saldiri");
                g.Shoot(this, x, z, nx * 11f, nz * 11f, dmg, false, 1.3f, 0.28f, KA.Hex("b3121a"), false);
                Ses.Yeni("firlat", new Vector3(x, 1.5f, z), 0.45f, 0.08f);
            }
            // Ranged zombies stop advancing once inside 80% of their range and keep firing
            // whenever the cooldown allows.
            if (d < zd.range * 0.8f) { return; }
        } else if (d < zd.range + t.r + r * 0.4f) {
            if (cd <= 0) {
                cd = zd.rate * aralik;
                swingMax = 0.25f; swing = 0.25f;
                if (rig != null) rig.Tetik("Saldiri");
                Ses.Cal(boss ? "boss_vurus" : "zombi_vurus", new Vector3(x, 1f, z), 0.8f, 1f, 0.08f);
                t.Knock(nx, nz, boss ? 10f : 3f);
                g.Hurt(t, dmg, this, false);
            }
            return;
        }
        mx = nx; mz = nz;
        Unstick(ref mx, ref mz, dt);
    }
}

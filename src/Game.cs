/*
 * Builds the whole scene once and then drives the menu and match spawning. BuildWorld sets up the
 * camera and a runtime post-processing profile, then picks one of three environments: Lunapark if
 * Lunapark.Hazir() is true, otherwise Sehir if Sehir.Hazir() is true, otherwise the built-in box
 * arena. That choice sets the lighting and fog and decides which builder fills arenaKok. ShowMenu
 * needs the camera that BuildWorld created; it clears any match, fixes the camera on the studio
 * built by StudyoKur and rebuilds the preview fighter that TryUpgrade refreshes after a successful
 * upgrade. Spawned fighters, allies and zombies are parented to matchRoot and tracked in the
 * shared units list, which ClearMatch empties.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public partial class Game : MonoBehaviour
{
    void BuildWorld()
    {
        // Ses.Kur is given this object's transform before the camera and its AudioListener exist.
        Ses.Kur(transform);

        // KAMERA
        var cgo = new GameObject("Main Camera");
        // The MainCamera tag lets Camera.main find this camera.
        cgo.tag = "MainCamera";
        cam = cgo.AddComponent<Camera>();
        cgo.AddComponent<AudioListener>();
        cgo.AddComponent<SesSinirlayici>();
        // The city branch later replaces this background colour, while the box arena copies it
        // into the fog colour.
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0.13f, 0.14f, 0.19f);
        cam.fieldOfView = 64f;
        cam.nearClipPlane = 0.1f;
        cam.allowHDR = true;
        // Post-processing must be enabled on the URP camera data, or the global Volume below has
        // no visible effect.
        var cd = cam.GetUniversalAdditionalCameraData();
        cd.renderPostProcessing = true;
        cd.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        cd.antialiasingQuality = AntialiasingQuality.High;
        Kalite.Uygula();

        // POST-PROCESSING
        postFx = new GameObject("PostFX").AddComponent<Volume>();
        postFx.isGlobal = true;
        postFx.priority = 10f;
        // These bloom, vignette and tonemapping values are the defaults that the box arena keeps;
        // the Lunapark and city branches retune them below.
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        var bloom = profile.Add<Bloom>(true);
        bloom.intensity.value = 1.1f;
        bloom.threshold.value = 0.95f;
        bloom.scatter.value = 0.65f;
        var vig = profile.Add<Vignette>(true);
        vig.intensity.value = 0.3f;
        var tm = profile.Add<Tonemapping>(true);
        tm.mode.value = TonemappingMode.ACES;
        postFx.profile = profile;

        bool lunapark = Lunapark.Hazir();
        // Short-circuit evaluation means Sehir.Hazir is only called when Lunapark is not ready, so
        // at most one of the two flags is true. The same precedence picks the arena builder
        // further down.
        bool sehirMi = !lunapark && Sehir.Hazir();

        // GÜNEŞ
        var sun = new GameObject("Sun");
        var sl = sun.AddComponent<Light>();
        sl.type = LightType.Directional;
        sl.shadows = LightShadows.Soft;
        if (lunapark)
        {
            // In this branch the sun's colour, rotation, ambient light and fog are not set here;
            // Lunapark.Aydinlat receives the sun and camera instead.
            Lunapark.Aydinlat(sl, cam);
            // ColorAdjustments are only added in the two themed branches, so the box arena has
            // none.
            var ca = profile.Add<ColorAdjustments>(true);
            ca.contrast.value = 10f;
            ca.saturation.value = 8f;
            ca.postExposure.value = 0.1f;
            vig.intensity.value = 0.24f;
            bloom.threshold.value = 1f;
            bloom.intensity.value = 0.7f;
            bloom.scatter.value = 0.68f;

            // The fill light is parented to the camera with a local offset (0, 0.8, 0.6), so it
            // moves with the camera and lights what is slightly above and in front of it.
            var lfill = new GameObject("DolguIsik");
            lfill.transform.SetParent(cgo.transform, false);
            lfill.transform.localPosition = new Vector3(0, 0.8f, 0.6f);
            var lfl = lfill.AddComponent<Light>();
            lfl.type = LightType.Point;
            lfl.color = new Color(1f, 0.95f, 0.9f);
            lfl.intensity = 7f;
            lfl.range = 13f;
        }
        else if (sehirMi)
        {
            // gün ışığı
            sl.color = new Color(1f, 0.94f, 0.80f);
            sl.intensity = 1.55f;
            sun.transform.rotation = Quaternion.Euler(48f, -140f, 0f);
            // Trilight ambient blends the sky, equator and ground colours set on the next three
            // lines.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.62f, 0.74f, 0.95f);
            RenderSettings.ambientEquatorColor = new Color(0.55f, 0.52f, 0.50f);
            RenderSettings.ambientGroundColor = new Color(0.30f, 0.26f, 0.22f);
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.5f, 0.72f, 0.96f);   // gökyüzü rengi
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = new Color(0.68f, 0.8f, 0.95f);
            // Linear fog starts at 35 units and is complete at 130.
            RenderSettings.fogStartDistance = 35f;
            RenderSettings.fogEndDistance = 130f;

            var ca = profile.Add<ColorAdjustments>(true);
            ca.contrast.value = 10f;
            ca.saturation.value = 22f;
            ca.postExposure.value = 0.05f;
            vig.intensity.value = 0.20f;
            bloom.threshold.value = 1.10f;
            bloom.intensity.value = 0.9f;

            // dolgu ışığı
            var fill = new GameObject("DolguIsik");
            fill.transform.SetParent(cgo.transform, false);
            fill.transform.localPosition = new Vector3(0, 0.6f, 0.4f);
            var fl = fill.AddComponent<Light>();
            fl.type = LightType.Point;
            fl.color = new Color(0.85f, 0.9f, 1f);
            fl.intensity = 0.4f;
            fl.range = 7f;
            // This faint fill light casts no shadows, so only the sun's shadows appear in the
            // city.
            fl.shadows = LightShadows.None;
        }
        else
        {
            sl.color = new Color(1f, 0.93f, 0.82f);
            sl.intensity = 1.4f;
            sun.transform.rotation = Quaternion.Euler(52f, -32f, 0f);
            // In the box arena, fog uses the camera background colour, so geometry past 55 units
            // fades into the solid clear colour.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.40f, 0.43f, 0.55f);
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = cam.backgroundColor;
            RenderSettings.fogStartDistance = 14f;
            RenderSettings.fogEndDistance = 55f;
        }

        // arenaKok must exist before the builders run, because BuildBoxArena reads it directly and
        // the themed builders receive it along with obs.
        arenaKok = new GameObject("Arena").transform;
        if (lunapark)
        {
            Lunapark.Kur(arenaKok, obs);
        }
        else if (sehirMi)
        {
            Sehir.Kur(arenaKok, obs);
        }
        else
        {
            BuildBoxArena();
        }

        // These values are read after the arena builders have run, so any changes they made are
        // included. ShowMenu later turns fog off, so sisVar keeps the arena's fog setting.
        gokRenk = cam.backgroundColor;
        sisVar = RenderSettings.fog;

        StudyoKur();

        // The menu stage is centred at StageX. Each Cylinder Prim is scaled to the radii given,
        // and the later, smaller and slightly higher discs cover the earlier ones. Only a rim of
        // (2.6 - 2.45) / 2 = 0.075 of the ff4d3d disc stays visible.
        var stage = new GameObject("MenuStage").transform;
        if (sehirMi)
        {
            Sehir.MenuArkaplan(stage, StageX);
        }
        else
        {
            Models.Prim(PrimitiveType.Cube, stage, new Vector3(StageX, -0.5f, 0), new Vector3(30f, 1f, 30f), Models.Mat(KA.Hex("171c28")));
        }
        Models.Prim(PrimitiveType.Cylinder, stage, new Vector3(StageX, 0.05f, 0), new Vector3(3.2f, 0.05f, 3.2f), Models.Mat(KA.Hex("2a3144")));
        Models.Prim(PrimitiveType.Cylinder, stage, new Vector3(StageX, 0.08f, 0), new Vector3(2.6f, 0.05f, 2.6f), Models.Mat(KA.Hex("ff4d3d"), 1.2f));
        Models.Prim(PrimitiveType.Cylinder, stage, new Vector3(StageX, 0.10f, 0), new Vector3(2.45f, 0.05f, 2.45f), Models.Mat(KA.Hex("1c2232")));
        if (sehirMi)
        {
            // The stage lights exist only in city mode. Because SetParent uses worldPositionStays
            // false and position is then set in world space, the offsets are relative to StageX in
            // world coordinates.
            var sl1 = new GameObject("SahneIsik").AddComponent<Light>();
            sl1.transform.SetParent(stage, false);
            sl1.transform.position = new Vector3(StageX - 2.2f, 3.2f, -3f);
            sl1.type = LightType.Point; sl1.intensity = 7f; sl1.range = 10f;
            sl1.color = new Color(1f, 0.9f, 0.8f);
            var sl2 = new GameObject("SahneArka").AddComponent<Light>();
            sl2.transform.SetParent(stage, false);
            sl2.transform.position = new Vector3(StageX + 1.5f, 2.6f, 2.5f); // arka doldurma
            sl2.type = LightType.Point; sl2.intensity = 5f; sl2.range = 8f;
            sl2.color = new Color(1f, 0.35f, 0.25f);
        }
    }

    void StudyoKur()
    {
        // The quads are left unrotated so their front faces the menu camera, which sits at z -5.9
        // looking toward +z. The backdrop is at z 7 and the halo half a unit nearer.
        var root = new GameObject("MenuStudyo").transform;
        var spriteSh = Shader.Find("Sprites/Default");
        var dGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The colliders are removed because these quads are visual only. Object.Destroy runs at
        // the end of the frame.
        Object.Destroy(dGO.GetComponent<Collider>());
        dGO.transform.SetParent(root, false);
        dGO.transform.position = new Vector3(StudyoX, 1.3f, 7f);
        dGO.transform.localScale = new Vector3(30f, 30f, 1f);
        // Resources.Load returns null when the texture is missing; the material is still created
        // and assigned.
        studyoMat = new Material(spriteSh);
        studyoMat.mainTexture = Resources.Load<Texture2D>("Arayuz2/zemin");
        var dr = dGO.GetComponent<Renderer>();
        dr.sharedMaterial = studyoMat;
        dr.shadowCastingMode = ShadowCastingMode.Off; dr.receiveShadows = false;
        var hGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Object.Destroy(hGO.GetComponent<Collider>());
        hGO.transform.SetParent(root, false);
        hGO.transform.position = new Vector3(StudyoX, 1.35f, 6.5f);
        hGO.transform.localScale = new Vector3(11f, 11f, 1f);
        studyoHale = new Material(spriteSh);
        studyoHale.mainTexture = Resources.Load<Texture2D>("Arayuz2/hale");
        // Alpha 0.5 makes the halo semi-transparent, and sortingOrder 1 orders it against the
        // backdrop, which keeps the default order.
        studyoHale.color = new Color(1f, 1f, 1f, 0.5f);
        var hr = hGO.GetComponent<Renderer>();
        hr.sharedMaterial = studyoHale;
        hr.sortingOrder = 1;
        hr.shadowCastingMode = ShadowCastingMode.Off; hr.receiveShadows = false;
        // yer gölgesi
        var gGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Object.Destroy(gGO.GetComponent<Collider>());
        gGO.transform.SetParent(root, false);
        gGO.transform.position = new Vector3(StudyoX, -0.02f, 0.1f);
        // The ground shadow is rotated to lie flat just below y 0. Its 5.2 by 3.6 scale makes it
        // oval, and sortingOrder 2 places it above the halo's order.
        gGO.transform.rotation = Quaternion.Euler(90f, 0f, 0f);   // düz yerde yatar
        gGO.transform.localScale = new Vector3(5.2f, 3.6f, 1f);
        var gMat = new Material(spriteSh);
        gMat.mainTexture = Resources.Load<Texture2D>("Arayuz2/yergolge");
        gMat.color = new Color(0f, 0f, 0f, 0.6f);
        var gr = gGO.GetComponent<Renderer>();
        gr.sharedMaterial = gMat;
        gr.sortingOrder = 2; gr.shadowCastingMode = ShadowCastingMode.Off; gr.receiveShadows = false;
        // Sahne podyumu
        Models.Prim(PrimitiveType.Cylinder, root, new Vector3(StudyoX, 0.03f, 0), new Vector3(1.95f, 0.04f, 1.95f), Models.Mat(KA.Hex("0c1222"), 0.05f));
        Models.Prim(PrimitiveType.Cylinder, root, new Vector3(StudyoX, 0.06f, 0), new Vector3(1.80f, 0.04f, 1.80f), Models.Mat(KA.Hex("fff1c8"), 1.6f));
        Models.Prim(PrimitiveType.Cylinder, root, new Vector3(StudyoX, 0.085f, 0), new Vector3(1.68f, 0.04f, 1.68f), Models.Mat(KA.Hex("111a30"), 0.05f));
    }

    void BuildBoxArena()
    {
        var arena = arenaKok;
        var floor = Models.Mat(KA.Hex("30374a"));
        var dark = Models.Mat(KA.Hex("232836"));
        var line = Models.Mat(KA.Hex("d8dce4"));
        var edge = Models.Mat(KA.Hex("f2c230"), 0f);

        // zemin
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, -0.5f, 0), new Vector3(54f, 1f, 54f), floor);
        // koridorlar
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.010f, 0), new Vector3(50f, 0.02f, 11f), dark);
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.012f, 0), new Vector3(10f, 0.02f, 50f), dark);
        // iç çizgiler (ızgara)
        for (float v = -24f; v < 25f; v += 3f)
        {
            if (Mathf.Abs(v) < 6f) continue;
            Models.Prim(PrimitiveType.Cube, arena, new Vector3(v, 0.030f, 0), new Vector3(1.5f, 0.02f, 0.22f), line);
            Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.030f, v), new Vector3(0.22f, 0.02f, 1.5f), line);
        }
        // spawn merdiveni
        for (int i = 0; i < 8; i++)
        {
            Models.Prim(PrimitiveType.Cube, arena, new Vector3(-4.2f + i * 1.2f, 0.030f, 6.6f), new Vector3(0.7f, 0.02f, 1.2f), line);
            Models.Prim(PrimitiveType.Cube, arena, new Vector3(-4.2f + i * 1.2f, 0.030f, -6.6f), new Vector3(0.7f, 0.02f, 1.2f), line);
        }
        // The tinted bands at z ±21.5 are 7 deep, so each covers 18 to 25 from the centre.
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.015f, -21.5f), new Vector3(50f, 0.02f, 7f), Models.Mat(KA.Hex("3a2428")));
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.015f, 21.5f), new Vector3(50f, 0.02f, 7f), Models.Mat(KA.Hex("1f2a46")));
        // duvarlar
        float w = 40.5f;
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.6f, w), new Vector3(52f, 1.2f, 1f), edge);
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(0, 0.6f, -w), new Vector3(52f, 1.2f, 1f), edge);
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(w, 0.6f, 0), new Vector3(1f, 1.2f, 52f), edge);
        Models.Prim(PrimitiveType.Cube, arena, new Vector3(-w, 0.6f, 0), new Vector3(1f, 1.2f, 52f), edge);

        // bloklar
        var c1 = Models.Mat(KA.Hex("8a4a3c"));
        var c2 = Models.Mat(KA.Hex("3f6f8a"));
        var c3 = Models.Mat(KA.Hex("5a7a4a"));
        var c4 = Models.Mat(KA.Hex("8a7a3c"));
        // The four corner blocks are buildings, so they get a roof, windows and extra obstacle
        // height from AddBox.
        AddBox(arena, -11.3f, -9.5f, 7.3f, 4f, 4.2f, c1, true);
        AddBox(arena, -11.3f, 9.5f, 7.3f, 4f, 4.2f, c2, true);
        AddBox(arena, 11.3f, -9.5f, 7.3f, 4f, 4.2f, c3, true);
        AddBox(arena, 11.3f, 9.5f, 7.3f, 4f, 4.2f, c4, true);
        // orta ev + kapılar
        var t = Models.Mat(KA.Hex("a8763a"));
        // These boxes pass building = false, so they are plain cubes. The two edge-material boxes
        // at z ±16.5 are 10 wide, 1.2 deep and 1.1 high.
        AddBox(arena, 0f, 0f, 4f, 3.3f, 1.7f, t, false);
        AddBox(arena, -20.5f, 0f, 3f, 3f, 1.7f, t, false);
        AddBox(arena, 20.5f, 0f, 3f, 3f, 1.7f, t, false);
        AddBox(arena, 0f, 16.5f, 10f, 1.2f, 1.1f, edge, false);
        AddBox(arena, 0f, -16.5f, 10f, 1.2f, 1.1f, edge, false);
    }

    /// <summary>
    /// cx and cz give the centre of the footprint, sx and sz its size, and h its height. The cube
    /// is centred at h / 2 so its base rests on y 0.
    /// </summary>
    void AddBox(Transform w, float cx, float cz, float sx, float sz, float h, Material m, bool building)
    {
        Models.Prim(PrimitiveType.Cube, w, new Vector3(cx, h / 2f, cz), new Vector3(sx, h, sz), m);
        if (building)
        {
            // çatı + pencere
            Models.Prim(PrimitiveType.Cube, w, new Vector3(cx, h + 0.1f, cz), new Vector3(sx + 0.4f, 0.2f, sz + 0.4f), Models.Mat(KA.Hex("22262f")));
            var win = Models.Mat(KA.Hex("ffd98a"), 1.6f);
            // The windows sit 0.02 in front of the -z face. For sx 7.3, wx starts at -2.65 and
            // must stay below 3.25, so it takes -2.65, -1.15, 0.35 and 1.85: four windows at
            // height h * 0.55.
            for (float wx = -sx / 2f + 1f; wx < sx / 2f - 0.4f; wx += 1.5f)
                Models.Prim(PrimitiveType.Cube, w, new Vector3(cx + wx, h * 0.55f, cz - sz / 2f - 0.02f), new Vector3(0.7f, 0.9f, 0.05f), win);
        }
        // Every box, roofed or not, adds an axis-aligned entry to obs. Buildings add 0.3 to the
        // height, so a 4.2 block is recorded as 4.5, above its roof top at 4.4.
        obs.Add(new Obs
        {
            x0 = cx - sx / 2f, x1 = cx + sx / 2f, z0 = cz - sz / 2f, z1 = cz + sz / 2f,
            h = h + (building ? 0.3f : 0f)
        });
    }

    // START MENU
    void ShowMenu()
    {
        // The match is cleared before the camera is placed. cam is used without a null check from
        // the field-of-view line on, so BuildWorld must have run first.
        state = State.Menu;
        KamAlan = false;
        // ResetProjectionMatrix drops any custom projection, so the fieldOfView set below takes
        // effect.
        if (cam != null) cam.ResetProjectionMatrix();
        ClearMatch();
        Kilit(false, false);
        ZamanSifirla();
        Ceset.Temizle();
        Ses.Muzik("muzik_menu", 0.4f);
        // menüde kamera sabit
        cam.fieldOfView = 28f;
        cam.transform.position = new Vector3(StudyoX + 0.95f, 1.03f, -5.9f);
        cam.transform.rotation = Quaternion.LookRotation(
            new Vector3(StudyoX + 0.95f, 0.89f, 0f) - cam.transform.position);
        RenderSettings.fog = false;   // sis arenaya ait
        // zeminRenk is taken from SekmeRenk at the current sekme index.
        zeminRenk = SekmeRenk[sekme];
        RebuildPreview();
    }

    void RebuildPreview()
    {
        // The first build uses a yaw of 196°. Later rebuilds copy the old root's yaw, so the
        // preview keeps its turn across upgrades. The old root's destruction is deferred to the
        // end of the frame.
        float keepAngle = 196f;
        if (previewRoot != null) { keepAngle = previewRoot.eulerAngles.y; Destroy(previewRoot.gameObject); }
        previewRoot = new GameObject("Preview").transform;
        previewRoot.position = new Vector3(StudyoX, 0.105f, 0f);
        previewRoot.rotation = Quaternion.Euler(0, keepAngle, 0f);
        // The fighter shown is KA.Chars[view], built with KA.Lw(view), KA.Lo(view) and the saved
        // Gorunum.Kayitli look.
        previewRig = Models.BuildFighter(previewRoot, KA.Chars[view], KA.Lw(view), KA.Lo(view), Gorunum.Kayitli);
        // Each arm, when the rig has one, is set to the rig's rest angle around X.
        if (previewRig.armR != null) previewRig.armR.localRotation = Quaternion.Euler(previewRig.rest, 0, 0);
        if (previewRig.armL != null) previewRig.armL.localRotation = Quaternion.Euler(previewRig.rest, 0, 0);
    }

    void TryUpgrade(bool weapon)
    {
        // weapon chooses between KA.Lw and KA.Lo for the previewed character. Being at KA.MaxLv or
        // short of gold returns silently with no message.
        int lvl = weapon ? KA.Lw(view) : KA.Lo(view);
        int c = KA.UpCost(lvl);
        if (lvl >= KA.MaxLv || KA.Gold < c) return;
        // Gold is taken before the roll, so a failed roll costs gold and leaves the level
        // unchanged. Random.value is in [0, 1], so a roll below KA.UpChance(lvl) succeeds.
        KA.Gold -= c;
        Vector3 sp = new Vector3(StudyoX, 1.2f, 0f);
        if (Random.value < KA.UpChance(lvl))
        {
            lvl++;
            if (weapon) KA.SetLw(view, lvl); else KA.SetLo(view, lvl);
            // Tier 0 falls back to white for the burst and ring colours.
            int t = KA.TierOf(lvl); Color cc = t > 0 ? KA.Tier[t] : Color.white;
            Fx.I.Burst(sp, cc, 70, 6f); Fx.I.Ring(new Vector3(StudyoX, 0.2f, 0f), 2.2f, cc, 0.6f);
            msg = "Başarılı! +" + lvl; msgCol = new Color(0.36f, 1f, 0.48f); flash = 0.5f;
            RebuildPreview();
        }
        else
        {
            Fx.I.Burst(sp, new Color(0.5f, 0.5f, 0.5f), 20, 3f);
            msg = "Güçlendirme tutmadı — seviye korundu, altın gitti"; msgCol = new Color(1f, 0.42f, 0.35f);
        }
        // PlayerPrefs.Save runs after both success and failure, writing pending PlayerPrefs
        // changes to disk.
        PlayerPrefs.Save();
    }

    void ClearMatch()
    {
        // matchRoot's destruction is deferred, but the field is nulled at once.
        if (matchRoot != null) Destroy(matchRoot.gameObject);
        matchRoot = null;
        tuzaklar.Clear(); units.Clear(); projs.Clear(); picks.Clear(); texts.Clear(); feed.Clear(); queue.Clear();
        // Each crate's obstacle is removed from obs before kasalar is cleared. Obstacles added by
        // AddBox are not in kasalar, so they stay.
        foreach (var k in kasalar) obs.Remove(k.o);
        kasalar.Clear(); esya[0] = esya[1] = -1; kasaT = 0f;   // askıdaki kartlar + sandık sayacı
        if (Fx.I != null) Fx.I.LekeTemizle();
        player = null;
    }

    /// <summary>
    /// maxhp is ch.hp scaled by KA.OMul(lo) and rounded, and hp starts full. Team 1 faces -π/2 and
    /// every other team +π/2, so opposing sides face each other.
    /// </summary>
    Unit SpawnFighter(CharDef ch, int team, int lw, int lo, bool isPlayer, string label, float sx, float sz)
    {
        var go = new GameObject(label);
        go.transform.SetParent(matchRoot, false);
        var u = go.AddComponent<Unit>();
        u.ch = ch; u.team = team; u.lw = lw; u.lo = lo;
        u.isPlayer = isPlayer; u.label = label;
        u.maxhp = Mathf.Round(ch.hp * KA.OMul(lo)); u.hp = u.maxhp;
        u.spd = ch.spd; u.r = 0.5f; u.x = sx; u.z = sz; u.spawnX = sx;
        u.ang = team == 1 ? -Mathf.PI / 2f : Mathf.PI / 2f;
        // The player uses the saved look. Other fighters get a random look picked with -1 in
        // zombie mode, 0 for team 0, or 1 for any other team.
        u.gor = isPlayer ? Gorunum.Kayitli : Gorunum.Rastgele(zombieMode ? -1 : team == 0 ? 0 : 1);
        u.rig = Models.BuildFighter(go.transform, ch, lw, lo, u.gor);
        if (!isPlayer && !tiktok)
        {
            // takım renk halkası
            var ringm = Models.Mat(team == 0 ? new Color(0.9f, 0.12f, 0.08f) : new Color(0.08f, 0.35f, 0.95f), 0.4f);
            // The ring at y 0.03 with diameter 0.95 is covered by the darker 0.8 disc at y 0.04,
            // leaving a coloured rim 0.075 wide.
            u.halka = Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0, 0.03f, 0), new Vector3(0.95f, 0.01f, 0.95f), ringm)
                .GetComponent<Renderer>();
        }
        if (!isPlayer && !tiktok)
        {
            Models.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0, 0.04f, 0), new Vector3(0.8f, 0.01f, 0.8f),
                Models.Mat(KA.Hex("232836")));
        }
        // Init runs before the unit joins units.
        u.Init(this);
        units.Add(u);
        return u;
    }

    public Unit MuttefikDogur(int charIdx, string ad, string model = null, string rol = null)
    {
        // Returns null when there is no player. The ally is placed 2.6 units from the player at a
        // random angle, clamped to ±38 on each axis.
        if (player == null) return null;
        float a = Random.value * Mathf.PI * 2f;
        float mx = Mathf.Clamp(player.x + Mathf.Cos(a) * 2.6f, -38f, 38f);
        float mz = Mathf.Clamp(player.z + Mathf.Sin(a) * 2.6f, -38f, 38f);
        CharDef ch = KA.Chars[charIdx];
        // The model override is only used when a prefab exists under Karakterler/; rol falls back
        // to the character's own role.
        if (!string.IsNullOrEmpty(model) && Resources.Load<GameObject>("Karakterler/" + model) != null)
            ch = ch.Kopya(model, rol ?? ch.role);
        var unit = SpawnFighter(ch, 0, player.lw, 0, false, ad, mx, mz);
        // The ally is spawned on team 0 with the player's lw and 0 for lo. Its maxhp, computed
        // from that, is then multiplied by 1.6 and hp is refilled.
        unit.dm = 0.9f; unit.maxhp *= 1.6f; unit.hp = unit.maxhp;
        Fx.I.Toz(new Vector3(mx, 0.1f, mz), Vector3.up * 1.5f, 0.9f, 0.7f, 0.3f);
        Fx.I.Ring(new Vector3(mx, 0.12f, mz), 1.4f, new Color(0.4f, 1f, 0.9f), 0.35f);
        OzelEfekt.Giris(this, unit);
        return unit;
    }

    public void Kaldir(Unit u)
    {
        // Null units and the player are ignored; any other unit is dropped from units and
        // destroyed.
        if (u == null || u.isPlayer) return;
        Fx.I.Toz(new Vector3(u.x, 0.1f, u.z), Vector3.up * 1.2f, 0.8f, 0.6f, 0.25f);
        units.Remove(u);
        Object.Destroy(u.gameObject);
    }
    public void Iyiles(float oran)
    {
        if (player == null || player.dead) return;
        // The heal is a fraction of maxhp, capped at maxhp. Example: maxhp 200, hp 150 and oran
        // 0.3 give 150 + 60 = 210, capped to 200, and the text shows +30%.
        player.hp = Mathf.Min(player.maxhp, player.hp + player.maxhp * oran);
        Fx.I.Ring(new Vector3(player.x, 0.12f, player.z), 1.5f, new Color(0.4f, 1f, 0.5f), 0.35f);
        Text(new Vector3(player.x, 2.6f, player.z), "+" + Mathf.RoundToInt(oran * 100f) + "% CAN", new Color(0.45f, 1f, 0.55f), true);
    }
    public int Guclendir(bool silah)
    {
        if (player == null) return 0;
        if (silah)
        {
            // Each team-0 unit that is neither a zombie nor the player gets its lw set to the
            // player's new value.
            player.lw = Mathf.Min(KA.MaxLv, player.lw + 1);
            foreach (var u in units) if (!u.isZombie && !u.isPlayer && u.team == 0) u.lw = player.lw;
            Fx.I.Ring(new Vector3(player.x, 0.12f, player.z), 1.8f, new Color(1f, 0.75f, 0.3f), 0.4f);
            Text(new Vector3(player.x, 2.6f, player.z), "SİLAH +" + player.lw, new Color(1f, 0.8f, 0.35f), true);
            return player.lw;
        }
        // The hp ratio is saved before maxhp changes; Max(1, maxhp) keeps the division from being
        // by zero. The new hp keeps that ratio plus 15% of the new maxhp, capped. Example: ratio
        // 0.5 and new maxhp 220 give 110 + 33 = 143.
        float oran = player.hp / Mathf.Max(1f, player.maxhp);
        player.lo = Mathf.Min(KA.MaxLv, player.lo + 1);
        player.maxhp = Mathf.Round(player.ch.hp * KA.OMul(player.lo)) * 2.2f;
        player.hp = Mathf.Min(player.maxhp, player.maxhp * oran + player.maxhp * 0.15f);
        Fx.I.Ring(new Vector3(player.x, 0.12f, player.z), 1.8f, new Color(0.45f, 0.85f, 1f), 0.4f);
        Text(new Vector3(player.x, 2.6f, player.z), "CAN +" + player.lo, new Color(0.5f, 0.85f, 1f), true);
        return player.lo;
    }

    public Unit SpawnZombie(int type, float px, float pz)
    {
        ZDef z = KA.Z[type];
        // The counter rises before the zombie is built.
        OlcZombiDogan++;
        var go = new GameObject("Zombi");
        go.transform.SetParent(matchRoot, false);
        var u = go.AddComponent<Unit>();
        // Type 4 is the boss, and every zombie is on team 2.
        u.isZombie = true; u.zd = z; u.team = 2; u.boss = type == 4;
        u.label = u.boss ? "BOSS" : "Zombi";
        u.r = z.r;
        // Health grows 16% per wave after the first, so wave 6 gives 1.8×. The speed multiplier is
        // capped at 1.5 from wave 25. Damage grows 10% per wave after the first.
        float hpMul = 1f + 0.16f * (wave - 1);
        u.spd = z.spd * Random.Range(0.9f, 1.1f) * Mathf.Min(1.5f, 1f + 0.02f * wave);
        u.dmg = z.dmg * (1f + 0.10f * (wave - 1));
        // Boss health is z.hp × (wave / 5)^1.35, so wave 5 gives 1× and wave 10 about 2.55×.
        u.maxhp = Mathf.Round(u.boss ? z.hp * Mathf.Pow(wave / 5f, 1.35f) : z.hp * hpMul);
        u.hp = u.maxhp;
        u.x = px; u.z = pz;
        u.rig = Models.BuildZombie(go.transform, z, u.boss);
        // Init, Resolve and Sync all run before the zombie is added to units.
        u.Init(this);
        u.Resolve();
        u.Sync();
        units.Add(u);
        return u;
    }
}

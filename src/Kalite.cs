/*
 * Turns the saved quality setting into a level from 0 to 2 and applies it at runtime. The level is
 * written to the active URP pipeline asset (render scale, MSAA, shadows, SSAO) and to global
 * QualitySettings, and a readable summary is stored in Son. Settings the asset does not expose
 * publicly are set by reflection, and those failures are only logged as warnings.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// Oyun içi grafik kalitesi (Orta / Yüksek / Ultra) — Grafik > Kalite ayarıyla anında uygulanır.
public static class Kalite
{
    // 0 Orta · 1 Yüksek · 2 Ultra
    public static int Seviye
    {
        // Matches on prefixes, with or without Turkish letters. Null defaults to ultra, and any
        // unrecognised value also falls to 2.
        get
        {
            string s = (Ayarlar.V.kalite ?? "ultra").ToLowerInvariant();
            if (s.StartsWith("ort")) return 0;
            if (s.StartsWith("yuk") || s.StartsWith("yük")) return 1;
            return 2;
        }
    }

    /// <summary>
    /// Both arrays are indexed by Seviye, so their order must stay Orta, Yüksek, Ultra.
    /// </summary>
    public static readonly string[] Kod = { "orta", "yuksek", "ultra" };
    public static readonly string[] Ad  = { "Orta", "Yüksek", "Ultra" };

    /// <summary>
    /// Summary of the last Uygula call, for example level 1 gives "Yüksek (cizim x1.25, MSAA 4,
    /// SSAO acik)".
    /// </summary>
    public static string Son = "";

    /// Aktif render pipeline asset'ine ve genel oyun ayarlarına kalite uygular.
    public static void Uygula()
    {
        // Seviye is read once, so every setting below uses the same level.
        int k = Seviye;

        // Without a URP asset, only the global settings below are applied, the A2C flag is 0, and
        // Son shows "?" and MSAA 0.
        var rpa = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (rpa != null)
        {
            // İç çözünürlük: Ultra 1.5×, Yüksek 1.25×, Orta 1×.
            rpa.renderScale = k == 2 ? 1.5f : (k == 1 ? 1.25f : 1.0f);
            // MSAA: Ultra 8, Yüksek 4, Orta 2.
            rpa.msaaSampleCount = k == 2 ? 8 : (k == 1 ? 4 : 2);
            // GÖLGE: Orta'da daha kısa+küçük (FPS); Yüksek/Ultra derinlik.
            rpa.shadowDistance         = k == 2 ? 55f : (k == 1 ? 45f : 35f);
            rpa.shadowCascadeCount     = k == 0 ? 2 : 4;
            // Orta uses two cascades and a 2048 shadow map; Yüksek and Ultra use four cascades and
            // 4096.
            Yaz(rpa, "mainLightShadowmapResolution", "m_MainLightShadowmapResolution", k == 0 ? 2048 : 4096);
            // SSAO is on at Yüksek and Ultra.
            SsaoAc(rpa, k >= 1);
        }

        // Alpha-to-coverage yalnız MSAA ≥ 4 iken açık.
        Shader.SetGlobalFloat("_KA_A2C", (rpa != null && rpa.msaaSampleCount >= 4) ? 1f : 0f);
        // Doku detayı: Orta'da 1 mipmap düşür (daha hafif); Yüksek/Ultra tam.
        QualitySettings.globalTextureMipmapLimit = k == 0 ? 1 : 0;
        // A higher LOD bias keeps detailed meshes at longer range: 2.0 at Ultra, 1.0 at Orta.
        QualitySettings.lodBias = k == 2 ? 2.0f : (k == 1 ? 1.5f : 1.0f);
        // Anizotropik filtreleme (Orta'da normal; Yüksek/Ultra zorla açık)
        QualitySettings.anisotropicFiltering = k == 0
            ? UnityEngine.AnisotropicFiltering.Enable : UnityEngine.AnisotropicFiltering.ForceEnable;

        // Reads renderScale and MSAA back from the asset, so Son shows what the asset holds after
        // assignment.
        Son = Ad[k] + " (cizim x" + (rpa != null ? rpa.renderScale.ToString("0.##") : "?")
            + ", MSAA " + (rpa != null ? rpa.msaaSampleCount : 0) + ", SSAO " + (k >= 1 ? "acik" : "kapali") + ")";
    }

    // --------------------------------------------------------- yardımcılar

    // Ayarı önce özellik, yoksa alan üzerinden reflection ile yaz.
    private static void Yaz(object o, string ozellik, string alan, int deger)
    {
        // Tries a writable property first and falls back to the named field, public or not. If
        // neither exists, nothing is written and no warning is logged.
        try
        {
            System.Reflection.PropertyInfo p = o.GetType().GetProperty(ozellik,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (p != null && p.CanWrite) { p.SetValue(o, deger); return; }
            System.Reflection.FieldInfo f = o.GetType().GetField(alan,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (f != null) f.SetValue(o, deger);
        }
        catch (System.Exception ex) { UnityEngine.Debug.LogWarning("Kalite " + ozellik + ": " + ex.Message); }
    }

    // Pipeline asset'indeki renderer'larda SSAO feature'ını aç/kapat (isme göre).
    private static void SsaoAc(UniversalRenderPipelineAsset rpa, bool acik)
    {
        try
        {
            // Reaches the asset's private renderer list by field name. Every feature whose type
            // name contains the SSAO name is toggled, across all renderers.
            var df = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var rendD = df != null ? df.GetValue(rpa) as ScriptableRendererData[] : null;
            if (rendD == null) return;
            foreach (var r in rendD)
            {
                if (r == null) continue;
                foreach (var f in r.rendererFeatures)
                {
                    if (f != null && f.GetType().Name.Contains("ScreenSpaceAmbientOcclusion"))
                        f.SetActive(acik);
                }
            }
        }
        catch (System.Exception ex) { UnityEngine.Debug.LogWarning("Kalite SSAO: " + ex.Message); }
    }
}

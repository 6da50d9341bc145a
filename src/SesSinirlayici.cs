using UnityEngine;

/// <summary>Ana ses yolunun sonundaki sınırlayıcı — zincirin o andaki toplamı TavanDb tavanına
/// uydurulur; tavanı aşan örnekler kırpılır.</summary>
public class SesSinirlayici : MonoBehaviour
{
    public static float TavanDb = -1f;       // tavan, dBFS
    public static float SonKazancDb;         // en son bloktaki en derin kısma
    public static float EnDusukDb;

    float tavan;    // genliksel, TavanDb'den
    float birak;    // kısma bitince kazancın 1'e dönüş hızı (~0.12 saniye ölçekli)
    float kazanc = 1f;

    void Awake()
    {
        // Ceiling read once here; -1 dBFS gives 10^(-1/20) ≈ 0.891. Later TavanDb changes are not
        // picked up.
        tavan = Mathf.Pow(10f, TavanDb / 20f);
        int hz = AudioSettings.outputSampleRate > 0 ? AudioSettings.outputSampleRate : 48000;
        // Per-sample release step. At 48000 Hz, 1 − e^(−1/5760) ≈ 0.000174.
        birak = 1f - Mathf.Exp(-1f / (0.12f * hz));
    }

    void OnAudioFilterRead(float[] veri, int kanal)
    {
        float enAlt = 1f;
        // One frame holds all channels; a trailing partial frame is left untouched.
        for (int i = 0; i + kanal <= veri.Length; i += kanal)
        {
            float m = 0f;
            for (int k = 0; k < kanal; k++) { float a = Mathf.Abs(veri[i + k]); if (a > m) m = a; }
            // Instant attack puts the loudest channel exactly on the ceiling.
            if (m * kazanc > tavan) kazanc = tavan / m; // saldırı anında
            else kazanc += (1f - kazanc) * birak;       // bırakım: 1'e doğru, üstel
            if (kazanc < enAlt) enAlt = kazanc;
            // The clip catches release overshoot, where the gain rose a little since the last
            // check.
            for (int k = 0; k < kanal; k++) { float v = veri[i + k] * kazanc; veri[i + k] = v > tavan ? tavan : (v < -tavan ? -tavan : v); }
        }
        // The 1e-5 floor keeps the log finite (−100 dB). With no reduction the value is 0 dB.
        SonKazancDb = 20f * Mathf.Log10(Mathf.Max(enAlt, 1e-5f));
        if (SonKazancDb < EnDusukDb) EnDusukDb = SonKazancDb;
    }
}

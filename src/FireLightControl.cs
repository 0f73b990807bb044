using UnityEngine;

/// <summary>
/// Gives a Light a convincing "fire" look while remaining
/// fully controllable through the Inspector — great for yellow/orange/red palettes.
///
/// Features:
///  • Single Intensity knob (0..2) to scale the entire effect.
///  • Flicker driven by Perlin noise.
///  • Position "wiggle" offsets via Perlin noise (feels alive without external scripts).
///  • Color animation across a gradient.
/// Attach to a GameObject that has a Light, or to a parent of one.
/// </summary>
[DisallowMultipleComponent]
public class FireLightControl : MonoBehaviour
{
    // ---------------------------------------------------------------------
    //  Master control
    // ---------------------------------------------------------------------
    [Header("Master Control"), Range(0f, 2f)]
    public float intensity = 1f;

    // ---------------------------------------------------------------------
    //  Wiring
    // ---------------------------------------------------------------------
    [Header("Wiring")]
    [SerializeField] private Light targetLight;

    // ---------------------------------------------------------------------
    //  Flicker & base brightness
    // ---------------------------------------------------------------------
    [Header("Brightness / Flicker"), Min(0f)]
    public float baseIntensity = 1.2f;

    [Range(0f, 1f)]
    public float flickerAmplitude = 0.25f;

    [Min(0.01f)]
    public float flickerSpeed = 6f;

    // ---------------------------------------------------------------------
    //  Wiggle — makes the light feel alive over time
    // ---------------------------------------------------------------------
    [Header("Wiggle (Position)")]
    public bool wiggle = true;

    [Min(0f)]
    public float wiggleAmplitude = 0.02f;

    [Min(0.01f)]
    public float wiggleSpeed = 2f;

    // ---------------------------------------------------------------------
    //  Color animation — palette switching through a gradient
    // ---------------------------------------------------------------------
    [Header("Color Animation")]
    public Gradient colorOverTime = DefaultFireGradient();

    [Min(0.01f)]
    public float colorCycleSpeed = 0.2f;

    // ---------------------------------------------------------------------
    //  Internal state (per light instance)
    // ---------------------------------------------------------------------
    private Vector3 _baseLocalPos;

    private float _seedFlicker, _seedX, _seedY, _seedZ, _seedColor;

    private void Reset()
    {
        if (!targetLight)
        {
            // Passing true also finds lights on inactive children.
            targetLight = GetComponentInChildren<Light>(true);
        }

        if (targetLight)
        {
            targetLight.type = LightType.Point;           // default to a point light
            targetLight.range = 6f;
            targetLight.intensity = baseIntensity;
        }
    }

    private void Awake()
    {
        if (!targetLight)
        {
            targetLight = GetComponentInChildren<Light>(true);
        }

        // The rest position is captured only once. Any localPosition set elsewhere is overwritten
        // on each frame that wiggle runs.
        if (targetLight)
            _baseLocalPos = targetLight.transform.localPosition;

        // Each instance gets its own random base, so several fires don't pulse in sync. The fixed
        // offsets give each channel a separate noise row.
        float seed = Random.value * 1000f;
        _seedFlicker = seed + 11.1f;
        _seedX       = seed + 23.3f;
        _seedY       = seed + 37.7f;
        _seedZ       = seed + 49.9f;
        _seedColor   = seed + 61.1f;
    }

    private void Update()
    {
        if (!targetLight) return;

        float fade = Mathf.Max(0f, intensity);   // keep floor at 0

        float effectiveBase = baseIntensity * fade;
        // Fade multiplies in twice, so flicker depth grows with the square of intensity. With base
        // 1.2, amplitude 0.25 and fade 0.5, the base is 0.6 and the swing is ±0.075.
        float flickerAdd = flickerAmplitude * effectiveBase * fade;
        // Fade is clamped before the lerp, so speed stops rising at 1.5× once intensity reaches 1.
        // Brightness keeps scaling up to 2.
        float speed = flickerSpeed * Mathf.Lerp(0.5f, 1.5f, Mathf.Clamp01(fade));

        float wigglePos = wiggleAmplitude * fade;
        float wiggleS = wiggleSpeed * Mathf.Lerp(0.8f, 1.4f, Mathf.Clamp01(fade));

        float colT = colorCycleSpeed * Mathf.Lerp(0.6f, 1.4f, Mathf.Clamp01(fade));

        // A base of 1.2 switches the light off once fade drops below about 0.0083. A baseIntensity
        // of 0 keeps the light off at any fade.
        bool lightOn = effectiveBase > 0.01f;
        if (targetLight.enabled != lightOn)
        {
            targetLight.enabled = lightOn;
        }

        // The early return also skips wiggle, so when the light switches off it keeps its last
        // offset position.
        if (!lightOn) return;

        // --- Flicker (intensity) -------------------------------------------------------------
        float t = Time.time;
        // Maps Perlin noise from roughly 0..1 to -1..1. The noise can stray slightly outside that
        // range, which the clamp to zero on the next line absorbs.
        float noise = Mathf.PerlinNoise(_seedFlicker, t * speed) * 2f - 1f;
        targetLight.intensity = Mathf.Max(0f, effectiveBase + noise * flickerAdd);

        // --- Wiggle (position) ----------------------------------------------------------------
        if (wiggle)
        {
            float px = Mathf.PerlinNoise(_seedX, t * wiggleS) * 2f - 1f;
            float py = Mathf.PerlinNoise(_seedY, t * wiggleS) * 2f - 1f;
            float pz = Mathf.PerlinNoise(_seedZ, t * wiggleS) * 2f - 1f;

            Vector3 offset = new Vector3(px, py, pz) * wigglePos;
            targetLight.transform.localPosition = _baseLocalPos + offset;
        }

        // --- Color animation (palette switch) -------------------------------------------------
        float u = Mathf.Repeat((_seedColor * 0.001f) + t * colT, 1f);
        targetLight.color = colorOverTime.Evaluate(u);
    }

    /// <summary>Convenience: push a new intensity at runtime (e.g., from gameplay events).</summary>
    public void SetIntensity(float value)
    {
        // The value is not clamped. Negative values act as 0 in Update, and values above the
        // Inspector's limit of 2 are still applied.
        intensity = value;
    }

    private static Gradient DefaultFireGradient()
    {
        Gradient g = new Gradient();
        g.SetKeys(new[]
        {
            new GradientColorKey(new Color(1f, 0.45f, 0.10f), 0f),   // deep orange
            new GradientColorKey(new Color(1f, 0.70f, 0.20f), 0.35f), // bright yellow-orange flame
            new GradientColorKey(new Color(1f, 0.90f, 0.40f), 0.65f), // lemon glow
            new GradientColorKey(new Color(1f, 0.55f, 0.15f), 1f)     // amber back to orange
        },
        new[]
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        });
        return g;
    }
}

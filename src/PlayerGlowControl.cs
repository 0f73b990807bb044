/*
 * Drives a short glow on the player. TriggerGlow turns a light on and runs a coroutine that holds
 * a Perlin-flickered intensity for onDuration seconds, then fades it to zero over fadeDuration,
 * and plays a random clip from PlayerSoundFX when one is available. isGlowing stays true from the
 * trigger until the fade ends, and PlayerControl reads it to refuse a new glow while one runs.
 */
using System.Collections;
using UnityEngine;

public class PlayerGlowControl : MonoBehaviour
{
    [Header("Light")]
    [SerializeField]
    private Light targetLight;
    [SerializeField]
    private Color lightColor = Color.yellow;

    [Header("Timing (seconds)")]
    [SerializeField, Min(0f)]
    public float onDuration = 6f;
    [SerializeField, Min(0f)]
    public float fadeDuration = 0.5f;

    [Header("Intensity / Flicker")]
    [SerializeField, Min(0f)]
    public float baseIntensity = 4.0f;
    [SerializeField, Range(0f, 1f)]
    public float flickerAmplitude = 0.33f;
    [SerializeField, Min(0.1f)]
    public float flickerSpeed = 15f;
    [SerializeField]
    public bool flickerDuringFade = true;

    private Coroutine _routine;
    private float _noiseSeed;

    private PlayerSoundFX _soundFX;
    private AudioSource _audioSource;

    public bool isGlowing;

    void Awake()
    {
        if (!targetLight)
            targetLight = GetComponentInChildren<Light>(false);

        if (targetLight)
        {
            targetLight.enabled = false;
            targetLight.color = lightColor;
            targetLight.intensity = 0f;
        }

        // A random seed so each instance reads a different row of Perlin noise.
        _noiseSeed = Random.value * 1000f;

        _soundFX = GetComponent<PlayerSoundFX>();
        _audioSource = GetComponentInChildren<AudioSource>();
    }

    /// <summary>
    /// Light on for X seconds, and then fades out.
    /// </summary>
    public void TriggerGlow()
    {
        if (!targetLight) 
            return;

        // Stopping the old coroutine first means its ending never runs, so an earlier glow cannot
        // switch the light off under the new one.
        if (_routine != null)
            StopCoroutine(_routine);
        
        _routine = StartCoroutine(GlowRoutine());

        isGlowing = true;

        // Play the random sound FX, if there has any
        if (_soundFX && _audioSource)
        {
            AudioClip fartClip = _soundFX.GetRandomFartClip();
            if (fartClip)
            {
                _audioSource.PlayOneShot(fartClip);
            }
        }
    }

    private IEnumerator GlowRoutine()
    {
        // Turn on
        targetLight.enabled = true;

        // Keep the glow alive for 'onDuration' seconds
        float t = 0f;
        while (t < onDuration)
        {
            t += Time.deltaTime;
            targetLight.intensity = FlickerIntensity(baseIntensity);

            yield return null;
        }

        // Fade out
        float start = targetLight.intensity;
        float elapsed = 0f;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // Example with start 4 and fadeDuration 0.5: at 0.25 s k is 0.5 and the target is 2.
            // With fadeDuration 0 the loop is skipped entirely.
            float k = fadeDuration > 0f ? Mathf.Clamp01(elapsed / fadeDuration) : 1f;
            float targetIntensity = Mathf.Lerp(start, 0f, k);

            if (flickerDuringFade && targetIntensity > 0f)
            {
                float flick = FlickerIntensity(targetIntensity);
                targetLight.intensity = Mathf.Max(0f, flick);
            }
            else
            {
                targetLight.intensity = targetIntensity;
            }

            yield return null;
        }

        isGlowing = false;

        // Turn off
        targetLight.intensity = 0f;
        targetLight.enabled = false;

        _routine = null;
    }

    private float FlickerIntensity(float center)
    {
        // Perlin in time to create natural intensity variation
        float n = (Mathf.PerlinNoise(_noiseSeed, Time.time * flickerSpeed) * 2f - 1f);
        // n spans roughly -1 to 1, so with center 4 and flickerAmplitude 0.33 the intensity moves
        // about between 2.68 and 5.32; Max below keeps it from going negative.
        float value = center + (n * flickerAmplitude * center);

        return Mathf.Max(0f, value);
    }
}

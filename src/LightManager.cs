using UnityEngine;

/// <summary>
/// Turns the sun to the hour of the day: 360 minutes is sunrise, 720 noon and 1080 sunset.
/// </summary>
public class LightManager : MonoBehaviour
{
    [SerializeField]
    private Light sun;
    [SerializeField]
    private float maxIntensity = 1f;

    public void SetTimeOfDay(float minutes)
    {
        // 180 degrees of elevation over the 720 minutes from sunrise to sunset.
        float elevation = (minutes - 360f) / 720f * 180f;

        sun.transform.rotation = Quaternion.Euler(elevation, 0f, 0f);
        // Below the horizon the sine is negative, so the sun is off.
        sun.intensity = maxIntensity * Mathf.Max(0f, Mathf.Sin(elevation * Mathf.Deg2Rad));
    }
}

using System.Collections;
using UnityEngine;

public static class AudioUtils
{
    /// <summary>
    /// Moves the volume from where it is to targetVolume over duration seconds.
    /// </summary>
    public static IEnumerator FadeInOut(AudioSource source, float duration, float targetVolume)
    {
        float startVolume = source.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            source.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);

            yield return null;
        }

        source.volume = targetVolume;
    }
}

/*
 * Supplies random clips: step sounds grouped by ground type, and fart clips that PlayerGlowControl
 * plays when a glow starts.
 */
using System.Collections.Generic;
using UnityEngine;

public enum GroundType
{
    Grass,
    Dirt,
    Cobblestone,
    Concrete,
    Metal
}

[System.Serializable]
public class SoundFXSet
{
    public GroundType groundType;
    public List<AudioClip> stepClips;
}

public class PlayerSoundFX : MonoBehaviour
{
    [Header("Steps")]
    [SerializeField]
    private List<SoundFXSet> stepClips;

    [Header("Farts")]
    [SerializeField]
    private List<AudioClip> fartClips;

    public AudioClip GetRandomStepClip(GroundType groundType)
    {
        // Uses the first set with a matching ground type; returns null when none matches or its
        // list is empty.
        SoundFXSet set = stepClips.Find(s => s.groundType == groundType);

        if (set != null && set.stepClips.Count > 0)
        {
            int bottomLimit = 0;
            int toplimit = set.stepClips.Count;
            // The int overload of Random.Range excludes the upper bound, so three clips give
            // indices 0 to 2.
            int i = Random.Range(bottomLimit, toplimit);

            return set.stepClips[i];
        }

        return null;
    }

    public AudioClip GetRandomFartClip()
    {
        if (fartClips.Count == 0)
            return null;

        int bottomLimit = 0;
        int toplimit = fartClips.Count;
        int i = Random.Range(bottomLimit, toplimit);

        return fartClips[i];
    }
}

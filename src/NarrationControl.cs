/*
 * Holds an inspector-assigned list of narration clips; nothing here reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class NarrationControl : MonoBehaviour
{
    [SerializeField]
    private List<AudioClip> narrationClips;
}

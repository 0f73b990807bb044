using UnityEngine;

/// <summary>
/// NPC data asset; Model is the prefab of its body.
/// </summary>
public class NPC : ScriptableObject
{
    public GameObject Model;
}

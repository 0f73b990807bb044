using System;
using UnityEngine;

/// <summary>
/// Waypoint Controller
/// </summary>
[Serializable]
public class WaypointCtrl : MonoBehaviour
{
    /// <summary>
    /// NpcMovementCtrl selects only the first waypoint with this flag set.
    /// </summary>
    public bool isActive = false;
    public bool wasUsed = false;
}

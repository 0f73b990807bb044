using System.Linq;
using UnityEngine;

public class NpcMovementCtrl : MonoBehaviour
{
    public WaypointCtrl[] waypoints = new WaypointCtrl[] { };

    private void Update()
    {
        if (waypoints.Length == 0) 
            return;


        FollowWaypoints();
    }



    void FollowWaypoints()
    {
        // find the next selected waypoint
        var waypoint = waypoints
            .Where(w => w.isActive)
            .FirstOrDefault();

        if (!waypoint) 
            return;

        // The Vector2 cast drops z, leaving x and y.
        var waypointPosition = (Vector2)waypoint.gameObject.transform.position;

    }


}

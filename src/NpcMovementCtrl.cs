/*
 * Moves this object toward the first waypoint flagged active, at speed units per second. On
 * arrival it marks that waypoint used and inactive, so the next active one in array order is
 * followed.
 */
using System.Linq;
using UnityEngine;

public class NpcMovementCtrl : MonoBehaviour
{
    public WaypointCtrl[] waypoints = new WaypointCtrl[] { };

    [SerializeField]
    private float speed = 2f;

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

        var waypointPosition = waypoint.gameObject.transform.position;

        transform.position = Vector3.MoveTowards(transform.position, waypointPosition, speed * Time.deltaTime);

        // Exact equality works because MoveTowards returns the target itself once it is within one
        // step.
        if (transform.position == waypointPosition)
        {
            waypoint.wasUsed = true;
            waypoint.isActive = false;
        }
    }


}

// Stand-in for the Unity engine: navigation. The walkable surface is the rectangle of each active
// terrain, and an agent walks in a straight line to its destination.
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// areaMask is ignored here, unlike Unity, which samples only the areas in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            hit.distance = float.PositiveInfinity;
            foreach (var terrain in Engine.Active<Terrain>())
            {
                var (origin, size) = (terrain.transform.position, terrain.terrainData.size);
                var nearest = new Vector3(Mathf.Clamp(sourcePosition.x, origin.x, origin.x + size.x), origin.y,
                    Mathf.Clamp(sourcePosition.z, origin.z, origin.z + size.z));
                float distance = Vector3.Distance(sourcePosition, nearest);
                if (distance <= maxDistance && distance < hit.distance)
                    hit = new NavMeshHit { position = nearest, distance = distance, hit = true };
            }
            return hit.hit;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        public bool isStopped, updateRotation = true, updateUpAxis = true;
        /// <summary>
        /// Always false here, since the destination is taken at once; in Unity it stays true while
        /// a path is still being computed.
        /// </summary>
        public bool pathPending => false;
        Vector3? destination;

        public Vector3 velocity { get; private set; }

        public float remainingDistance => destination.HasValue ? Vector3.Distance(transform.position, destination.Value) : 0f;

        public Vector3 desiredVelocity =>
            isStopped || remainingDistance <= stoppingDistance ? Vector3.zero : (destination.Value - transform.position).normalized * speed;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            bool walkable = NavMesh.SamplePosition(targetPosition, out _, 0.01f, NavMesh.AllAreas);
            path.status = walkable ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return walkable;
        }

        internal void Move(float deltaTime)
        {
            velocity = enabled ? desiredVelocity : Vector3.zero;
            if (velocity == Vector3.zero) return;
            transform.position = Vector3.MoveTowards(transform.position, destination.Value, speed * deltaTime);
        }
    }
}

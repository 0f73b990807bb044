// Stand-in for the Unity engine: colliders as world-space boxes, rigidbodies, raycasts, trigger
// messages and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) => (min, max) = (center - size / 2f, center + size / 2f);

        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        /// <summary>
        /// Rotation is ignored: boxes stay axis-aligned in world space, unlike Unity, whose bounds
        /// enclose the rotated collider.
        /// </summary>
        protected Vector3 Center(Vector3 center) => transform.position + Vector3.Scale(center, transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => new Bounds(Center(center), Vector3.Scale(size, transform.lossyScale));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// The radius is scaled by the x scale alone, while Unity uses the largest absolute axis
        /// scale.
        /// </summary>
        public override Bounds bounds => new Bounds(Center(center), Vector3.one * (2f * radius * transform.lossyScale.x));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;

        public override Bounds bounds => new Bounds(Center(center),
            Vector3.Scale(new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius), transform.lossyScale));
    }

    public class TerrainCollider : Collider
    {
        public override Bounds bounds
        {
            get
            {
                var size = GetComponent<Terrain>().terrainData.size;
                // The terrain is a flat rectangle at the transform's height, ignoring the
                // heightmap that Unity collides against.
                return new Bounds(transform.position + new Vector3(size.x, 0f, size.z) / 2f, new Vector3(size.x, 0f, size.z));
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction.normalized);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        internal static readonly List<string> names = new List<string>();
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Stand-in only: the host names a user layer, from 8 on; returns its index.</summary>
        public static int AddLayer(string name)
        {
            names.Add(name);
            return 7 + names.Count;
        }

        /// <summary>
        /// Only layers registered through AddLayer are known, so built-in names such as "Default"
        /// give -1 here, unlike Unity, which returns 0 for it.
        /// </summary>
        public static int NameToLayer(string name) => names.IndexOf(name) is int i && i >= 0 ? i + 8 : -1;

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders() => Engine.Active<Collider>().Where(c => c.enabled);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            hitInfo.distance = float.PositiveInfinity;
            foreach (var c in Colliders())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0 || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                if (HitBox(ray, c.bounds, out float distance, out Vector3 normal) && distance <= maxDistance && distance < hitInfo.distance)
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, normal = normal, distance = distance, collider = c };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Slab test: where the ray enters the box from outside, and the face it enters.</summary>
        static bool HitBox(Ray ray, Bounds box, out float enter, out Vector3 normal)
        {
            enter = float.NegativeInfinity;
            normal = Vector3.zero;
            float exit = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                exit = Math.Min(exit, Math.Max(t1, t2));
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    var n = new float[3];
                    n[axis] = d[axis] > 0f ? -1f : 1f;
                    normal = new Vector3(n[0], n[1], n[2]);
                }
            }
            return enter >= 0f && enter <= exit;
        }

        /// <summary>A physics step: agents walk, then trigger pairs get Enter, Stay and Exit.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (var agent in Engine.Active<AI.NavMeshAgent>().ToArray())
                agent.Move(deltaTime);

            var colliders = Colliders().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.bounds.Intersects(b.bounds)
                        && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null))
                        now.Add((a, b));
                }
            foreach (var (a, b) in now)
                Notify(overlaps.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter", a, b);
            foreach (var (a, b) in overlaps.Except(now).ToArray())
                Notify("OnTriggerExit", a, b);
            overlaps = now;
        }

        static void Notify(string message, Collider a, Collider b)
        {
            if (a) a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            if (b) b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }
    }
}

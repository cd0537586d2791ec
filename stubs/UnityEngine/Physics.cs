// Stand-in for the Unity engine: plain box physics, enough for triggers, rays and sphere overlaps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        /// <summary>
        /// Uses the axis-aligned world box, so for a rotated box the point can lie outside the real
        /// shape; Unity uses the collider's actual shape, as it also does in raycasts and sphere
        /// overlaps.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The world box around the transformed corners.
        public override Bounds bounds
        {
            get
            {
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) / 2f, max - min);
            }
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotation = 112
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;

        // One fixed step: a frozen position axis does not move.
        internal void Move(float dt)
        {
            // Gravity is never applied, and useGravity and freezeRotation are ignored, so a body
            // keeps its velocity unchanged; Unity adds gravity to the velocity each step when
            // useGravity is set.
            Vector3 v = velocity;
            if (constraints.HasFlag(RigidbodyConstraints.FreezePositionX)) v.x = 0;
            if (constraints.HasFlag(RigidbodyConstraints.FreezePositionY)) v.y = 0;
            if (constraints.HasFlag(RigidbodyConstraints.FreezePositionZ)) v.z = 0;
            if (v != Vector3.zero)
            {
                transform.position += v * dt;
            }
        }
    }

    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Engine.Find(typeof(Collider)).Cast<Collider>().ToList();

        // Moves the rigidbodies, then sends OnTriggerEnter and OnTriggerExit to both objects of each pair, one of
        // them a trigger, that starts or stops overlapping. A destroyed collider leaves no exit.
        internal static void Step()
        {
            foreach (Rigidbody body in Engine.Find(typeof(Rigidbody)).Cast<Rigidbody>().ToList())
            {
                body.Move(Time.fixedDeltaTime);
            }
            List<Collider> colliders = Colliders();
            List<Bounds> boxes = colliders.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // A pair needs no Rigidbody and solid colliders never block each other here,
                    // unlike Unity, which sends trigger messages only when one of the pair has a
                    // Rigidbody and resolves solid contacts.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && boxes[i].Intersects(boxes[j]))
                    {
                        now.Add((a, b));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = touching;
            touching = now;
            foreach (var (a, b) in now.Where(p => !before.Contains(p)))
            {
                Engine.SendMessage(a.gameObject, "OnTriggerEnter", b);
                Engine.SendMessage(b.gameObject, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in before.Where(p => !now.Contains(p) && Alive(p.Item1) && Alive(p.Item2)))
            {
                Engine.SendMessage(a.gameObject, "OnTriggerExit", b);
                Engine.SendMessage(b.gameObject, "OnTriggerExit", a);
            }
        }

        static bool Alive(Collider c) => !c.destroyed && Engine.Live(c.gameObject);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (Collider c in Colliders().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0))
            {
                Bounds b = c.bounds;
                if (!b.Contains(ray.origin) && Enter(b, ray, out float t) && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, ~0);

        // Where the ray enters the box.
        static bool Enter(Bounds b, Ray ray, out float t)
        {
            float near = 0, far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis), min = Axis(b.min, axis), max = Axis(b.max, axis);
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min || o > max)
                    {
                        t = 0;
                        return false;
                    }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            t = near;
            return near <= far;
        }

        static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        // The colliders whose box touches the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}

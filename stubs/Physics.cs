// Stand-in for the Unity engine's physics: sphere and axis-aligned box colliders, ray casts, and
// rigidbodies that move by their velocity and report the contacts they start. No gravity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>The nearest collider ahead within maxDistance; colliders the ray starts inside are skipped.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray, out hitInfo, maxDistance, true);

        static bool Cast(Ray ray, out RaycastHit hit, float maxDistance, bool triggers)
        {
            hit = default;
            foreach (var collider in Engine.Live<Collider>().Where(c => c.enabled && (triggers || !c.isTrigger)))
            {
                float distance = collider.Cast(ray);
                if (distance >= 0 && distance <= maxDistance && (!hit.collider || distance < hit.distance))
                    hit = new RaycastHit { collider = collider, distance = distance, point = ray.origin + ray.direction * distance };
            }
            return hit.collider;
        }

        /// <summary>
        /// One physics step: each rigidbody moves by its velocity, stopping at the first solid collider on its path;
        /// each pair of colliders that starts to overlap gets OnTriggerEnter if either is a trigger, else OnCollisionEnter.
        /// </summary>
        internal static void Simulate()
        {
            foreach (var body in Engine.Live<Rigidbody>())
            {
                var step = body.velocity * Time.deltaTime;
                var start = body.transform.position;
                body.transform.position = Cast(new Ray(start, step), out var hit, step.magnitude, false) ? hit.point : start + step;
            }
            var colliders = Engine.Live<Collider>().Where(c => c.enabled).ToList();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || !Overlap(a, b))
                        continue;
                    touching.Add((a, b));
                    if (contacts.Contains((a, b)))
                        continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        a.gameObject.SendMessage("OnTriggerEnter", b);
                        b.gameObject.SendMessage("OnTriggerEnter", a);
                    }
                    else
                    {
                        a.gameObject.SendMessage("OnCollisionEnter", new Collision(b));
                        b.gameObject.SendMessage("OnCollisionEnter", new Collision(a));
                    }
                }
            contacts = touching;
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sphere)
                return Vector3.Distance(b.ClosestPoint(sphere.center), sphere.center) < sphere.radius;
            if (b is SphereCollider)
                return Overlap(b, a);
            var gap = a.center - b.center;
            var reach = (((BoxCollider)a).size + ((BoxCollider)b).size) / 2;
            return Math.Abs(gap.x) < reach.x && Math.Abs(gap.y) < reach.y && Math.Abs(gap.z) < reach.z;
        }
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        internal Vector3 center => transform.position;

        internal abstract Vector3 ClosestPoint(Vector3 point);

        /// <summary>Distance along the ray to the surface, or -1 for a miss or a ray that starts inside.</summary>
        internal abstract float Cast(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            var offset = point - center;
            return offset.magnitude <= radius ? point : center + offset.normalized * radius;
        }

        internal override float Cast(Ray ray)
        {
            var offset = ray.origin - center;
            float b = Vector3.Dot(offset, ray.direction), c = Vector3.Dot(offset, offset) - radius * radius;
            return c <= 0 || b * b < c ? -1 : -b - (float)Math.Sqrt(b * b - c);
        }
    }

    /// <summary>A box of the given size centred on its transform, along the world axes.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 low = center - size / 2, high = center + size / 2;
            return new Vector3(Math.Clamp(point.x, low.x, high.x), Math.Clamp(point.y, low.y, high.y), Math.Clamp(point.z, low.z, high.z));
        }

        internal override float Cast(Ray ray)
        {
            Vector3 low = center - size / 2, high = center + size / 2;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float a = (low[axis] - ray.origin[axis]) / ray.direction[axis], b = (high[axis] - ray.origin[axis]) / ray.direction[axis];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            return near > 0 && near <= far ? near : -1;
        }
    }

    public class Collision
    {
        public readonly Collider collider;

        internal Collision(Collider collider) => this.collider = collider;

        public GameObject gameObject => collider.gameObject;
    }

    public class Rigidbody : Component
    {
        public float mass = 1, drag, angularDrag = 0.05f;
        public Vector3 velocity;
    }
}

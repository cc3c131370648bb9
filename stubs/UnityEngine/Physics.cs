// Stand-in for the Unity engine: raycasts against box colliders, bodies, and the one joint it simulates.
// Nothing falls: a body moves only when a script moves it or a joint holds it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal abstract bool Intersect(Ray ray, out RaycastHit hit);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>A slab test in the box's local space; a ray that starts inside the box misses it.</summary>
        internal override bool Intersect(Ray ray, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 origin = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - center - origin;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z }, h = { size.x / 2, size.y / 2, size.z / 2 };
            if (Math.Abs(o[0]) < h[0] && Math.Abs(o[1]) < h[1] && Math.Abs(o[2]) < h[2]) return false;
            float near = 0, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far <= 0) return false;
            Vector3 point = transform.TransformPoint(origin + direction * near + center);
            hit = new RaycastHit { point = point, distance = Vector3.Distance(ray.origin, point), collider = this };
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public class ConfigurableJoint : Component
    {
        private Rigidbody body;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 connectedAnchor { get; set; }

        /// <summary>With autoConfigureConnectedAnchor, connecting puts the anchor at the joint's position in the body's space.</summary>
        public Rigidbody connectedBody
        {
            get => body;
            set
            {
                body = value;
                if (body != null && autoConfigureConnectedAnchor)
                {
                    connectedAnchor = body.transform.InverseTransformPoint(transform.position);
                }
            }
        }

        /// <summary>The joint step: the connected body is held so that its anchor sits on the joint.</summary>
        internal void Hold()
        {
            if (body != null)
            {
                body.transform.position = transform.position - body.transform.rotation * connectedAnchor;
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Component.all.OfType<Collider>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && collider.Intersect(ray, out RaycastHit hit) && hit.distance <= maxDistance)
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        /// <summary>Transforms apply at once here, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }
    }
}

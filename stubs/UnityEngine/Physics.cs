// Stand-in for Unity's physics: rigidbodies, sphere/box colliders, overlap tests and collision/trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's physics with a fixed step. The step integrates gravity, drag and velocity
    /// for each rigidbody, then tests pairs of live colliders, at least one of which has a
    /// rigidbody, for overlap. It sends enter and exit messages when contacts change.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public float drag;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        // The force acts over one fixed step.
        public void AddForce(Vector3 force) { velocity += force / mass * Time.fixedDeltaTime; }
    }

    public class Collider : Component
    {
        static int nextId;
        internal readonly int id = ++nextId;
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // World shape: centre c, and either radius r (sphere) or half extents h (axis-aligned box).
        internal virtual void Shape(out Vector3 c, out float r, out Vector3 h, out bool sphere)
        {
            c = transform.position; r = 0f; h = new Vector3(0, 0, 0); sphere = true;
        }

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void Shape(out Vector3 c, out float r, out Vector3 h, out bool sphere)
        {
            Vector3 s = AbsScale(transform);
            c = transform.TransformPoint(center);
            r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
            h = new Vector3(0, 0, 0); sphere = true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>
        /// Unity's box collider turns with its object, but this box stays axis-aligned and ignores
        /// rotation.
        /// </summary>
        internal override void Shape(out Vector3 c, out float r, out Vector3 h, out bool sphere)
        {
            Vector3 s = AbsScale(transform);
            c = transform.TransformPoint(center);
            h = new Vector3(size.x * s.x / 2, size.y * s.y / 2, size.z * s.z / 2);
            r = 0f; sphere = false;
        }
    }

    // Describes the other collider of a contact.
    public class Collision
    {
        public GameObject gameObject;
        public Transform transform;
        public Collider collider;
        public Rigidbody rigidbody;

        internal Collision(Collider other)
        {
            collider = other; gameObject = other.gameObject; transform = other.transform; rigidbody = other.attachedRigidbody;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        static (Collider, Collider) Key(Collider a, Collider b) { return a.id < b.id ? (a, b) : (b, a); }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        // Enabled colliders on active, live scene objects.
        static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (!c.destroyed && c.enabled) list.Add(c);
            return list;
        }

        static float Clamp(float v, float c, float h) { return Math.Max(c - h, Math.Min(c + h, v)); }

        static bool Overlap(Vector3 c1, float r1, Vector3 h1, bool s1, Vector3 c2, float r2, Vector3 h2, bool s2)
        {
            if (!s1 && !s2)
                return Math.Abs(c1.x - c2.x) <= h1.x + h2.x && Math.Abs(c1.y - c2.y) <= h1.y + h2.y
                    && Math.Abs(c1.z - c2.z) <= h1.z + h2.z;
            if (!s1) return Overlap(c2, r2, h2, s2, c1, r1, h1, s1);
            if (s2) return (c1 - c2).magnitude <= r1 + r2;
            // sphere 1 against box 2: nearest point of the box to the sphere's centre
            Vector3 p = new Vector3(Clamp(c1.x, c2.x, h2.x), Clamp(c1.y, c2.y, h2.y), Clamp(c1.z, c2.z, h2.z));
            return (c1 - p).magnitude <= r1;
        }

        static bool Overlap(Collider a, Collider b)
        {
            a.Shape(out Vector3 c1, out float r1, out Vector3 h1, out bool s1);
            b.Shape(out Vector3 c2, out float r2, out Vector3 h2, out bool s2);
            return Overlap(c1, r1, h1, s1, c2, r2, h2, s2);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider>();
            foreach (Collider c in Live())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                c.Shape(out Vector3 c2, out float r2, out Vector3 h2, out bool s2);
                if (Overlap(position, radius, new Vector3(0, 0, 0), true, c2, r2, h2, s2)) found.Add(c);
            }
            return found.ToArray();
        }

        // One fixed step: move the bodies, then send enter/exit messages for changed contacts.
        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (GameObject go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Rigidbody rb in go.GetComponents<Rigidbody>())
                {
                    if (rb.useGravity) rb.velocity += gravity * dt;
                    rb.velocity *= 1f / (1f + rb.drag * dt);
                    // Unity resolves contacts by pushing bodies apart, but here bodies move only
                    // by their velocity and pass through each other.
                    rb.transform.position += rb.velocity * dt;
                    float w = rb.angularVelocity.magnitude;
                    if (w > 0f) rb.transform.Rotate(rb.angularVelocity, w * dt * (float)(180.0 / Math.PI));
                }
            }

            List<Collider> live = Live();
            var now = new HashSet<(Collider, Collider)>();
            var events = new List<(string, Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
                    var key = Key(a, b);
                    if (ignored.Contains(key) || !Overlap(a, b)) continue;
                    now.Add(key);
                    if (!contacts.Contains(key))
                        events.Add((a.isTrigger || b.isTrigger ? "OnTriggerEnter" : "OnCollisionEnter", a, b));
                }
            var alive = new HashSet<Collider>(live);
            // Only trigger contacts get an exit message here, whereas Unity also sends
            // OnCollisionExit, and neither OnCollisionStay nor OnTriggerStay is ever sent.
            foreach (var (a, b) in contacts)
                if (!now.Contains((a, b)) && (a.isTrigger || b.isTrigger) && alive.Contains(a) && alive.Contains(b))
                    events.Add(("OnTriggerExit", a, b));
            contacts = now;

            foreach (var (m, a, b) in events)
            {
                if (m == "OnCollisionEnter")
                {
                    Engine.SendTo(a.gameObject, m, new Collision(b));
                    Engine.SendTo(b.gameObject, m, new Collision(a));
                }
                else
                {
                    Engine.SendTo(a.gameObject, m, b);
                    Engine.SendTo(b.gameObject, m, a);
                }
            }
        }
    }
}

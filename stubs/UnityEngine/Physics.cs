// Stand-in for Unity (UnityEngine): plain physics. Boxes and capsules by their world bounds, spheres by centre and
// radius; queries with layer masks and trigger rules; rigidbodies with gravity; trigger and collision messages each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

    public struct LayerMask
    {
        static readonly string[] Names = new string[32];
        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "LocalPlayer", "Water", "UI", "Enemy" };
            builtIn.CopyTo(Names, 0);
            Names[12] = "FirstTeam";
            Names[13] = "SecondTeam";
        }
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
        public static string LayerToName(int layer) => Names[layer] ?? "";
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool isTrigger;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        internal bool Live => this && _enabled && gameObject.activeInHierarchy;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal virtual bool IsSphere(out Vector3 centre, out float radius)
        {
            centre = default;
            radius = 0f;
            return false;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            if (IsSphere(out Vector3 c, out float r))
            {
                Vector3 d = position - c;
                return d.magnitude <= r ? position : c + d.normalized * r;
            }
            return bounds.ClosestPoint(position);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Physics.WorldBounds(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                IsSphere(out Vector3 c, out float r);
                return new Bounds(c, Vector3.one * (2f * r));
            }
        }
        internal override bool IsSphere(out Vector3 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(center);
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return Physics.WorldBounds(transform, center, size);
            }
        }
    }

    /// <summary>
    /// The shape is the box from center and size, a unit cube by default, and sharedMesh and convex
    /// are ignored; Unity builds the shape from the mesh.
    /// </summary>
    public class MeshCollider : BoxCollider
    {
        public bool convex;
        public Mesh sharedMesh;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        /// <summary>
        /// The value is only stored, and Simulate never turns a body by it; Unity's physics rotates
        /// a rigidbody by its angular velocity each step.
        /// </summary>
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Both move the transform at once here; in Unity, MovePosition and MoveRotation take
        /// effect during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        /// <summary>
        /// Velocity changes at once here, using the fixed step for Force and Acceleration; Unity
        /// applies added forces during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            velocity += mode switch
            {
                ForceMode.Force => force * (dt / mass),
                ForceMode.Acceleration => force * dt,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();
        static readonly bool[,] IgnoredLayers = new bool[32, 32];
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (GameObject go in GameObject.All.ToArray())
                if (go && go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (c.Live && (triggers || !c.isTrigger)) yield return c;
        }

        static bool Cast(Collider c, Ray ray, Vector3 halfExtents, out RaycastHit hit)
        {
            hit = default;
            float dist;
            if (halfExtents == Vector3.zero && c.IsSphere(out Vector3 centre, out float r))
            {
                Vector3 oc = ray.origin - centre;
                float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
                if (disc < 0f) return false;
                dist = -b - Mathf.Sqrt(disc);
                if (dist < 0f) return false;
            }
            else
            {
                Bounds bounds = c.bounds;
                bounds.extents += halfExtents;
                if (!bounds.IntersectRay(ray, out dist) || dist < 0f) return false;
            }
            Vector3 point = ray.GetPoint(dist);
            hit = new RaycastHit { collider = c, distance = dist, point = point, normal = Normal(c, point, ray.direction) };
            return true;
        }

        static Vector3 Normal(Collider c, Vector3 point, Vector3 dir)
        {
            if (c.IsSphere(out Vector3 centre, out _)) return (point - centre).normalized;
            Bounds b = c.bounds;
            Vector3 d = point - b.center, e = b.extents;
            float[] rel = { Mathf.Abs(d.x) - e.x, Mathf.Abs(d.y) - e.y, Mathf.Abs(d.z) - e.z };
            int axis = Array.IndexOf(rel, rel.Max());
            var n = Vector3.zero;
            n[axis] = Mathf.Sign(d[axis]);
            return n == Vector3.zero ? -dir : n;
        }

        static RaycastHit[] CastAll(Ray ray, Vector3 halfExtents, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q))
                if (Cast(c, ray, halfExtents, out RaycastHit hit) && hit.distance <= maxDistance) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = CastAll(ray, Vector3.zero, maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray, out _, maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => CastAll(ray, Vector3.zero, maxDistance, layerMask, q);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(CastAll(ray, Vector3.zero, maxDistance, layerMask, q), results);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(start, end - start), out _, Vector3.Distance(start, end), layerMask, q);

        /// <summary>
        /// The box is turned into the axis-aligned extents of the rotated box, and each collider's
        /// bounds are grown by those extents before a ray test, so orientation only widens the box;
        /// Unity sweeps the oriented box itself.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = CastAll(new Ray(center, direction), RotatedExtents(halfExtents, orientation), maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(new Ray(center, direction), RotatedExtents(halfExtents, orientation), maxDistance, layerMask, q), results);

        static Vector3 RotatedExtents(Vector3 e, Quaternion q)
        {
            Vector3 x = q * new Vector3(e.x, 0f, 0f), y = q * new Vector3(0f, e.y, 0f), z = q * new Vector3(0f, 0f, e.z);
            return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, q).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(OverlapSphere(position, radius, layerMask, q), results);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, 2f * RotatedExtents(halfExtents, orientation == default ? Quaternion.identity : orientation));
            return Colliders(layerMask, q).Where(c => box.Intersects(c.bounds)).ToArray();
        }
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default,
            int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapBox(center, halfExtents, orientation, layerMask, q), results);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { Ignored.Add((a, b)); Ignored.Add((b, a)); }
            else { Ignored.Remove((a, b)); Ignored.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider a, Collider b) => Ignored.Contains((a, b));
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) => IgnoredLayers[a, b] = IgnoredLayers[b, a] = ignore;
        public static bool GetIgnoreLayerCollision(int a, int b) => IgnoredLayers[a, b];

        static bool Touch(Collider a, Collider b)
        {
            if (a.IsSphere(out Vector3 ca, out float ra) && b.IsSphere(out Vector3 cb, out float rb)) return (ca - cb).magnitude <= ra + rb;
            if (a.IsSphere(out ca, out ra)) return (b.ClosestPoint(ca) - ca).sqrMagnitude <= ra * ra;
            if (b.IsSphere(out cb, out rb)) return (a.ClosestPoint(cb) - cb).sqrMagnitude <= rb * rb;
            return a.bounds.Intersects(b.bounds);
        }

        /// <summary>One fixed step: moves the free rigidbodies, then sends trigger and collision enter, stay and exit.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in UnityEngine.Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.transform.position += rb.velocity * dt;
            }
            Collider[] all = Colliders(AllLayers, QueryTriggerInteraction.Collide).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            for (int j = i + 1; j < all.Length; j++)
            {
                Collider a = all[i], b = all[j];
                Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                if (ra == null && rb == null || ra != null && ra == rb || Ignored.Contains((a, b)) || IgnoredLayers[a.gameObject.layer, b.gameObject.layer]) continue;
                bool trigger = a.isTrigger || b.isTrigger;
                if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                if (Touch(a, b)) now.Add((a, b));
            }
            foreach (var pair in now) Contact(pair, _touching.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in _touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToArray()) Contact(pair, "Exit");
            _touching = now;
        }

        static void Contact((Collider a, Collider b) pair, string phase)
        {
            bool trigger = pair.a.isTrigger || pair.b.isTrigger;
            Message(pair.a, pair.b, trigger, phase);
            Message(pair.b, pair.a, trigger, phase);
        }

        static void Message(Collider self, Collider other, bool trigger, string phase)
        {
            if (!self) return;
            object arg = other;
            if (!trigger)
            {
                // Each collision here carries one contact, the point on the other collider nearest
                // this collider's bounds centre; Unity reports where the shapes actually meet,
                // often at several points.
                Vector3 point = other.ClosestPoint(self.bounds.center);
                Vector3 va = self.attachedRigidbody ? self.attachedRigidbody.velocity : Vector3.zero, vb = other.attachedRigidbody ? other.attachedRigidbody.velocity : Vector3.zero;
                arg = new Collision
                {
                    collider = other, relativeVelocity = vb - va,
                    contacts = new[] { new ContactPoint { point = point, normal = (self.bounds.center - point).normalized, thisCollider = self, otherCollider = other } },
                };
            }
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            var receivers = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body && body.gameObject != self.gameObject) receivers.Add(body.gameObject);
            // Only enabled MonoBehaviours get the message here; Unity also sends trigger and
            // collision messages to disabled MonoBehaviours.
            foreach (GameObject go in receivers)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && go.activeInHierarchy) EngineLoop.Send(c, name, arg);
        }
    }
}

// Stand-in for the Unity engine: a simple 2D physics step (bodies move by velocity, gravity and drag;
// box and circle colliders overlap; triggers and collisions are reported by name; contacts bounce)
// and plain 3D colliders used for mouse picking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        internal Vector2 force;
        internal bool sleeping;
        Vector2 v;
        public Vector2 velocity { get { return v; } set { v = value; if (value != Vector2.zero) sleeping = false; } }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        internal float angularDrag = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public Vector2 position { get { return transform.position; } set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); } }
        public void AddForce(Vector2 f) { AddForce(f, ForceMode2D.Force); }
        public void AddForce(Vector2 f, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) v += f / Math.Max(mass, 1e-4f); else force += f;
            sleeping = false;
        }
        /// <summary>
        /// The body jumps to the point at once, while Unity moves it there during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector2 p) { position = p; }
        public void Sleep() { sleeping = true; v = Vector2.zero; angularVelocity = 0; }
        public void WakeUp() { sleeping = false; }
        internal override void OnAdded() { Physics2D.bodies.Add(this); }
        internal override void OnRemoved() { Physics2D.bodies.Remove(this); }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        PhysicsMaterial2D mat;
        // A placeholder's collider stands for the asset's, which had a material.
        public PhysicsMaterial2D sharedMaterial { get { return mat == null && gameObject.placeholder ? mat = new PhysicsMaterial2D(name) : mat; } set { mat = value; } }
        public Vector2 center { get; set; }
        internal Rigidbody2D attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }
        internal override void OnAdded() { Physics2D.colliders.Add(this); }
        internal override void OnRemoved() { Physics2D.colliders.Remove(this); Physics2D.Forget(this); }
        internal Vector2 WorldCenter { get { return transform.TransformPoint(center); } }
        internal virtual Vector2[] Corners() { return null; }
        internal virtual float Radius() { return 0; }
        public Bounds bounds
        {
            get
            {
                var cs = Corners();
                if (cs == null) { var r = Radius(); return new Bounds(WorldCenter, new Vector3(2 * r, 2 * r, 0)); }
                var b = new Bounds(cs[0], Vector3.zero);
                foreach (var c in cs) b.Encapsulate(c);
                return b;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2[] Corners()
        {
            float x = size.x / 2, y = size.y / 2;
            return new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }
                .Select(p => (Vector2)transform.TransformPoint(center + p)).ToArray();
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override float Radius() { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
    }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
        public Collider2D collider;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject { get { return collider?.gameObject; } }
        public Transform transform { get { return collider?.transform; } }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point, normal;
        public float distance, fraction;
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider?.transform; } }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }

    public static class Physics2D
    {
        internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static List<Collider2D> colliders = new List<Collider2D>();
        static readonly Dictionary<long, bool> contacts = new Dictionary<long, bool>(); // pair -> isTrigger
        const float Skin = 0.01f, RestSpeed = 0.01f, BounceSpeed = 1f;
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        const int DefaultRaycastLayers = ~4; // all but Ignore Raycast
        static long Key(Object a, Object b) { int x = Math.Min(a.id, b.id), y = Math.Max(a.id, b.id); return ((long)x << 32) | (uint)y; }
        internal static void Clear() { bodies.Clear(); colliders.Clear(); contacts.Clear(); }
        internal static void Forget(Collider2D c) { foreach (var k in contacts.Keys.Where(k => (int)(k >> 32) == c.id || (int)(uint)k == c.id).ToArray()) contacts.Remove(k); }

        static bool Live(Collider2D c) { return c && c.enabled && c.gameObject.activeInHierarchy; }
        static bool Moving(Rigidbody2D b) { return b && !b.isKinematic && b.gameObject.activeInHierarchy; }

        internal static void Step(float dt)
        {
            foreach (var b in bodies.ToArray())
            {
                if (b && b.isKinematic && b.gameObject.activeInHierarchy)
                {
                    // Kinematic bodies move by their velocity alone.
                    b.position += b.velocity * dt;
                    b.rotation += b.angularVelocity * dt;
                }
                if (!Moving(b) || b.sleeping) { if (b) b.force = Vector2.zero; continue; }
                var v = b.velocity + (gravity * b.gravityScale + b.force / Math.Max(b.mass, 1e-4f)) * dt;
                v *= 1f / (1f + b.drag * dt);
                if (v.sqrMagnitude < RestSpeed * RestSpeed && (b.gravityScale == 0 || gravity == Vector2.zero) && b.force == Vector2.zero) v = Vector2.zero;
                b.force = Vector2.zero;
                b.velocity = v;
                b.position += v * dt;
                if (b.angularVelocity != 0)
                {
                    b.angularVelocity *= 1f / (1f + b.angularDrag * dt);
                    b.rotation += b.angularVelocity * dt;
                }
            }
            var live = colliders.Where(Live).Select(ShapeOf).ToArray();
            var now = new Dictionary<long, bool>();
            var events = new List<Action>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider2D a = live[i].c, b = live[j].c;
                    Rigidbody2D ra = live[i].rb, rb = live[j].rb;
                    if (ra == null && rb == null || ra != null && ra == rb) continue;
                    var hit = Overlap(live[i], live[j]);
                    if (hit == null) continue;
                    long key = Key(a, b);
                    bool trigger = a.isTrigger || b.isTrigger, known = contacts.ContainsKey(key);
                    if (!trigger && !Moving(ra) && !Moving(rb)) continue; // kinematic and static bodies don't collide
                    now[key] = trigger;
                    if (trigger)
                    {
                        var msg = known ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                        events.Add(() => { Send(a, msg, b); Send(b, msg, a); });
                        continue;
                    }
                    var n = hit.Value.normal; // from b towards a
                    Resolve(ra, rb, a, b, n, hit.Value.depth);
                    if (!known)
                    {
                        var pt = hit.Value.point;
                        var ca = new Collision2D { collider = b, rigidbody = rb, contacts = new[] { new ContactPoint2D { point = pt, normal = n, collider = b } } };
                        var cb = new Collision2D { collider = a, rigidbody = ra, contacts = new[] { new ContactPoint2D { point = pt, normal = -n, collider = a } } };
                        events.Add(() => { Send(a, "OnCollisionEnter2D", ca); Send(b, "OnCollisionEnter2D", cb); });
                    }
                    else
                    {
                        // Stay collisions carry no contact points here, so contacts is null,
                        // whereas Unity fills them on every stay message.
                        var ca = new Collision2D { collider = b, rigidbody = rb };
                        var cb = new Collision2D { collider = a, rigidbody = ra };
                        events.Add(() => { Send(a, "OnCollisionStay2D", ca); Send(b, "OnCollisionStay2D", cb); });
                    }
                }
            foreach (var p in contacts.Where(p => !now.ContainsKey(p.Key)).ToArray())
            {
                Collider2D a = Find((int)(p.Key >> 32)), b = Find((int)(uint)p.Key);
                if (a == null || b == null) continue;
                if (p.Value) events.Add(() => { Send(a, "OnTriggerExit2D", b); Send(b, "OnTriggerExit2D", a); });
                else events.Add(() => { Send(a, "OnCollisionExit2D", new Collision2D { collider = b, rigidbody = b.attachedRigidbody }); Send(b, "OnCollisionExit2D", new Collision2D { collider = a, rigidbody = a.attachedRigidbody }); });
            }
            contacts.Clear();
            foreach (var p in now) contacts[p.Key] = p.Value;
            foreach (var e in events) e();
        }

        static Collider2D Find(int id) { return colliders.FirstOrDefault(c => c.id == id); }

        // Messages go to the collider's object and, when the body sits on a parent, to the body's object too.
        static void Send(Collider2D c, string msg, object arg)
        {
            if (!c) return;
            Engine.Send(c.gameObject, msg, arg);
            var rb = c.attachedRigidbody;
            if (rb && rb.gameObject != c.gameObject) Engine.Send(rb.gameObject, msg, arg);
        }

        static void Resolve(Rigidbody2D ra, Rigidbody2D rb, Collider2D a, Collider2D b, Vector2 n, float depth)
        {
            bool ma = Moving(ra), mb = Moving(rb);
            if (!ma && !mb) return;
            // Only bounciness is read from the materials; friction never acts here, unlike Unity,
            // and contacts never give a body any spin.
            float e = Math.Max(a.sharedMaterial ? a.sharedMaterial.bounciness : 0, b.sharedMaterial ? b.sharedMaterial.bounciness : 0);
            float wa = ma ? 1 / Math.Max(ra.mass, 1e-4f) : 0, wb = mb ? 1 / Math.Max(rb.mass, 1e-4f) : 0, w = wa + wb;
            float push = Math.Max(0, depth - Skin / 2);
            if (ma) ra.position += n * (push * wa / w);
            if (mb) rb.position -= n * (push * wb / w);
            var rel = (ma ? ra.velocity : Vector2.zero) - (mb ? rb.velocity : Vector2.zero);
            float vn = Vector2.Dot(rel, n);
            if (vn >= 0) return;
            if (-vn < BounceSpeed) e = 0;
            float j = -(1 + e) * vn / w;
            if (ma) { ra.velocity += n * (j * wa); if (ra.velocity.sqrMagnitude < RestSpeed * RestSpeed) ra.velocity = Vector2.zero; }
            if (mb) { rb.velocity -= n * (j * wb); if (rb.velocity.sqrMagnitude < RestSpeed * RestSpeed) rb.velocity = Vector2.zero; }
        }

        internal struct Hit { public Vector2 normal, point; public float depth; }

        // A collider's world shape, taken once per step: a polygon, or a circle when poly is null.
        internal class Shape { public Collider2D c; public Rigidbody2D rb; public Vector2[] poly; public Vector2 center, min, max; public float r; }
        static Shape ShapeOf(Collider2D c)
        {
            var s = new Shape { c = c, rb = c.attachedRigidbody, poly = c.Corners(), center = c.WorldCenter, r = c.Radius() };
            if (s.poly == null) { s.min = s.center - Vector2.one * s.r; s.max = s.center + Vector2.one * s.r; }
            else { s.min = s.max = s.poly[0]; foreach (var p in s.poly) { s.min = Vector3.Min(s.min, p); s.max = Vector3.Max(s.max, p); } }
            return s;
        }

        // Overlap within a small skin; the normal points from b towards a.
        static Hit? Overlap(Shape a, Shape b)
        {
            if (a.min.x > b.max.x + Skin || b.min.x > a.max.x + Skin || a.min.y > b.max.y + Skin || b.min.y > a.max.y + Skin) return null;
            if (a.poly == null && b.poly == null)
            {
                Vector2 d = a.center - b.center;
                float r = a.r + b.r, m = d.magnitude;
                if (m > r + Skin) return null;
                var n = m > 1e-6f ? d / m : Vector2.up;
                return new Hit { normal = n, depth = r - m, point = b.center + n * b.r };
            }
            if (a.poly == null) return CirclePoly(a.center, a.r, b.poly);
            if (b.poly == null) { var h = CirclePoly(b.center, b.r, a.poly); if (h == null) return null; var x = h.Value; x.normal = -x.normal; return x; }
            return PolyPoly(a.poly, b.poly);
        }

        static Hit? CirclePoly(Vector2 c, float r, Vector2[] poly)
        {
            bool inside = Inside(poly, c);
            float best = float.MaxValue; Vector2 bp = c;
            for (int i = 0; i < poly.Length; i++)
            {
                var q = Closest(poly[i], poly[(i + 1) % poly.Length], c);
                var d = (c - q).sqrMagnitude;
                if (d < best) { best = d; bp = q; }
            }
            float dist = (float)Math.Sqrt(best);
            if (!inside && dist > r + Skin) return null;
            var n = dist > 1e-6f ? (c - bp) / dist : Vector2.up;
            if (inside) n = -n;
            return new Hit { normal = n, depth = inside ? r + dist : r - dist, point = bp };
        }

        static Hit? PolyPoly(Vector2[] a, Vector2[] b)
        {
            float best = float.MaxValue; Vector2 bn = Vector2.up;
            foreach (var poly in new[] { a, b })
                for (int i = 0; i < poly.Length; i++)
                {
                    var edge = poly[(i + 1) % poly.Length] - poly[i];
                    var ax = new Vector2(-edge.y, edge.x).normalized;
                    if (ax == Vector2.zero) continue;
                    float amin = a.Min(p => Vector2.Dot(p, ax)), amax = a.Max(p => Vector2.Dot(p, ax));
                    float bmin = b.Min(p => Vector2.Dot(p, ax)), bmax = b.Max(p => Vector2.Dot(p, ax));
                    float o = Math.Min(amax, bmax) - Math.Max(amin, bmin);
                    if (o < -Skin) return null;
                    if (o < best) { best = o; bn = amin + amax > bmin + bmax ? ax : -ax; }
                }
            var ca = Centroid(a); var cb = Centroid(b);
            return new Hit { normal = bn, depth = best, point = (ca + cb) / 2 };
        }

        static Vector2 Centroid(Vector2[] p) { var s = Vector2.zero; foreach (var v in p) s += v; return s / p.Length; }
        static Vector2 Closest(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a; float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
        }
        static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool r = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) r = !r;
            return r;
        }
        internal static bool Contains(Collider2D c, Vector2 p)
        {
            var cs = c.Corners();
            return cs == null ? (p - c.WorldCenter).sqrMagnitude <= c.Radius() * c.Radius() : Inside(cs, p);
        }

        static IEnumerable<Collider2D> Query(int mask)
        {
            return colliders.Where(c => Live(c) && (mask & (1 << c.gameObject.layer)) != 0);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end) { return Linecast(start, end, DefaultRaycastLayers); }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var d = end - start;
            return Raycast(start, d.normalized, d.magnitude, layerMask);
        }
        internal static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }
        internal static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var s in Query(layerMask).Select(ShapeOf))
            {
                float t = float.PositiveInfinity; Vector2 n = -d;
                if (s.poly == null)
                {
                    // |o + t·d - c|² = r²
                    var oc = origin - s.center; float b = Vector2.Dot(oc, d), c = oc.sqrMagnitude - s.r * s.r, disc = b * b - c;
                    if (c <= 0) t = 0;
                    else if (disc >= 0 && -b - (float)Math.Sqrt(disc) >= 0) { t = -b - (float)Math.Sqrt(disc); n = (origin + d * t - s.center).normalized; }
                }
                else if (Inside(s.poly, origin)) t = 0;
                else
                    for (int i = 0; i < s.poly.Length; i++)
                    {
                        Vector2 p = s.poly[i], e = s.poly[(i + 1) % s.poly.Length] - p;
                        float den = d.x * e.y - d.y * e.x;
                        if (Math.Abs(den) < 1e-9f) continue;
                        Vector2 w = p - origin;
                        float ti = (w.x * e.y - w.y * e.x) / den, u = (w.x * d.y - w.y * d.x) / den;
                        if (ti >= 0 && u >= 0 && u <= 1 && ti < t) { t = ti; n = new Vector2(-e.y, e.x).normalized; if (Vector2.Dot(n, d) > 0) n = -n; }
                    }
                if (t <= distance) hits.Add(new RaycastHit2D { collider = s.c, point = origin + d * t, distance = t, fraction = float.IsInfinity(distance) || distance == 0 ? 0 : t / distance, normal = n });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        internal static Collider2D[] OverlapPointAll(Vector2 p, int layerMask) { return Query(layerMask).Where(c => Contains(c, p)).ToArray(); }
    }

    // 3D colliders are kept for mouse picking (a box seen from the camera) and their enabled flag.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual Vector3 Extents { get { return new Vector3(0.5f, 0.5f, 0.5f); } }
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        public Bounds bounds
        {
            // Rotation is ignored: the box is scaled and moved but never turned, while Unity's
            // bounds enclose the rotated collider.
            get { var s = transform.lossyScale; var e = Extents; return new Bounds(transform.TransformPoint(LocalCenter), 2 * new Vector3(Math.Abs(e.x * s.x), Math.Abs(e.y * s.y), Math.Abs(e.z * s.z))); }
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Vector3 Extents { get { return size * 0.5f; } }
        internal override Vector3 LocalCenter { get { return center; } }
    }
    internal struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider?.transform; } }
    }
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        internal static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
        {
            hit = RaycastAll(ray, distance, layerMask).FirstOrDefault();
            return hit.collider != null;
        }
        internal static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            var res = new List<RaycastHit>();
            foreach (var go in Engine.objects.ToArray())
                foreach (var c in go.components.OfType<Collider>())
                {
                    if (!c.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                    // The hit normal is just the reversed ray direction, not the surface normal
                    // Unity reports.
                    if (Slab(ray, c.bounds, out float t) && t <= distance) res.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t), normal = -ray.direction });
                }
            return res.OrderBy(h => h.distance).ToArray();
        }
        static bool Slab(Ray r, Bounds b, out float t)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(r.direction[i]) < 1e-8f) { if (r.origin[i] < b.min[i] || r.origin[i] > b.max[i]) { t = 0; return false; } continue; }
                float t1 = (b.min[i] - r.origin[i]) / r.direction[i], t2 = (b.max[i] - r.origin[i]) / r.direction[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            t = Math.Max(tmin, 0);
            return tmax >= Math.Max(tmin, 0);
        }
    }
}

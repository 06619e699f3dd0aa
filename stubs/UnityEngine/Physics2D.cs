// Stand-in for the Unity engine: Physics2D settings, queries and the plain fixed-step simulation with its contact messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        const float ContactMargin = 0.01f;     // colliders this close touch (collision messages)
        const float OneWayTolerance = 0.05f;   // a body this far below a one-way top, not rising, still lands on it
        const float VelocityThreshold = 1f;    // approach speed below which bounciness is ignored (as Box2D)
        const int Iterations = 4;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        static readonly int[] s_LayerIgnore = new int[32];
        static readonly HashSet<PairKey> s_Ignored = new HashSet<PairKey>();
        static Dictionary<PairKey, Pair> s_Contacts = new Dictionary<PairKey, Pair>();

        internal static void ResetState()
        {
            gravity = new Vector2(0f, -9.81f);
            Array.Clear(s_LayerIgnore, 0, 32);
            s_Ignored.Clear();
            s_Contacts = new Dictionary<PairKey, Pair>();
        }

        // ================= settings: ignored pairs and layers =================
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) throw new ArgumentNullException(collider1 is null ? nameof(collider1) : nameof(collider2));
            var k = PairKey.Of(collider1, collider2, false);
            if (ignore) s_Ignored.Add(k); else s_Ignored.Remove(k);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if ((uint)layer1 > 31 || (uint)layer2 > 31) throw new ArgumentOutOfRangeException(nameof(layer1), "Layers must be 0..31.");
            if (ignore) { s_LayerIgnore[layer1] |= 1 << layer2; s_LayerIgnore[layer2] |= 1 << layer1; }
            else { s_LayerIgnore[layer1] &= ~(1 << layer2); s_LayerIgnore[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if ((uint)layer1 > 31 || (uint)layer2 > 31) throw new ArgumentOutOfRangeException(nameof(layer1), "Layers must be 0..31.");
            return (s_LayerIgnore[layer1] & (1 << layer2)) != 0;
        }

        static bool CanCollide(Collider2D a, int la, Collider2D b, int lb) =>
            (s_LayerIgnore[la] & (1 << lb)) == 0 && (s_Ignored.Count == 0 || !s_Ignored.Contains(PairKey.Of(a, b, false)));

        // ================= queries =================
        /// <summary>Enabled colliders of active objects in the mask, triggers included; callers
        /// then leave out those of bodies that are not simulated (InSim).</summary>
        static IEnumerable<Collider2D> QueryColliders(int layerMask)
        {
            foreach (var c in Engine.Live<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                yield return c;
            }
        }
        static bool InSim(Collider2D c) { var rb = c.attachedRigidbody; return rb == null || rb.simulated; }

        static IEnumerable<RaycastHit2D> RayHits(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float len = direction.magnitude;
            if (len < 1e-8f || float.IsNaN(distance)) yield break;
            if (distance < 0f) distance = float.PositiveInfinity;
            Vector2 u = direction / len;
            foreach (var c in QueryColliders(layerMask))
            {
                if (!PhysGeo.Raycast(c.GetShape(), origin, u, distance, true, out float t, out Vector2 n) || !InSim(c)) continue;
                yield return new RaycastHit2D
                {
                    collider = c, point = origin + u * t, normal = n, distance = t,
                };
            }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            foreach (var h in RayHits(origin, direction, distance, layerMask))
                if (best.collider is null || h.distance < best.distance) best = h;
            return best;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var l = new List<RaycastHit2D>(RayHits(origin, direction, distance, layerMask));
            l.Sort((x, y) => x.distance.CompareTo(y.distance));
            return l.ToArray();
        }

        internal static IEnumerable<Collider2D> Overlaps(PhysShape q, int layerMask)
        {
            foreach (var c in QueryColliders(layerMask))
                if (PhysGeo.Collide(q, c.GetShape(), Vector2.zero).sep <= PhysGeo.QueryTol && InSim(c)) yield return c;
        }
        static Collider2D First(PhysShape q, int layerMask) { foreach (var c in Overlaps(q, layerMask)) return c; return null; }
        static PhysShape QBox(Vector2 point, Vector2 size) => PhysShape.Box(point, new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f);

        /// <summary>The angle is ignored (axis-aligned box).</summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => First(QBox(point, size), layerMask);
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => First(PhysShape.Circle(point, radius), layerMask);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => First(PhysShape.Circle(point, 0f), layerMask);

        /// <summary>True when the collider touched (collision or trigger) a collider of those layers in the last step.</summary>
        public static bool IsTouchingLayers(Collider2D collider, int layerMask = AllLayers) => Touching(collider, null, layerMask);

        internal static bool Touching(Collider2D c, Collider2D other, int layerMask)
        {
            if (!Usable(c) || (!(other is null) && !Usable(other))) return false;
            foreach (var p in s_Contacts.Values)
            {
                Collider2D o = ReferenceEquals(p.a.c, c) ? p.b.c : ReferenceEquals(p.b.c, c) ? p.a.c : null;
                if (o is null || (!(other is null) && !ReferenceEquals(o, other)) || !Usable(o)) continue;
                if ((layerMask & (1 << o.gameObject.layer)) != 0) return true;
            }
            return false;
        }
        static bool Usable(Collider2D c) => c != null && c.isActiveAndEnabled;

        // ================= the step =================
        sealed class Ent
        {
            public Collider2D c; public Rigidbody2D rb; public GameObject go, bodyGo;
            public PhysShape s; public bool trig; public int layer, idx; public RigidbodyType2D kind;
            public PlatformEffector2D oneWay; public float friction, bounce; public int mark;
            public PhysShape Cur => rb is null ? s : s.Moved(rb.m_Push);
            public Vector2 Disp => rb is null ? Vector2.zero : rb.m_Disp + rb.m_Push;
            public Vector2 Vel => rb is null ? Vector2.zero : rb.ContactVelocity;
            public Vector2 PreVel => rb is null || kind == RigidbodyType2D.Static ? Vector2.zero : rb.m_PreVel;
            public float InvMass => rb is null ? 0f : rb.InvMass;
        }

        /// <summary>Broad phase: colliders that do not move while contacts are solved (all but those of Dynamic bodies)
        /// bucketed by x; Dynamic ones (and very wide ones) are always candidates.</summary>
        sealed class Grid
        {
            const float Cell = 4f;
            readonly Dictionary<int, List<Ent>> cells = new Dictionary<int, List<Ent>>();
            readonly List<Ent> always = new List<Ent>();
            int stamp;
            static int Col(float x) => (int)Math.Floor(x / Cell);

            public Grid(List<Ent> ents)
            {
                foreach (var e in ents)
                {
                    int lo = Col(e.s.min.x - ContactMargin), hi = Col(e.s.max.x + ContactMargin);
                    if (e.kind == RigidbodyType2D.Dynamic || hi - lo > 256) { always.Add(e); continue; }
                    for (int i = lo; i <= hi; i++)
                    {
                        if (!cells.TryGetValue(i, out var l)) cells[i] = l = new List<Ent>();
                        l.Add(e);
                    }
                }
            }

            public IEnumerable<Ent> Near(Ent b)
            {
                int st = ++stamp;
                foreach (var e in always) yield return e;
                var s = b.Cur;
                for (int i = Col(s.min.x - ContactMargin), hi = Col(s.max.x + ContactMargin); i <= hi; i++)
                    if (cells.TryGetValue(i, out var l))
                        foreach (var e in l) if (e.mark != st) { e.mark = st; yield return e; }
            }
        }

        sealed class Pair
        {
            public Ent a, b; public bool trig; public PhysGeo.Contact m; public float normalImpulse, tangentImpulse;
        }

        readonly struct PairKey : IEquatable<PairKey>
        {
            readonly Collider2D a, b; readonly bool trig;
            PairKey(Collider2D a, Collider2D b, bool trig) { this.a = a; this.b = b; this.trig = trig; }
            public static PairKey Of(Collider2D x, Collider2D y, bool trig) =>
                x.GetInstanceID() <= y.GetInstanceID() ? new PairKey(x, y, trig) : new PairKey(y, x, trig);
            public bool First(Collider2D c) => ReferenceEquals(a, c);
            public bool Equals(PairKey o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) && trig == o.trig;
            public override bool Equals(object o) => o is PairKey k && Equals(k);
            public override int GetHashCode() => (RuntimeHelpers.GetHashCode(a) * 397) ^ RuntimeHelpers.GetHashCode(b) ^ (trig ? 1 : 0);
        }

        /// <summary>One fixed step: integrate bodies, apply joints, push dynamic bodies out of solid colliders, then
        /// send the collision and trigger messages (Exit first, then Enter and Stay).</summary>
        public static bool Simulate(float step)
        {
            if (step <= 0f) return false;
            var bodies = new List<Rigidbody2D>();
            foreach (var rb in Engine.Live<Rigidbody2D>()) if (rb.simulated) { bodies.Add(rb); rb.Integrate(step, gravity); }

            var joints = new List<Joint2D>();
            foreach (var j in Engine.Live<Joint2D>()) if (j.enabled) { joints.Add(j); j.Apply(step); }
            foreach (var rb in bodies)
            {
                rb.m_Disp = rb.position - rb.m_StartPos;
                if (rb.Dynamic) rb.m_PreVel = rb.velocity;
            }

            var ents = Snapshot();
            var grid = new Grid(ents);
            var impulses = new Dictionary<PairKey, Vector2>();
            for (int it = 0; it < Iterations; it++)
            {
                bool moved = false;
                foreach (var b in ents)
                {
                    if (b.trig || b.kind != RigidbodyType2D.Dynamic) continue;
                    foreach (var a in grid.Near(b))
                    {
                        if (a == b || a.trig || (a.kind == RigidbodyType2D.Dynamic && a.idx < b.idx)) continue;
                        if (!Solid(a, b, joints, 0f, out var m)) continue;
                        if (m.sep < 0f) moved |= Resolve(a, b, m, impulses);
                    }
                }
                if (!moved) break;
            }
            foreach (var rb in bodies)
                if (rb.m_Push.x != 0f || rb.m_Push.y != 0f) rb.position = rb.position + rb.m_Push;

            // contacts and triggers after the move
            var now = new Dictionary<PairKey, Pair>();
            foreach (var x in ents)
            {
                if (x.kind == RigidbodyType2D.Static) continue;
                foreach (var y in grid.Near(x))
                {
                    if (x == y || (y.kind != RigidbodyType2D.Static && y.idx < x.idx)) continue;
                    bool trig = x.trig || y.trig;
                    var key = PairKey.Of(x.c, y.c, trig);
                    Ent a = key.First(x.c) ? x : y, b = a == x ? y : x;
                    PhysGeo.Contact m;
                    if (trig)
                    {
                        if (SameBody(a, b) || !Near(a.Cur, b.Cur, PhysGeo.QueryTol) || !CanCollide(a.c, a.layer, b.c, b.layer)) continue;
                        m = PhysGeo.Collide(a.Cur, b.Cur, b.Disp - a.Disp);
                        if (m.sep > PhysGeo.QueryTol) continue;
                    }
                    else
                    {
                        if (x.kind != RigidbodyType2D.Dynamic && y.kind != RigidbodyType2D.Dynamic) continue;
                        if (!Solid(a, b, joints, ContactMargin, out m) || m.sep > ContactMargin) continue;
                    }
                    var p = new Pair { a = a, b = b, trig = trig, m = m };
                    if (!trig)
                    {
                        float w = a.InvMass + b.InvMass, vn = Vector2.Dot(b.PreVel - a.PreVel, m.n);
                        if (impulses.TryGetValue(key, out var imp)) { p.normalImpulse = imp.x; p.tangentImpulse = Math.Abs(imp.y); }
                        else if (vn < 0f && w > 0f) p.normalImpulse = -vn / w;
                    }
                    now[key] = p;
                }
            }

            var old = s_Contacts;
            s_Contacts = now;
            foreach (var kv in old) if (!now.ContainsKey(kv.Key)) Send(kv.Value, "Exit");
            foreach (var kv in now) Send(kv.Value, old.ContainsKey(kv.Key) ? "Stay" : "Enter");
            return true;
        }

        static List<Ent> Snapshot()
        {
            var ents = new List<Ent>();
            foreach (var c in Engine.Live<Collider2D>())
            {
                if (!c.enabled) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                var mat = c.sharedMaterial;
                var e = new Ent
                {
                    c = c, rb = rb, go = c.gameObject, bodyGo = rb?.gameObject, s = c.GetShape(), trig = c.isTrigger,
                    layer = c.gameObject.layer, idx = ents.Count, kind = rb is null ? RigidbodyType2D.Static : rb.bodyType,
                    friction = mat != null ? mat.friction : 0.4f, bounce = mat != null ? mat.bounciness : 0f,
                };
                if (c.usedByEffector)
                {
                    var pe = c.GetComponent<PlatformEffector2D>();
                    if (pe != null && pe.enabled && pe.useOneWay) e.oneWay = pe;
                }
                ents.Add(e);
            }
            return ents;
        }

        static bool SameBody(Ent a, Ent b) => !(a.rb is null) && ReferenceEquals(a.rb, b.rb);

        static bool Near(in PhysShape a, in PhysShape b, float margin) =>
            Math.Abs(a.c.x - b.c.x) <= a.h.x + b.h.x + margin && Math.Abs(a.c.y - b.c.y) <= a.h.y + b.h.y + margin;

        /// <summary>Whether two solid colliders may collide this step, and their contact (normal from a toward b).</summary>
        static bool Solid(Ent a, Ent b, List<Joint2D> joints, float margin, out PhysGeo.Contact m)
        {
            m = default;
            if (SameBody(a, b)) return false;
            PhysShape sa = a.Cur, sb = b.Cur;
            if (!Near(sa, sb, margin) || !CanCollide(a.c, a.layer, b.c, b.layer)) return false;
            if (!(a.rb is null) && !(b.rb is null))
                foreach (var j in joints)
                {
                    if (j.enableCollision) continue;
                    var jb = j.GetComponent<Rigidbody2D>();
                    if ((ReferenceEquals(jb, a.rb) && ReferenceEquals(j.connectedBody, b.rb)) ||
                        (ReferenceEquals(jb, b.rb) && ReferenceEquals(j.connectedBody, a.rb))) return false;
                }
            if (a.oneWay != null && !OneWayBlocks(a, b)) return false;
            if (b.oneWay != null && !OneWayBlocks(b, a)) return false;
            m = PhysGeo.Collide(sa, sb, b.Disp - a.Disp);
            return true;
        }

        /// <summary>A one-way platform holds a collider that was on or above its top at the start of the step, or
        /// slightly below it while not rising.</summary>
        static bool OneWayBlocks(Ent plat, Ent o)
        {
            float gap = (o.Cur.min.y - o.Disp.y) - (plat.Cur.max.y - plat.Disp.y);
            return gap >= -0.001f || (gap >= -OneWayTolerance && o.PreVel.y - plat.PreVel.y <= 0.01f);
        }

        /// <summary>Pushes b (and a, when dynamic) apart along n and removes the approach speed, with bounce and
        /// Coulomb friction.</summary>
        static bool Resolve(Ent a, Ent b, PhysGeo.Contact m, Dictionary<PairKey, Vector2> impulses)
        {
            float ia = a.InvMass, ib = b.InvMass, w = ia + ib;
            if (w <= 0f) return false;
            Vector2 n = m.n; float depth = -m.sep;
            b.rb.AddPush(n * (depth * ib / w));
            if (ia > 0f) a.rb.AddPush(n * (-depth * ia / w));
            Vector2 va = a.Vel, vb = b.Vel;
            float vn = Vector2.Dot(vb - va, n);
            if (vn < 0f)
            {
                float e = -vn >= VelocityThreshold ? Math.Max(a.bounce, b.bounce) : 0f;
                float jn = -(1f + e) * vn / w;
                Vector2 t = new Vector2(-n.y, n.x);
                float mu = (float)Math.Sqrt(Math.Max(a.friction, 0f) * Math.Max(b.friction, 0f));
                float jt = Math.Clamp(-Vector2.Dot(vb - va, t) / w, -mu * jn, mu * jn);
                Vector2 P = n * jn + t * jt;
                b.rb.SetContactVelocity(vb + P * ib);
                if (ia > 0f) a.rb.SetContactVelocity(va - P * ia);
                var key = PairKey.Of(a.c, b.c, false);
                impulses.TryGetValue(key, out var acc);
                impulses[key] = acc + new Vector2(jn, jt);
            }
            return depth > 1e-5f;
        }

        static void Send(Pair p, string phase)
        {
            if (p.trig)
            {
                Deliver(p.a, "OnTrigger" + phase + "2D", p.b.c);
                Deliver(p.b, "OnTrigger" + phase + "2D", p.a.c);
                return;
            }
            Deliver(p.a, "OnCollision" + phase + "2D", MakeCollision(p, p.a, p.b, -p.m.n, phase));
            Deliver(p.b, "OnCollision" + phase + "2D", MakeCollision(p, p.b, p.a, p.m.n, phase));
        }

        static Collision2D MakeCollision(Pair p, Ent self, Ent other, Vector2 normal, string phase)
        {
            Vector2 rv = other.PreVel - self.PreVel;
            var col = new Collision2D
            {
                collider = other.c, otherCollider = self.c, relativeVelocity = rv,
            };
            // Only one contact point is built for each touching pair, whereas Unity can report two
            // for a pair such as two boxes resting edge to edge.
            if (phase != "Exit")
                col.m_Contacts = new[]
                {
                    new ContactPoint2D
                    {
                        point = p.m.pt, normal = new Vector2(normal.x + 0f, normal.y + 0f), normalImpulse = p.normalImpulse,
                        tangentImpulse = p.tangentImpulse, relativeVelocity = rv,
                    },
                };
            return col;
        }

        /// <summary>To the collider's object and, when different, its body's object (only live, active objects).</summary>
        static void Deliver(Ent e, string message, object arg)
        {
            if (e.go != null && e.go.activeInHierarchy) e.go.SendMessage(message, arg);
            if (e.bodyGo != null && !ReferenceEquals(e.bodyGo, e.go) && e.bodyGo.activeInHierarchy) e.bodyGo.SendMessage(message, arg);
        }
    }
}

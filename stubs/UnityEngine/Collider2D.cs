// Stand-in for the Unity engine: 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D, EdgeCollider2D) and their plain geometry.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        /// <summary>The first Rigidbody2D up the parent chain, this object included.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World AABB (rotation ignored, |lossyScale|).</summary>
        public Bounds bounds
        {
            get
            {
                var s = GetShape();
                return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), new Vector3(s.h.x * 2f, s.h.y * 2f, 0f));
            }
        }

        public bool IsTouching(Collider2D collider) => collider != null && Physics2D.Touching(this, collider, Physics2D.AllLayers);

        internal abstract PhysShape GetShape();

        /// <summary>
        /// The offset is scaled and moved but never turned by the transform's rotation, unlike
        /// Unity, where a collider's offset and edge points rotate with the object.
        /// </summary>
        internal Vector2 WorldPoint(Vector2 local)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            return new Vector2(p.x + local.x * s.x, p.y + local.y * s.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        /// <summary>
        /// The box always stays lined up with the world axes, unlike Unity's box collider, which
        /// turns with a rotated object.
        /// </summary>
        internal override PhysShape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return PhysShape.Box(WorldPoint(offset), new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override PhysShape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return PhysShape.Circle(WorldPoint(offset), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set { if (value != null && value.Length >= 2) m_Points = (Vector2[])value.Clone(); }
        }

        internal override PhysShape GetShape()
        {
            var w = new Vector2[m_Points.Length];
            for (int i = 0; i < w.Length; i++) w[i] = WorldPoint(offset + m_Points[i]);
            return PhysShape.Edge(w);
        }
    }

    internal enum PhysKind { Edge, Box, Circle }

    /// <summary>World geometry of a collider: an axis-aligned box (c, h), a circle (c, r) or a chain of segments.</summary>
    internal struct PhysShape
    {
        public PhysKind kind;
        public Vector2 c, h;      // AABB center and half size (for every kind)
        public float r;
        public Vector2[] pts;     // edge points, shifted by o
        public Vector2 o;

        public Vector2 min => c - h;
        public Vector2 max => c + h;
        public Vector2 P(int i) => pts[i] + o;

        public static PhysShape Box(Vector2 c, Vector2 h) => new PhysShape { kind = PhysKind.Box, c = c, h = h };
        public static PhysShape Circle(Vector2 c, float r) => new PhysShape { kind = PhysKind.Circle, c = c, r = r, h = new Vector2(r, r) };
        public static PhysShape Edge(Vector2[] p)
        {
            Vector2 lo = p[0], hi = p[0];
            foreach (var q in p) { lo = Vector2.Min(lo, q); hi = Vector2.Max(hi, q); }
            return new PhysShape { kind = PhysKind.Edge, pts = p, c = (lo + hi) * 0.5f, h = (hi - lo) * 0.5f };
        }
        public PhysShape Moved(Vector2 d) { var s = this; s.c += d; s.o += d; return s; }
    }

    /// <summary>Narrow phase: separation, normal (from a toward b) and a point; ray casts.</summary>
    internal static class PhysGeo
    {
        internal const float QueryTol = 1e-4f;   // overlap queries and triggers count exact touching

        internal struct Contact { public float sep; public Vector2 n, pt; }

        static readonly Contact None = new Contact { sep = float.PositiveInfinity, n = Vector2.up };
        static float Sgn(float v, float fallback) => v > 0f ? 1f : v < 0f ? -1f : (fallback < 0f ? -1f : 1f);
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        /// <summary>rel: displacement of b relative to a during this step (start state = now - rel).</summary>
        internal static Contact Collide(in PhysShape a, in PhysShape b, Vector2 rel)
        {
            if (a.kind > b.kind) { var m = Collide(b, a, -rel); m.n = -m.n; return m; }
            switch (a.kind)
            {
                case PhysKind.Edge:
                    if (b.kind == PhysKind.Edge) return None;
                    var best = None;
                    for (int i = 0; i + 1 < a.pts.Length; i++)
                    {
                        var m = b.kind == PhysKind.Box ? SegBox(a.P(i), a.P(i + 1), b, rel) : SegCircle(a.P(i), a.P(i + 1), b, rel);
                        if (m.sep < best.sep) best = m;
                    }
                    return best;
                case PhysKind.Box:
                    return b.kind == PhysKind.Box ? BoxBox(a, b, rel) : BoxCircle(a, b);
                default:
                    {
                        Vector2 d = b.c - a.c; float len = d.magnitude;
                        Vector2 n = len > 1e-6f ? d / len : Vector2.up;
                        return new Contact { sep = len - a.r - b.r, n = n, pt = a.c + n * a.r };
                    }
            }
        }

        static Contact BoxBox(in PhysShape a, in PhysShape b, Vector2 rel)
        {
            float dx = b.c.x - a.c.x, dy = b.c.y - a.c.y;
            float sx = Math.Abs(dx) - (a.h.x + b.h.x), sy = Math.Abs(dy) - (a.h.y + b.h.y);
            float sx0 = Math.Abs(dx - rel.x) - (a.h.x + b.h.x), sy0 = Math.Abs(dy - rel.y) - (a.h.y + b.h.y);
            bool useY = sx > 0f || sy > 0f ? sy >= sx : ChooseY(sx, sy, sx0, sy0, rel);
            var r = new Contact();
            if (useY)
            {
                float ny = Sgn(dy - rel.y, dy);
                r.sep = sy; r.n = new Vector2(0f, ny);
                r.pt = new Vector2((Math.Max(a.min.x, b.min.x) + Math.Min(a.max.x, b.max.x)) * 0.5f,
                                   ny > 0f ? (a.max.y + b.min.y) * 0.5f : (a.min.y + b.max.y) * 0.5f);
            }
            else
            {
                float nx = Sgn(dx - rel.x, dx);
                r.sep = sx; r.n = new Vector2(nx, 0f);
                r.pt = new Vector2(nx > 0f ? (a.max.x + b.min.x) * 0.5f : (a.min.x + b.max.x) * 0.5f,
                                   (Math.Max(a.min.y, b.min.y) + Math.Min(a.max.y, b.max.y)) * 0.5f);
            }
            return r;
        }

        // Axis for two overlapping boxes, from where they were at the start of the step: a box sliding along
        // coplanar tiles stays on their tops, one walking into a wall is stopped sideways.
        static bool ChooseY(float sx, float sy, float sx0, float sy0, Vector2 rel)
        {
            const float e = 0.01f;
            bool xo = sx0 < -e, yo = sy0 < -e;
            if (xo && !yo) return true;
            if (yo && !xo) return sy > -e;               // only a tiny lip: step over it
            if (xo && yo) return sy >= sx;               // was already inside: least penetration
            bool fx = sx0 <= e, fy = sy0 <= e;
            if (fy != fx) return fy;
            if (fy) return Math.Abs(rel.x) >= Math.Abs(rel.y);
            float tx = sx0 / Math.Max(Math.Abs(rel.x), 1e-6f), ty = sy0 / Math.Max(Math.Abs(rel.y), 1e-6f);
            return ty >= tx;
        }

        static Contact BoxCircle(in PhysShape a, in PhysShape b)
        {
            Vector2 q = new Vector2(Math.Clamp(b.c.x, a.min.x, a.max.x), Math.Clamp(b.c.y, a.min.y, a.max.y));
            Vector2 d = b.c - q; float len = d.magnitude;
            if (len > 1e-6f) return new Contact { sep = len - b.r, n = d / len, pt = q };
            float px = a.h.x - Math.Abs(b.c.x - a.c.x), py = a.h.y - Math.Abs(b.c.y - a.c.y);
            Vector2 n = py <= px ? new Vector2(0f, Sgn(b.c.y - a.c.y, 1f)) : new Vector2(Sgn(b.c.x - a.c.x, 1f), 0f);
            return new Contact { sep = -Math.Min(px, py) - b.r, n = n, pt = b.c - n * b.r };
        }

        static Contact SegBox(Vector2 p0, Vector2 p1, in PhysShape b, Vector2 rel)
        {
            Vector2 c0 = b.c - rel, e = p1 - p0, mid = (p0 + p1) * 0.5f;
            var best = new Contact { sep = float.NegativeInfinity };
            float len = e.magnitude;
            Vector2 nn = len > 1e-6f ? new Vector2(-e.y, e.x) / len : Vector2.up;
            if (Vector2.Dot(c0 - p0, nn) < 0f) nn = -nn;
            if (len > 1e-6f)
            {
                // one-sided along the segment normal: the box goes back to the side it came from
                float s = Vector2.Dot(b.c, nn) - (Math.Abs(nn.x) * b.h.x + Math.Abs(nn.y) * b.h.y) - Vector2.Dot(p0, nn);
                best = new Contact { sep = s, n = nn };
            }
            for (int k = 0; k < 2; k++)
            {
                Vector2 u = k == 0 ? Vector2.right : Vector2.up;
                if (Math.Abs(Vector2.Dot(u, nn)) > 0.999f) continue;
                float bc = Vector2.Dot(b.c, u), bh = k == 0 ? b.h.x : b.h.y;
                float s0 = Vector2.Dot(p0, u), s1 = Vector2.Dot(p1, u);
                float s = Math.Max(bc - bh - Math.Max(s0, s1), Math.Min(s0, s1) - bc - bh);
                if (s > best.sep) best = new Contact { sep = s, n = u * Sgn(Vector2.Dot(c0 - mid, u), bc - Vector2.Dot(mid, u)) };
            }
            Vector2 corner = b.c - new Vector2(Math.Sign(best.n.x) * b.h.x, Math.Sign(best.n.y) * b.h.y);
            best.pt = new Vector2(Math.Clamp(corner.x, Math.Min(p0.x, p1.x), Math.Max(p0.x, p1.x)),
                                  Math.Clamp(corner.y, Math.Min(p0.y, p1.y), Math.Max(p0.y, p1.y)));
            return best;
        }

        static Contact SegCircle(Vector2 p0, Vector2 p1, in PhysShape b, Vector2 rel)
        {
            Vector2 e = p1 - p0; float l2 = Vector2.Dot(e, e);
            float t = l2 > 1e-12f ? Math.Clamp(Vector2.Dot(b.c - p0, e) / l2, 0f, 1f) : 0f;
            Vector2 q = p0 + e * t;
            if (t > 0f && t < 1f)
            {
                Vector2 n = new Vector2(-e.y, e.x).normalized;
                if (Vector2.Dot(b.c - rel - p0, n) < 0f) n = -n;
                return new Contact { sep = Vector2.Dot(b.c - p0, n) - b.r, n = n, pt = q };
            }
            Vector2 d = b.c - q; float len = d.magnitude;
            return new Contact { sep = len - b.r, n = len > 1e-6f ? d / len : Vector2.up, pt = q };
        }

        /// <summary>Ray (u normalized) against a shape: distance t and normal. A ray starting inside a box or
        /// circle hits at 0 with normal -u when startInside.</summary>
        internal static bool Raycast(in PhysShape s, Vector2 o, Vector2 u, float maxDist, bool startInside, out float t, out Vector2 n)
        {
            t = 0f; n = -u;
            switch (s.kind)
            {
                case PhysKind.Box:
                    {
                        Vector2 lo = s.min, hi = s.max;
                        if (o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y) return startInside;
                        float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                        for (int k = 0; k < 2; k++)
                        {
                            float oo = k == 0 ? o.x : o.y, uu = k == 0 ? u.x : u.y, l = k == 0 ? lo.x : lo.y, h = k == 0 ? hi.x : hi.y;
                            if (Math.Abs(uu) < 1e-9f) { if (oo < l || oo > h) return false; continue; }
                            float t1 = (l - oo) / uu, t2 = (h - oo) / uu;
                            Vector2 axisN = k == 0 ? new Vector2(-Math.Sign(uu), 0f) : new Vector2(0f, -Math.Sign(uu));
                            if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); n = axisN; }
                            tmax = Math.Min(tmax, Math.Max(t1, t2));
                        }
                        if (tmin > tmax || tmax < 0f || tmin < 0f || tmin > maxDist) return false;
                        t = tmin; return true;
                    }
                case PhysKind.Circle:
                    {
                        Vector2 m = o - s.c;
                        float c = Vector2.Dot(m, m) - s.r * s.r;
                        if (c < 0f) return startInside;
                        float bq = Vector2.Dot(m, u), disc = bq * bq - c;
                        if (disc < 0f) return false;
                        t = -bq - (float)Math.Sqrt(disc);
                        if (t < 0f || t > maxDist) return false;
                        n = (o + u * t - s.c).normalized; return true;
                    }
                default:
                    {
                        bool hit = false; t = float.PositiveInfinity;
                        for (int i = 0; i + 1 < s.pts.Length; i++)
                        {
                            Vector2 p0 = s.P(i), e = s.P(i + 1) - p0;
                            float den = Cross(u, e);
                            if (Math.Abs(den) < 1e-9f) continue;
                            float tt = Cross(p0 - o, e) / den, ss = Cross(p0 - o, u) / den;
                            if (tt < 0f || tt > maxDist || ss < 0f || ss > 1f || tt >= t) continue;
                            Vector2 nn = new Vector2(-e.y, e.x).normalized;
                            n = Vector2.Dot(nn, u) > 0f ? -nn : nn; t = tt; hit = true;
                        }
                        return hit;
                    }
            }
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): 2D colliders and Physics2D point queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal abstract Vector2[] LocalShape();
        internal virtual bool ContainsLocal(Vector2 p) => PolygonCollider2D.Inside(LocalShape(), p);

        internal virtual bool Contains(Vector2 p)
        {
            var t = transform;
            var s = t.lossyScale;
            if (s.x == 0 || s.y == 0) return false;
            var l = t.InverseTransformPoint(new Vector3(p.x, p.y, t.position.z));
            return ContainsLocal(new Vector2(l.x, l.y) - offset);
        }

        public virtual Bounds bounds
        {
            get
            {
                var t = transform;
                var pts = new List<Vector3>();
                foreach (var p in LocalShape()) pts.Add(t.TransformPoint(p + offset));
                var b = Bounds.Of(pts);
                b.center = new Vector3(b.center.x, b.center.y, t.position.z);
                b.extents = new Vector3(b.extents.x, b.extents.y, 0);
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point) => m_Enabled && m_go.activeInHierarchy && Contains(point);

        internal Bounds SpriteBounds(out bool found)
        {
            var sr = GetComponent<SpriteRenderer>();
            found = sr && sr.sprite;
            return found ? sr.sprite.bounds : new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override void OnAdded() { var b = SpriteBounds(out var f); if (f) { size = b.size; offset = b.center; } }
        internal override Vector2[] LocalShape() { var h = size * 0.5f; return new[] { new Vector2(-h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y), new Vector2(h.x, -h.y) }; }
        internal override bool ContainsLocal(Vector2 p) => Math.Abs(p.x) <= Math.Abs(size.x) / 2 && Math.Abs(p.y) <= Math.Abs(size.y) / 2;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override void OnAdded() { var b = SpriteBounds(out var f); if (f) { radius = Math.Max(b.extents.x, b.extents.y); offset = b.center; } }
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override Vector2[] LocalShape() => new[] { new Vector2(-radius, -radius), new Vector2(radius, radius) };
        internal override bool Contains(Vector2 p) => Vector2.Distance(transform.TransformPoint(offset), p) <= WorldRadius;
        public override Bounds bounds { get { var c = transform.TransformPoint(offset); var r = WorldRadius; return new Bounds(c, new Vector3(2 * r, 2 * r, 0)); } }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
        internal override void OnAdded()
        {
            var b = SpriteBounds(out var f);
            // Fits the points to the sprite's bounding rectangle, so a collider added to a sprite
            // is a four-corner box here, whereas Unity traces an outline from the sprite's shape.
            if (f) points = new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.max.x, b.min.y) };
        }
        internal override Vector2[] LocalShape() => points;

        internal static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }
    }

    public class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { var a = OverlapPointAll(point, layerMask); return a.Length > 0 ? a[0] : null; }
        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapPointAll(point, DefaultRaycastLayers);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            var hits = new List<Collider2D>();
            foreach (var g in Engine.objects)
            {
                if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.m_components)
                    if (c is Collider2D col && col.m_Enabled && !col.m_destroyed && col.Contains(point)) hits.Add(col);
            }
            hits.Sort((a, b) => { int z = a.transform.position.z.CompareTo(b.transform.position.z); return z != 0 ? z : b.m_id.CompareTo(a.m_id); });
            return hits.ToArray();
        }
    }
}

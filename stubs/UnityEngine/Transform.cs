// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (parent/child TRS hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent is null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale); return m_parent is null ? m : m_parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = m_localRotation * Vector3.Scale(p, m_localScale) + m_localPosition;
            return m_parent is null ? q : m_parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(m_localRotation) * ((m_parent is null ? p : m_parent.InverseTransformPoint(p)) - m_localPosition);
            return new Vector3(Div(q.x, m_localScale.x, 0), Div(q.y, m_localScale.y, 0), Div(q.z, m_localScale.z, 0));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static float Div(float a, float b, float zero) => b == 0 ? zero : a / b;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent is not null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t.m_parent) if (t == (object)p) return true; return false; }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_children.Find(c => c.m_go.m_name == part);
                if (t is null) return null;
            }
            return t;
        }

        public int GetSiblingIndex() => m_parent is null ? Engine.objects.FindAll(g => g.m_transform.m_parent is null).IndexOf(m_go) : m_parent.m_children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // Root transforms are not reordered here. Unity moves them among the scene's root
            // objects.
            if (m_parent is null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Clamp(index, 0, m_parent.m_children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.m_destroyed) p = null;
            if (ReferenceEquals(p, m_parent)) return;
            if (p is not null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or its children."); return; }
            var wp = position; var wr = rotation; var ws = lossyScale;
            Attach(p);
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                var ps = p is null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(ws.x, ps.x, ws.x), Div(ws.y, ps.y, ws.y), Div(ws.z, ps.z, ws.z));
            }
            Engine.RefreshTree(m_go);
        }

        internal void Attach(Transform p)
        {
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100, 100);
        internal RectTransform() { }
        public Vector2 anchoredPosition { get => new Vector2(m_localPosition.x, m_localPosition.y); set => m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        /// <summary>
        /// Plain stored values here, not linked to sizeDelta or position. Unity derives them from
        /// the anchors and the size.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// Always centred on the local origin, as if the pivot sat in the middle. Unity places the
        /// rect according to the pivot.
        /// </summary>
        public Rect rect => new Rect(-m_sizeDelta.x / 2, -m_sizeDelta.y / 2, m_sizeDelta.x, m_sizeDelta.y);

    }
}

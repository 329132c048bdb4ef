// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, sibling order, plain position values)
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // The world position is the parent's plus the local one (nothing is drawn: no rotation).
    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform()
        {
        }

        [field: SerializeField]
        public Vector3 localPosition { get; set; }

        [field: SerializeField]
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return m_parent; }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(m_parent, null) ? localPosition : Add(m_parent.position, localPosition, 1); }
            set { localPosition = ReferenceEquals(m_parent, null) ? value : Add(value, m_parent.position, -1); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public void SetSiblingIndex(int index)
        {
            Siblings.Remove(this);
            Siblings.Insert(Math.Clamp(index, 0, Siblings.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        // The child at a path of names joined by '/', inactive ones included.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current?.m_children.Find(child => child.name == part);
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        // The parent's children, or the scene's roots.
        internal List<Transform> Siblings
        {
            get { return ReferenceEquals(m_parent, null) ? Lifecycle.Roots : m_parent.m_children; }
        }

        // Re-links without messages; a template root stays out of the scene.
        internal void SetParentInternal(Transform parent)
        {
            Siblings.Remove(this);
            m_parent = parent;
            if (!ReferenceEquals(parent, null) || !gameObject.m_isTemplate)
            {
                Siblings.Add(this);
            }
        }

        private static Vector3 Add(Vector3 a, Vector3 b, float sign)
        {
            return new Vector3(a.x + sign * b.x, a.y + sign * b.y, a.z + sign * b.z);
        }
    }

    // The transform of UI objects: plain layout values.
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        [field: SerializeField]
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        [field: SerializeField]
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        [field: SerializeField]
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        [field: SerializeField]
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}

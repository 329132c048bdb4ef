// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, sibling order, plain position values)
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Place of an object in the hierarchy: parent, children in order, local position and scale.
    /// The world position is the parent's world position plus the local position (rotation and
    /// scale are not modelled: nothing is drawn).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        [SerializeField]
        private Vector3 m_localPosition;
        [SerializeField]
        private Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Vector3 position
        {
            get
            {
                if (ReferenceEquals(m_parent, null))
                {
                    return m_localPosition;
                }
                Vector3 origin = m_parent.position;
                return new Vector3(origin.x + m_localPosition.x, origin.y + m_localPosition.y, origin.z + m_localPosition.z);
            }
            set
            {
                if (ReferenceEquals(m_parent, null))
                {
                    m_localPosition = value;
                    return;
                }
                Vector3 origin = m_parent.position;
                m_localPosition = new Vector3(value.x - origin.x, value.y - origin.y, value.z - origin.z);
            }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>
        /// Moves this object to the end of parent's children (null: a root of the scene). Moving
        /// under an inactive parent, or out of one, sends OnDisable or OnEnable.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform up = parent; !ReferenceEquals(up, null); up = up.m_parent)
            {
                if (ReferenceEquals(up, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of one of its children.");
                    return;
                }
            }
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 world = position;
            SetParentInternal(parent);
            if (worldPositionStays)
            {
                position = world;
            }
            Lifecycle.ActiveChanged(go, wasActive);
        }

        public int GetSiblingIndex()
        {
            return ReferenceEquals(m_parent, null) ? Lifecycle.Roots.IndexOf(gameObject) : m_parent.m_children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = ReferenceEquals(m_parent, null) ? null : m_parent.m_children;
            if (siblings == null)
            {
                Lifecycle.SetRootIndex(gameObject, index);
                return;
            }
            siblings.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            siblings.Insert(index > siblings.Count ? siblings.Count : index, this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// The child at a path of names joined by '/', inactive children included.
        /// </summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (ReferenceEquals(next, null))
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        internal List<Transform> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// Re-links this object without messages: out of its old parent (or the scene's roots),
        /// into the end of parent's children (or the roots).
        /// </summary>
        internal void SetParentInternal(Transform parent)
        {
            if (ReferenceEquals(m_parent, null))
            {
                Lifecycle.RemoveRoot(gameObject);
            }
            else
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (ReferenceEquals(parent, null))
            {
                if (!gameObject.m_isTemplate)
                {
                    Lifecycle.AddRoot(gameObject);
                }
            }
            else
            {
                parent.m_children.Add(this);
            }
        }

        /// <summary>
        /// Hands this transform's place and values to replacement (a Transform swapped for a
        /// RectTransform or back).
        /// </summary>
        internal void MoveInto(Transform replacement)
        {
            replacement.m_parent = m_parent;
            replacement.m_localPosition = m_localPosition;
            replacement.m_localScale = m_localScale;
            if (!ReferenceEquals(m_parent, null))
            {
                m_parent.m_children[m_parent.m_children.IndexOf(this)] = replacement;
            }
            foreach (Transform child in m_children)
            {
                child.m_parent = replacement;
                replacement.m_children.Add(child);
            }
            m_children.Clear();
            m_parent = null;
        }
    }

    /// <summary>
    /// The transform of UI objects: plain layout values.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_sizeDelta = new Vector2(100, 100);
        [SerializeField]
        private Vector2 m_anchoredPosition;
        [SerializeField]
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return m_anchoredPosition; }
            set { m_anchoredPosition = value; }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }
    }
}

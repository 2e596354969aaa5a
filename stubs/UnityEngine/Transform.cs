// Stand-in for UnityEngine (engine core): Transform and RectTransform (hierarchy, sibling order, local/world position and scale; rotation is kept but does not move positions).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each transform keeps a parent link and an ordered child list, and world values are worked
    /// out by walking up through the parents; SetParent updates both ends of that link.
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();
        [NonSerialized] private Vector3 _localPosition;
        [NonSerialized] private Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
        }

        internal Transform RootCore
        {
            get
            {
                var t = this;
                while ((object)t._parent != null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        /// <summary>
        /// A root always gives 0 here, unlike Unity, which gives its place among the scene's root
        /// objects; SetAsLastSibling likewise leaves a root where it is.
        /// </summary>
        public int GetSiblingIndex()
        {
            return (object)_parent == null ? 0 : _parent.Children.IndexOf(this);
        }

        public void SetAsLastSibling()
        {
            if ((object)_parent != null)
            {
                _parent.Children.Remove(this);
                _parent.Children.Add(this);
            }
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 position
        {
            get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Quaternion rotation
        {
            get { return (object)_parent == null ? _localRotation : Quaternion.Multiply(_parent.rotation, _localRotation); }
            set { _localRotation = (object)_parent == null ? value : Quaternion.Multiply(Quaternion.Inverse(_parent.rotation), value); }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.ToEuler(); }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 lossyScale
        {
            get { return (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)_parent)
            {
                return;
            }
            for (var p = parent; (object)p != null; p = p._parent)
            {
                if ((object)p == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own child.");
                    return;
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if ((object)_parent != null)
            {
                _parent.Children.Remove(this);
            }
            _parent = parent;
            if ((object)parent != null)
            {
                parent.Children.Add(this);
                gameObject.IsDontDestroyRoot = false;
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                _localScale = (object)parent == null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
            }
            Engine.RefreshTree(gameObject);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return this.position + Vector3.Scale(lossyScale, position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return Vector3.Divide(position - this.position, lossyScale);
        }

        /// <summary>
        /// This adds the offset in world space, unlike Unity, whose one-argument Translate moves
        /// along the transform's own local axes.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            position += translation;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = Quaternion.Multiply(_localRotation, Quaternion.AngleAxis(angle, axis));
        }

        // Used when a RectTransform replaces this one on the same GameObject, and when cloning.
        internal void TakeOver(Transform old)
        {
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
            _parent = old._parent;
            if ((object)_parent != null)
            {
                _parent.Children[_parent.Children.IndexOf(old)] = this;
            }
            foreach (var child in old.Children)
            {
                child._parent = this;
                Children.Add(child);
            }
            old.Children.Clear();
        }

        internal void CopyLocalValues(Transform source)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
        }

        internal void AttachChild(Transform child)
        {
            child._parent = this;
            Children.Add(child);
        }

        internal void DetachFromParent()
        {
            if ((object)_parent != null)
            {
                _parent.Children.Remove(this);
                _parent = null;
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        [NonSerialized] private Vector2 _sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Here this is just localPosition, unlike Unity, where it is measured from the anchor
        /// reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        // Pivot at the centre.
        public Rect rect
        {
            get { return new Rect(-_sizeDelta.x * 0.5f, -_sizeDelta.y * 0.5f, _sizeDelta.x, _sizeDelta.y); }
        }

        internal void CopyRectValues(RectTransform source)
        {
            _sizeDelta = source._sizeDelta;
        }
    }
}

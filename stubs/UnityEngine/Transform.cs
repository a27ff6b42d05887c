// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the parent/child tree with local and world position, rotation and scale, and the UI rectangle layout fields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionRaw;
        Quaternion localRotationRaw = Quaternion.identity;
        Vector3 localScaleRaw = new Vector3(1f, 1f, 1f);

        internal virtual Vector3 GetLocalPosition() => localPositionRaw;
        internal virtual void SetLocalPosition(Vector3 v) => localPositionRaw = v;

        internal void CopyLocalFrom(Transform src)
        {
            localPosition = src.localPosition;
            localRotationRaw = src.localRotationRaw;
            localScaleRaw = src.localScaleRaw;
            if (this is RectTransform d && src is RectTransform s) d.CopyRect(s);
        }

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => localRotationRaw; set => localRotationRaw = value; }
        public Vector3 localScale { get => localScaleRaw; set => localScaleRaw = value; }

        public Vector3 position
        {
            get => parentRaw == null ? localPosition : parentRaw.TransformPoint(localPosition);
            set => localPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw;
            set => localRotationRaw = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }

        public Vector3 lossyScale => parentRaw == null ? localScaleRaw : Vector3.Scale(parentRaw.lossyScale, localScaleRaw);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotationRaw.eulerAngles; set => localRotationRaw = Quaternion.Euler(value); }
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public void Rotate(Vector3 eulers) => localRotationRaw = localRotationRaw * Quaternion.Euler(eulers);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; localRotationRaw = localRotation; }

        static Vector3 Unscale(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        Vector3 ToParent(Vector3 p, bool point) => (point ? localPosition : Vector3.zero) + localRotationRaw * Vector3.Scale(localScaleRaw, p);
        Vector3 FromParent(Vector3 p, bool point) => Unscale(Quaternion.Inverse(localRotationRaw) * (point ? p - localPosition : p), localScaleRaw);

        public Vector3 TransformPoint(Vector3 position) { for (var t = this; t != null; t = t.parentRaw) position = t.ToParent(position, true); return position; }
        public Vector3 TransformVector(Vector3 vector) { for (var t = this; t != null; t = t.parentRaw) vector = t.ToParent(vector, false); return vector; }
        public Vector3 InverseTransformPoint(Vector3 position) => FromParent(parentRaw == null ? position : parentRaw.InverseTransformPoint(position), true);
        public Vector3 InverseTransformVector(Vector3 vector) => FromParent(parentRaw == null ? vector : parentRaw.InverseTransformVector(vector), false);

        // ---- hierarchy ----
        // A placeholder stands for a scene object whose surroundings aren't written: asked for its parent, it gains a blank one.
        public Transform parent
        {
            get { if (parentRaw == null && gameObject != null && gameObject.placeholder) AttachTo(SceneBuilder.PlaceholderChild(null, name + "Parent")); return parentRaw; }
            set => SetParent(value, true);
        }
        public Transform root { get { var t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
        public int childCount => children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentRaw)) return;
            for (var t = parent; t != null; t = t.parentRaw)
                if (t == this) { Debug.LogError("SetParent: the new parent is a child of this transform."); return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            AttachTo(parent);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScaleRaw = parentRaw == null ? ws : Unscale(ws, parentRaw.lossyScale);
            }
            PlayerLoopRunner.ActiveChanged(gameObject, wasActive);
        }

        internal void AttachTo(Transform parent)
        {
            parentRaw?.children.Remove(this);
            parentRaw = parent;
            parent?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            while (index >= children.Count && gameObject.placeholder) SceneBuilder.PlaceholderChild(this, "Child" + children.Count);
            if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = t.children.Find(c => c.name == part);
                if (next == null && t.gameObject.placeholder) next = SceneBuilder.PlaceholderChild(t, part);
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>
        /// A root transform always reports index 0 here, and SetSiblingIndex leaves it in place; in
        /// Unity, root objects keep their own order among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parentRaw == null ? 0 : parentRaw.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentRaw == null) return;
            var list = parentRaw.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        static readonly Vector2 half = new Vector2(0.5f, 0.5f);
        Vector2 anchorMinRaw = half, anchorMaxRaw = half, pivotRaw = half, sizeDeltaRaw = new Vector2(100f, 100f), anchoredRaw;
        float z;

        internal void CopyRect(RectTransform s)
        {
            anchorMinRaw = s.anchorMinRaw; anchorMaxRaw = s.anchorMaxRaw; pivotRaw = s.pivotRaw;
            sizeDeltaRaw = s.sizeDeltaRaw; anchoredRaw = s.anchoredRaw; z = s.z;
        }

        // The pivot sits at anchoredPosition from the anchor reference point inside the parent's rect.
        Vector2 AnchorReference()
        {
            if (!(parentRaw is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * Mathf.Lerp(anchorMinRaw.x, anchorMaxRaw.x, pivotRaw.x),
                               r.y + r.height * Mathf.Lerp(anchorMinRaw.y, anchorMaxRaw.y, pivotRaw.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 a = AnchorReference();
            return new Vector3(anchoredRaw.x + a.x, anchoredRaw.y + a.y, z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            Vector2 a = AnchorReference();
            anchoredRaw = new Vector2(v.x - a.x, v.y - a.y);
            z = v.z;
        }

        public Vector2 anchoredPosition { get => anchoredRaw; set => anchoredRaw = value; }
        public Vector2 sizeDelta { get => sizeDeltaRaw; set => sizeDeltaRaw = value; }
        public Vector2 anchorMin { get => anchorMinRaw; set => anchorMinRaw = value; }
        public Vector2 anchorMax { get => anchorMaxRaw; set => anchorMaxRaw = value; }
        public Vector2 pivot { get => pivotRaw; set => pivotRaw = value; }

        public Rect rect
        {
            get
            {
                float w = sizeDeltaRaw.x, h = sizeDeltaRaw.y;
                if (parentRaw is RectTransform p)
                {
                    Rect pr = p.rect;
                    w += pr.width * (anchorMaxRaw.x - anchorMinRaw.x);
                    h += pr.height * (anchorMaxRaw.y - anchorMinRaw.y);
                }
                return new Rect(-pivotRaw.x * w, -pivotRaw.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredRaw.x - sizeDeltaRaw.x * pivotRaw.x, anchoredRaw.y - sizeDeltaRaw.y * pivotRaw.y);
            set
            {
                Vector2 d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDeltaRaw = new Vector2(sizeDeltaRaw.x - d.x, sizeDeltaRaw.y - d.y);
                anchoredRaw = new Vector2(anchoredRaw.x + d.x * (1f - pivotRaw.x), anchoredRaw.y + d.y * (1f - pivotRaw.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredRaw.x + sizeDeltaRaw.x * (1f - pivotRaw.x), anchoredRaw.y + sizeDeltaRaw.y * (1f - pivotRaw.y));
            set
            {
                Vector2 d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDeltaRaw = new Vector2(sizeDeltaRaw.x + d.x, sizeDeltaRaw.y + d.y);
                anchoredRaw = new Vector2(anchoredRaw.x + d.x * pivotRaw.x, anchoredRaw.y + d.y * pivotRaw.y);
            }
        }

        /// <summary>
        /// A null array, or one with fewer than four elements, throws here, and so does
        /// GetWorldCorners through this call, while Unity logs an error and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}

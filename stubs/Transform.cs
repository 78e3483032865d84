// Stand-in for UnityEngine.Transform: a position and rotation relative to a parent. Scale is kept
// but, unlike Unity, not carried into the children's world positions.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Setting the parent keeps the world position and rotation, as in Unity.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // localScale is left unchanged, unlike Unity, which also adjusts it to keep the
                // world scale when the parent changes.
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        /// <summary>
        /// Internal here, unlike Unity, where Transform.root is public.
        /// </summary>
        internal Transform root => parentTransform == null ? this : parentTransform.root;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Quaternion turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == other) return true;
            }
            return false;
        }

        public void SetAsLastSibling()
        {
            List<Transform> siblings = parent != null ? parent.children : null;
            if (siblings == null)
            {
                Engine.Objects.Remove(gameObject);
                Engine.Objects.Add(gameObject);
                return;
            }
            siblings.Remove(this);
            siblings.Add(this);
        }
    }
}

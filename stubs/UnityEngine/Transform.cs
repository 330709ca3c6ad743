// Stand-in for the Unity engine (UnityEngine): Transform, the parent/child hierarchy with local and world
// position, rotation and (non-uniform) scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPosition_ = Vector3.zero;
		internal Quaternion localRotation_ = Quaternion.identity;
		internal Vector3 localScale_ = Vector3.one;

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }

		public Vector3 position
		{
			get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
			set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		/// <summary>
		/// Internal in this stub, unlike Unity, where lossyScale is a public read-only property.
		/// </summary>
		internal Vector3 lossyScale
		{
			get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); }
		}

		public Transform parent
		{
			get { return parent_; }
			set
			{
				// Keeps the world position, rotation and scale.
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				SetParentKeepLocal(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale_ = new Vector3(ps.x != 0 ? s.x / ps.x : 0, ps.y != 0 ? s.y / ps.y : 0, ps.z != 0 ? s.z / ps.z : 0);
			}
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray()) child.parent = null;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localRotation_ * Vector3.Scale(localScale_, p) + localPosition_;
			return parent_ == null ? v : parent_.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = (parent_ == null ? p : parent_.InverseTransformPoint(p)) - localPosition_;
			v = Quaternion.Inverse(localRotation_) * v;
			return new Vector3(localScale_.x != 0 ? v.x / localScale_.x : 0, localScale_.y != 0 ? v.y / localScale_.y : 0, localScale_.z != 0 ? v.z / localScale_.z : 0);
		}

		internal void SetParentKeepLocal(Transform newParent)
		{
			if (ReferenceEquals(newParent, parent_)) return;
			bool wasActive = gameObject.activeInHierarchy;
			if ((object)parent_ != null) parent_.children.Remove(this);
			parent_ = newParent;
			if ((object)newParent != null) newParent.children.Add(this);
			Engine.ActivationChanged(gameObject, wasActive);
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}

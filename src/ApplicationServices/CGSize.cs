/*
 * Mutable width and height pair. Its backing fields are marked SerializeField so that Unity
 * serialises them, and the properties read and write those fields directly.
 */
using UnityEngine;

namespace ApplicationServices
{
	public struct CGSize
	{
		[SerializeField]
		float m_Width;

		[SerializeField]
		float m_Height;

		public float width {
			get { return m_Width; }
			set { m_Width = value; }
		}

		public float height {
			get { return m_Height; }
			set { m_Height = value; }
		}

		public CGSize(float width, float height)
		{
			this.m_Width = width;
			this.m_Height = height;
		}

		/// <summary>
		/// Copies the vector's x into width and its y into height.
		/// </summary>
		public static CGSize CreateFromCGPoint(Vector2 v) {
			return new CGSize(v.x, v.y);		
		}
        
		public override string ToString()
		{
			return string.Format("(width:{0}, height:{1})", m_Width, m_Height);
		}
	}
}

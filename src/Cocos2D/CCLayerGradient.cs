using System;
using UnityEngine;

namespace Cocos2D
{
	/// <summary>
	/// A CCLayerColor whose colour fades from startColor to endColor along vector: (0, 1) puts the
	/// start colour at the bottom and the end colour at the top, (1, 0) the start at the left.
	/// </summary>
	public class CCLayerGradient : CCLayerColor
	{
		[SerializeField] protected ccColor3B endColor_;
		[SerializeField] protected byte startOpacity_;
		[SerializeField] protected byte endOpacity_;
		[SerializeField] protected Vector2 vector_;

		public static CCLayerGradient layerWithColor(ccColor4B start, ccColor4B end, Vector2 v)
		{
			CCLayerGradient layer = GameObjectExtension.Instantiate<CCLayerGradient>(false);
			layer.initWithColor(start, end, v);
			return layer;
		}

		protected void initWithColor(ccColor4B start, ccColor4B end, Vector2 v)
		{
			// Set before the base init, whose colour setter already calls updateColor.
			endColor_ = new ccColor3B(end.r, end.g, end.b);
			startOpacity_ = start.a;
			endOpacity_ = end.a;
			vector_ = v;
			initWithColor(start);
		}

		/// <summary>The layer's own colour.</summary>
		public ccColor3B startColor { get { return color; } set { color = value; } }
		public ccColor3B endColor { get { return endColor_; } set { endColor_ = value; updateColor(); } }

		/// <summary>
		/// Each corner takes the colour of its place along the vector. The vector is stretched so
		/// that the two corners furthest along it get exactly the end colours (cocos2d's
		/// compressed interpolation).
		/// </summary>
		protected override void updateColor()
		{
			float h = CGPointExtension.ccpLength(vector_);
			if (h == 0)
			{
				base.updateColor();
				return;
			}

			float c = (float) Math.Sqrt(2.0);
			Vector2 u = CGPointExtension.ccpMult(vector_, 1.0f / h);
			u = CGPointExtension.ccpMult(u, c / (Math.Abs(u.x) + Math.Abs(u.y)));

			float opacityf = opacity_ / 255.0f;
			ccColor4F S = new ccColor4F(color_.r / 255.0f, color_.g / 255.0f, color_.b / 255.0f, startOpacity_ * opacityf / 255.0f);
			ccColor4F E = new ccColor4F(endColor_.r / 255.0f, endColor_.g / 255.0f, endColor_.b / 255.0f, endOpacity_ * opacityf / 255.0f);

			// Corners 0 (0,0), 1 (w,0), 2 (0,h), 3 (w,h), as CCLayerColor lays them out.
			float[] startShare = {
				(c + u.x + u.y) / (2.0f * c),
				(c - u.x + u.y) / (2.0f * c),
				(c + u.x - u.y) / (2.0f * c),
				(c - u.x - u.y) / (2.0f * c) };
			for (int i = 0; i < 4; i++)
			{
				squareColors_[i].r = E.r + (S.r - E.r) * startShare[i];
				squareColors_[i].g = E.g + (S.g - E.g) * startShare[i];
				squareColors_[i].b = E.b + (S.b - E.b) * startShare[i];
				squareColors_[i].a = E.a + (S.a - E.a) * startShare[i];
			}

			updateMeshColors();
		}
	}
}

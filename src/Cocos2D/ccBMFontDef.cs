using System;
using Foundation;
using ApplicationServices;
using UnityEngine;

namespace Cocos2D
{
	/// <summary>
	/// One glyph from a BMFont .fnt file: where it sits in the atlas, its drawing offsets, and how
	/// far it advances.
	/// </summary>
	[Serializable]
	public class ccBMFontDef
	{
		public char charID;				// the character id
		public Rect rect;				// texture rect
		public short xOffset;			// xOffset for the texture
		public short yOffset;			// yOffset for the texture
		public short xAdvance;			// xAdvance for the texture
	};
}

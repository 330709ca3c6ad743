/*
 * Draws text from a bitmap font as one sprite per character inside a sprite batch node. The parsed
 * font configuration comes from FNTConfigCache, and its atlas image supplies the batch texture.
 * Changing the text, width, alignment or anchor runs updateLabel. updateLabel calls
 * createFontChars to place sprites for the raw text; when a width is set and wrapping is needed,
 * it builds a wrapped copy with inserted line breaks and places the sprites again. Finally it
 * shifts each line for centre or right alignment. Sprites are reused across layouts: all are
 * hidden first, and only those needed are shown again.
 */
using System;
using System.Text;
using UnityEngine;

using ApplicationServices;
using Foundation;

namespace Cocos2D
{
	public class CCLabelBMFont : CCSpriteBatchNode, CCRGBAProtocol, CCLabelProtocol
	{
		private const int kCCLabelAutomaticWidth = -1;
		
		//
		// Public Properties
		//
		[SerializeField]
		protected string fntFile_;
		[SerializeField]
		protected string initialString_;
		[SerializeField]
		protected float width_;
		[SerializeField]
		protected CCTextAlignment alignment_;
		/// <summary>
		/// Shared parsed font data from FNTConfigCache; layout reads its character set, glyphs,
		/// kerning and line height.
		/// </summary>
		[SerializeField]
		private CCBMFontConfiguration configuration_;
		[SerializeField]
		protected byte opacity_;
		[SerializeField]
		protected ccColor3B color_;
		[SerializeField]
		protected bool opacityModifyRGB_;
		/// <summary>
		/// This offset is added to every glyph's atlas rectangle in createFontChars;
		/// labelWithString passes zero.
		/// </summary>
		[SerializeField]
		private Vector2 imageOffset_;
		
		
		public CCLabelBMFont()
		{
		}
		
		// string is what is displayed
		[SerializeField]
		protected string string_ = string.Empty;
		
		// set the max width of each line, default is 0
		public new float width
		{
			set
			{
				// The setter always lays the label out again, even when the width is unchanged; a
				// value of zero or less turns wrapping off.
				width_ = value;
				updateLabel();
			}
		}
		
		// get/set the alignment of the label.
		public CCTextAlignment alignment
		{
			get { return alignment_; }
			set
			{
				if (alignment_ != value)
				{
					alignment_ = value;
					updateLabel();
				}
			}
		}
		
		// get/set the FNT file of the label
		public string fntFile
		{
			get { return fntFile_; }
			private set
			{
				if (value != fntFile_)
				{
					// The configuration is loaded first because the texture comes from its
					// atlasName.
					configuration_ = FNTConfigCache.FNTConfigLoadFile(value);
					fntFile_ = value;
					texture = CCTextureCache.sharedTextureCache().addImage(configuration_.atlasName);
					updateLabel();
				}
			}
		}
		
		public static void purgeCachedData()
		{
			FNTConfigCache.FNTConfigRemoveCache();
		}
		
		public static CCLabelBMFont labelWithString(string String, string fntFile, float width, CCTextAlignment alignment)
		{
			// String is string to display, fntfile is name of bitmapFont file
			CCLabelBMFont label = GameObjectExtension.Instantiate<CCLabelBMFont>(false);
			label.initWithString(String, fntFile, width, alignment, ApplicationServices.CGGeometry.CGPointZero);
			return label;
		}
		
		private void initWithString(string theString, string fntFile, float width, CCTextAlignment alignment, Vector2 offset)
		{
			CCTexture2D curTexture = null;
			if (fntFile != null)
			{
				configuration_ = FNTConfigCache.FNTConfigLoadFile(fntFile);
				
				fntFile_ = fntFile;
				curTexture = CCTextureCache.sharedTextureCache().addImage(configuration_.atlasName);
			}
			else
			{
				curTexture = new CCTexture2D();
			}
			
			initWithTexture(curTexture, theString.Length);
			width_ = width;
			alignment_ = alignment;
			opacity_ = 255;
			color_ = ccColor3B.ccWHITE;
			contentSize_ = CGGeometry.CGSizeZero;
			opacityModifyRGB_ = textureAtlas_.texture.HasPremultipliedAlpha;
			anchorPoint_ = CGPointExtension.ccp(0.5f, 0.5f);
			imageOffset_ = offset;		
			// Set last because the String setter lays out the label and needs the configuration,
			// width, alignment and colour set above; an empty string equals the initial string_
			// and so skips layout.
			String = theString;
		}
		
		//
		// LabelProtocol
		//
		private void updateLabel()
		{
			// The first pass places the text unwrapped, so that sprite positions can be measured
			// for wrapping.
			createFontChars(String);
			
			char[] newline = NSCharacterSet.newlineCharacterSet();
			CCSprite lastChild = String.Length > 0 ? getCharacterSprite(String.Length - 1) : null;
			string laidOut = String;
			
			// wrap only when the text holds line breaks or its last character runs past the width
			if (width_ > 0 && (String.IndexOfAny(newline) >= 0 || (lastChild != null && lastChild.position.x + lastChild.contentSize().width * .5f > width_)))
			{
				var rString = new StringBuilder();
				var word = new StringBuilder();
				int line = 1;
				int strlen = String.Length, sindex = 0;
				// wordc and linec hold the left edges of the current word and line; -1 means not
				// yet set, and the value is then taken from the next visible sprite.
				float wordc = -1, linec = -1;
				int skip = 0; // skip non-existant children
				
				char[] whitespace = NSCharacterSet.whitespaceCharacterSet();
				
				for (int i = 0; i < children_.count(); i++)
				{
					CCSprite character;
					// skip moves past indices that have no sprite, so that i + skip stays on a
					// real child.
					while (!(character = getCharacterSprite(i + skip)))
					{
						skip++;
					}
					
					if (!character.visible())
					{
						continue;
					}
					if (sindex >= strlen || sindex < 0)
					{
						break;
					}
					char c = String[sindex];
					
					if (wordc == -1)
					{
						wordc = character.position.x - character.contentSize().width / 2;
					}
					
					if (linec == -1)
					{
						linec = wordc;
					}
					
					// An existing line break is kept: the trimmed word and the break go to
					// rString, and the word and line start again.
					if (Array.IndexOf(newline, c) >= 0)
					{
						word = new StringBuilder(word.ToString().Trim());
						word.Append(c);
						rString.Append(word.ToString());
						word.Length = 0;
						wordc = -1;
						line++;
						linec = -1;
						sindex++;
						if (sindex >= strlen || sindex < 0)
						{
							break;
						}
						
						c = String[sindex];
						
						if (wordc == -1)
						{
							wordc = character.position.x - character.contentSize().width / 2;
						}
						
						if (linec == -1)
						{
							linec = wordc;
						}
					}
					
					// Whitespace closes the word and flushes it to rString, so a later wrap cannot
					// move it.
					if (Array.IndexOf(whitespace, c) >= 0)
					{
						word.Append(c);
						rString.Append(word.ToString());
						word.Length = 0;
						wordc = -1;
						sindex++;
					}
					else if (character.position.x + character.contentSize().width / 2 - linec > width_)
					{
						word.Append(c);
						
						var sub = rString.ToString().Trim();
						rString = new StringBuilder(sub);
						rString.Append("\n");
						
						line++;
						linec = -1;
						sindex++;
					}
					else
					{
						word.Append(c);
						sindex++;
					}
				}
				
				rString.Append(word.ToString());
				laidOut = rString.ToString();
				// The second pass rebuilds the sprites from the wrapped text.
				createFontChars(laidOut);
			}
			
			if (alignment != CCTextAlignment.Left)
			{
				// shift lines so they line up.
				// Warning: This align stuff CAN be done in the LOOP above... but I was too lazy this time.
				int i = 0, total = 0;
				
				// i counts the characters of earlier lines and total counts their line breaks, so
				// i + total is the index of this line's first character in laidOut.
				foreach (string line in laidOut.componentsSeparatedByCharactersInSet(newline))
				{
					int lineWidth = 0;
					
					// This is the index of the line's last character, e.g. for lines ab and cd the
					// second line gives 2 + 2 - 1 + 1 = 4, the sprite for d.
					int index = i + line.Length - 1 + total;
					if (index < 0)
					{
						continue;
					}
					
					CCSprite lastChar = getCharacterSprite(index);
					lineWidth = lastChar != null ? (int)(lastChar.position.x + lastChar.contentSize().width / 2) : 0;
					
					float offset = 0.0f;
					switch (alignment)
					{
					case CCTextAlignment.Center:
						// lineWidth is an int, so halving truncates, e.g. 75 gives -37.
						offset = -lineWidth / 2;
						break;
					case CCTextAlignment.Right:
						offset = -lineWidth;
						break;
					}
					
					if (offset != 0)
					{
						// j runs up to line.Length so that the line break after the line is
						// shifted too.
						for (int j = 0; j <= line.Length; j++)
						{
							index = i + j + total;
							if (index < 0)
							{
								continue;
							}
							
							CCSprite character = getCharacterSprite(index);
							if (character != null)
							{
								character.position += CGPointExtension.ccp(offset, 0);
							}
						}
					}
					
					i += line.Length;
					total++;
				}
			}
			
			// Only apply this transformation for the LabelBMFont
			position = CGPointExtension.ccp(position.x, -anchorPointInPoints.y);
		}
		
		private int kerningAmountForFirst(short first, short second)
		{
			int ret = 0;
			// Uses the same packing as the configuration's kerning keys; for the first glyph prev
			// is -1, giving a negative key that matches no pair parsed with a non-negative first
			// id.
			int key = (first << 16) | (second & 0xffff);
			
			if (configuration_.kerningDictionary_ != null)
			{
				tCCKerningHashElement value;
				if (this.configuration_.kerningDictionary_.TryGetValue(key, out value))
				{
					ret = value.amount;
				}
			}
			return ret;
		}
		
		public void createFontChars(string str)
		{
			int nextFontPositionX = 0;
			int nextFontPositionY = 0;
			short prev = -1;
			int kerningAmount = 0;
			CGSize tmpSize = new CGSize();
			
			int longestLine = 0;
			int totalHeight = 0;
			int quantityOfLines = 1;
			char[] charSet = configuration_.characterSet;
			
			int stringLength = str.Length;
			
			if (stringLength == 0)
			{
				return;
			}
			
			// The last character is not counted, so a trailing line break adds no line.
			for (int i = 0; i < stringLength - 1; i++)
			{
				char c = str[i];
				if (c == '\n')
				{
					quantityOfLines++;
				}
			}
			
			
			totalHeight = configuration_.commonHeight_ * quantityOfLines;
			// Starts at commonHeight_ * (lines - 1) so the last line sits at 0, e.g. height 32 and
			// 3 lines give 64, 32 and 0.
			nextFontPositionY = -(configuration_.commonHeight_ - (configuration_.commonHeight_ * quantityOfLines));
			
			// Every existing sprite is hidden and given zero opacity first; only those reused
			// below are shown again.
			for (int j = 0; j <= children.count(); j++)
			{
				CCSprite character = getCharacterSprite(j);
				if (character != null)
				{
					character.setVisible(false, true);
					character.opacity = 0;
				}
			}
			
			for (int j = 0; j < stringLength; j++)
			{
				char c = str[j];
				short c2 = (short)c;
				
				CCSprite fontChar = getCharacterSprite(j);
				
				if (c == '\n')
				{
					nextFontPositionX = 0;
					nextFontPositionY -= configuration_.commonHeight_;
					continue;
				}
				
				// Characters outside the font's set are skipped without moving the pen or updating
				// prev.
				if (!Array.Exists<char>(charSet, delegate(char ch) { return ch == c; }))
				{
					ccMacros.CCLOGWARN(string.Format("CCLabelBMFont: Attempted to use character not defined in this bitmap: {0}", c.ToString()));
					continue;
				}
				
				kerningAmount = kerningAmountForFirst(prev, c2);
				
				tCCFontDefHashElement element;
				if (!configuration_.fontDefDictionary_.TryGetValue(c2, out element))
				{
					ccMacros.CCLOGWARN(string.Format("cocos2d: LabelBMFont: character not found {0}", c.ToString()));
					
				}
				else
				{
					ccBMFontDef fontDef = element.fontDef;
					
					Rect rect = fontDef.rect;
					rect = ccMacros.CC_RECT_PIXELS_TO_POINTS(rect);
					
					rect.x += imageOffset_.x;
					rect.y += imageOffset_.y;
					
					if (fontChar == null)
					{
						fontChar = CCSprite.spriteWithTexture(textureAtlas_.texture);
						addChild(fontChar, 0, j);
						fontChar.scale = scale;
					}
					else
					{
						fontChar.setVisible(true, true);
						fontChar.opacity = 255;
					}
					
					var frame = FNTConfigCache.GetFrame(this, fontDef);
					
					//The character to display has changed!!! We need to update the character frame location to use the frame matching the character.
					if (fontChar.displayFrame() != frame)
					{
						fontChar.setDisplayFrame(frame);
					}
					
					fontChar.setContentSize(rect.width, rect.height);
					
					int yOffset = configuration_.commonHeight_ - fontDef.yOffset;
					// The pen position plus the glyph offsets gives the sprite centre: half the
					// glyph width across, and half its height down from the line top.
					Vector2 fontPos = CGPointExtension.ccp(
						(float)nextFontPositionX + fontDef.xOffset + fontDef.rect.width * 0.5f + kerningAmount,
						(float)nextFontPositionY + yOffset - rect.height * 0.5f * ccMacros.CC_CONTENT_SCALE_FACTOR());
					
					fontChar.position = ccMacros.CC_POINT_PIXELS_TO_POINTS(fontPos);
					
					// update kerning
					nextFontPositionX += fontDef.xAdvance + kerningAmount;
					prev = c2;
					
					// Apply label properties
					fontChar.setOpacityModifyRGB(opacityModifyRGB_);
					
					// Color and opacity MUST be set AFTER calling setIsOpacityModifyRGB. Otherwise it will change the
					// color and opacity properties of each individual character, making them have different values.
					fontChar.color = color_;
					
					// Sprites shown above already have opacity 255, so only other values are
					// applied.
					if (opacity_ != 255)
					{
						fontChar.opacity = opacity_;
					}
					
					// longestLine is the widest pen advance over all lines and becomes the content
					// width.
					if (longestLine < nextFontPositionX)
					{
						longestLine = nextFontPositionX;
					}
				}
			}
			
			tmpSize.width = longestLine;
			tmpSize.height = totalHeight;
			
			setContentSize(ccMacros.CC_SIZE_PIXELS_TO_POINTS(tmpSize));
		}
		
		public CCSprite getCharacterSprite(int index)
		{
			// Looks a sprite up by its position in the child list, not by tag; an index out of
			// range gives null.
			if (index >= 0 && index < this.children.count())
			{
				return (CCSprite)this.children.objectAtIndex(index);
			}
			else
			{
				return null;
			}
		}
		
		public new string String
		{
			get { return string_; }
			set
			{
				if (string_ != value)
				{
					string_ = value;
					updateLabel();
				}
			}
		}
		
		//
		// CCRGBAProtocol
		
		public ccColor3B color
		{
			get { return color_; }
			set
			{
				color_ = value;
				foreach (CCSprite child in children)
				{
					child.color = color_;
				}
			}
		}

		public byte opacity
		{
			get { return opacity_; }
			set
			{
				if (opacity_ != value)
				{
					opacity_ = value;
					foreach (CCRGBAProtocol child in children)
					{
						child.opacity = opacity_;
					}
				}
			}
		}
		
		public override Vector2 anchorPoint
		{
			set
			{
				// Lays the label out again only on an actual change, since alignment and the final
				// position depend on the anchor.
				if (!CGGeometry.CGPointEqualToPoint(value, anchorPoint_))
				{
					base.anchorPoint = value;
					updateLabel();
				}
			}
		}
	}
}

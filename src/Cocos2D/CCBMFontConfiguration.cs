/*
 * Reads a text BMFont .fnt file once, in the private constructor reached through
 * configurationWithFNTFile. It keeps what a bitmap label needs: glyph definitions keyed by
 * character id, kerning amounts keyed by packed character pair, the line height, the atlas image
 * path and the set of defined characters. parseConfigFile reads the whole file and passes each
 * line to a helper chosen by the line's leading words. Every helper splits the line on '=' and
 * space and steps through the tokens by position, so each line's fields must appear in the order
 * the helper expects.
 */
using System.Collections.Generic;
using ApplicationServices;
using UnityEngine;

using Foundation;

namespace Cocos2D
{
	//
	// A BitmapFont Configuration used by the Label
	//
	public class CCBMFontConfiguration : NSObject
	{
		// Character Set defines the letters that actually exist in the font
		[SerializeField]
		protected char[] characterSet_;
		[SerializeField]
		protected string atlasName_;
		/// <summary>
		/// Holds glyph definitions keyed by character id; a repeated id in the file makes
		/// Dictionary.Add throw.
		/// </summary>
		public Dictionary<int, tCCFontDefHashElement> fontDefDictionary_;
		[SerializeField]
		public int commonHeight_;
		[SerializeField]
		public ccBMFontPadding padding_;
		/// <summary>
		/// Holds kerning amounts keyed by the packed pair (first &lt;&lt; 16) | (second &amp;
		/// 0xffff), the same packing the label uses for lookups.
		/// </summary>
		public Dictionary<int, tCCKerningHashElement> kerningDictionary_;
		
		private CCBMFontConfiguration(string FNTfile)
		{
			kerningDictionary_ = new Dictionary<int, tCCKerningHashElement>();
			fontDefDictionary_ = new Dictionary<int, tCCFontDefHashElement>();
			
			string characterSet = parseConfigFile(FNTfile);
			// Null means the file could not be read; characterSet_ then stays null and both
			// dictionaries stay empty.
			if (characterSet == null)
			{
				return;
			}
			
			characterSet_ = NSCharacterSet.characterSetWithCharactersInString(characterSet);
		}
		
		public char[] characterSet
		{
			get { return characterSet_; }
		}
		
		public string atlasName
		{
			get { return atlasName_; }
			set { atlasName_ = value; }
		}
		
		public static CCBMFontConfiguration configurationWithFNTFile(string FNTfile)
		{
			return new CCBMFontConfiguration(FNTfile);
		}
		
		private string parseConfigFile(string fntFile)
		{
			string fullpath = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(fntFile);
			NSError error;
			string contents = NSString.stringWithContentsOfFile(fullpath, NSStringEncoding.UTF8, out error);
			// Collects every parsed char id in file order, to become the character set.
			string validCharsString = string.Empty;
			if (contents == null)
			{
				Debug.LogError(string.Format("cocos2d: Error parsing FNTfile {0}: {1}", fntFile, error));
				return null;
			}
			
			NSArray lines = contents.componentsSeparatedByString("\n");
			foreach (string line in lines)
			{
				// These are prefix tests tried in order, so "chars c" must come before "char";
				// otherwise the count line would be parsed as a glyph.
				if (line.hasPrefix("info face"))
				{
				}
				else if (line.hasPrefix("common lineHeight"))
				{
					parseCommonArguments(line);
				}
				else if (line.hasPrefix("page id"))
				{
					parseImageFileName(line, fntFile);
				}
				else if (line.hasPrefix("chars c"))
				{
					
				}
				else if (line.hasPrefix("char"))
				{
					tCCFontDefHashElement element = new tCCFontDefHashElement();
					ccBMFontDef characterDefinition;
					parseCharacterDefinition(line, out characterDefinition);
					element.fontDef = characterDefinition;
					element.key = element.fontDef.charID;
					
					
					// Each glyph is stored under its numeric id, e.g. 'A' under 65.
					fontDefDictionary_.Add(element.key, element);
					validCharsString += element.fontDef.charID;
				}
				else if (line.hasPrefix("kerning first"))
				{
					parseKerningEntry(line);
				}
			}
			return validCharsString;
		}

		
		private void parseImageFileName(string line, string fntFile)
		{
			// page id=0 file="bitmapFontTest.png"
			string imagename = null;
			// The tokens for page id=0 file="x.png" are page, id, 0, file and "x.png", so five
			// steps land on the quoted file name.
			NSArray propertyList = line.componentsSeparatedByCharactersInSet(new char[] { '=', ' ' });
			System.Collections.IEnumerator enumerator = propertyList.objectEnumerator();
			// page
			enumerator.MoveNext();

			// id
			enumerator.MoveNext();
			
			// id value
			enumerator.MoveNext();
			
			// file
			enumerator.MoveNext();
			
			// file value
			enumerator.MoveNext();
			
			// Filename (possibly in quotes)
			imagename = (string)enumerator.Current;
			
			// Splitting on the quote mark gives empty, name, empty, so index 1 is the bare name;
			// this relies on the name being quoted.
			NSArray nameElements = imagename.componentsSeparatedByString("\"");
			imagename = (string)nameElements.objectAtIndex(1);
			string fntPath = fntFile.stringByDeletingLastPathComponent();
			// The image path is resolved next to the .fnt file, e.g. fonts/a.fnt with a.png gives
			// fonts/a.png.
			atlasName_ = fntPath.stringByAppendingPathComponent(imagename);
		}
		
		private void parseCommonArguments(string line)
		{
			// Height
			NSArray propertyList = line.componentsSeparatedByCharactersInSet(new char[] { '=', ' ' });
			System.Collections.IEnumerator enumerator = propertyList.objectEnumerator(); // 'common'
			string value = null;
			enumerator.MoveNext();
			
			// lineHeight
			enumerator.MoveNext();
			
			// http://www.angelcode.com/products/bmfont/doc/file_format.html : lineHeight prop : "This is the distance in pixels between each line of text.
			// The programmer must be sure to use this number for line spacing rather than any number internal to the font (which can very occasionally be different)."
			
			// value
			enumerator.MoveNext();
			// The third token is the lineHeight number, and only this value is kept in a field.
			value = (string)enumerator.Current;
			commonHeight_ = value.intValue();
			
			// base
			enumerator.MoveNext();
			
			// value (ignored)
			enumerator.MoveNext();
			
			// scaleW
			enumerator.MoveNext();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// scaleH
			enumerator.MoveNext();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
		}
		
		private void parseCharacterDefinition(string line, out ccBMFontDef characterDefinition)
		{
			characterDefinition = new ccBMFontDef();
			
			// ID
			NSArray propertyList = line.componentsSeparatedByCharactersInSet(new char[] { '=', ' ' });
			// Walks the tokens char, id, value, x, value and so on; each value is read, then the
			// next key token is stepped over before the value is converted, so every assignment
			// comes one MoveNext after its read.
			System.Collections.IEnumerator enumerator = propertyList.objectEnumerator();
			enumerator.MoveNext();
			
			// id
			enumerator.MoveNext();
			
			// value
			enumerator.MoveNext();
			string value = (string)enumerator.Current;
			
			// x
			enumerator.MoveNext();
			value = value.substringToIndex(value.rangeOfString(" ").location);
			characterDefinition.charID = (char)value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// y
			enumerator.MoveNext();
			// rect is the glyph's pixel rectangle in the atlas, filled as x, y, width and height
			// in file order.
			characterDefinition.rect.x = value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// width
			enumerator.MoveNext();
			characterDefinition.rect.y = value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// height
			enumerator.MoveNext();
			characterDefinition.rect.width = value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// xoffset
			enumerator.MoveNext();
			characterDefinition.rect.height = value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// yoffset
			enumerator.MoveNext();
			// xOffset, yOffset and xAdvance are narrowed to short.
			characterDefinition.xOffset = (short)value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			
			// xadvance
			enumerator.MoveNext();
			characterDefinition.yOffset = (short)value.intValue();
			
			// value
			enumerator.MoveNext();
			value = (string)enumerator.Current;
			characterDefinition.xAdvance = (short)value.intValue();
		}
		
		private void parseKerningEntry(string line)
		{
			NSArray kerningProperties = line.componentsSeparatedByCharactersInSet(new char[] { '=', ' ' });
			// Expects kerning first=A second=B amount=N, giving seven tokens that are walked in
			// that order.
			System.Collections.IEnumerator enumerator = kerningProperties.objectEnumerator();
			enumerator.MoveNext(); //skip the "kerning"
			enumerator.MoveNext(); //skip the "first"
			
			enumerator.MoveNext();
			string value = (string)enumerator.Current;
			int first = value.intValue();
			
			enumerator.MoveNext(); //skip the "second"
			enumerator.MoveNext();
			
			value = (string)enumerator.Current;
			int second = value.intValue();
			
			enumerator.MoveNext(); //skip the "amount"
			enumerator.MoveNext();
			
			value = (string)enumerator.Current;
			int amount = value.intValue();
			
			tCCKerningHashElement element = new tCCKerningHashElement();
			element.amount = amount;
			// Packs the pair into one int, e.g. first 65 and second 86 give 65 * 65536 + 86 =
			// 4259926; a pair repeated in the file makes Add throw.
			element.key = (first << 16) | (second & 0xffff);
			kerningDictionary_.Add(element.key, element);
		}
	}
}

using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Plist = Claunia.PropertyList;

namespace Foundation
{
	/// <summary>
	/// Reads property lists (XML, binary or ASCII) and writes XML ones through plist-cil. Values come
	/// back as int (integers), float (reals), bool, string, NSArray and NSDictionary; dates and data
	/// come back as plist-cil gives them. A uint is written as a string, since property lists have
	/// no unsigned type; Stats.getStatUInt parses that string back.
	/// </summary>
	public static class PropertyListSerializer
	{
		/// <summary>
		/// Adds the entries of a dictionary property list to dictionary; false, with nothing added,
		/// when the root is not a dictionary.
		/// </summary>
		public static bool LoadPlistFromText(string text, ref NSDictionary dictionary)
		{
			Plist.NSDictionary root = Parse(text) as Plist.NSDictionary;
			if (root == null)
			{
				return false;
			}
			foreach (var entry in root)
			{
				dictionary.setObject(FromPlist(entry.Value), entry.Key);
			}
			return true;
		}

		/// <summary>
		/// Appends the items of an array property list to array; false, with nothing added, when the
		/// root is not an array.
		/// </summary>
		public static bool LoadPlistFromText(string text, ref NSArray array)
		{
			Plist.NSArray root = Parse(text) as Plist.NSArray;
			if (root == null)
			{
				return false;
			}
			foreach (Plist.NSObject item in root)
			{
				array.addObject(FromPlist(item));
			}
			return true;
		}

		/// <summary>
		/// The root object of a property list file, or null when the file does not exist.
		/// </summary>
		public static object LoadPlistFromFile(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}
			return FromPlist(Plist.PropertyListParser.Parse(new FileInfo(path)));
		}

		/// <summary>
		/// Stores the dictionary as XML text under prefKey; save also writes the preferences out.
		/// </summary>
		public static bool SavePlistToPlayerPrefs(string prefKey, NSDictionary dictionary, bool save)
		{
			PlayerPrefs.SetString(prefKey, ToPlist(dictionary).ToXmlPropertyList());
			if (save)
			{
				PlayerPrefs.Save();
			}
			return true;
		}

		/// <summary>
		/// Writes rootObject as an XML property list; false when the file cannot be written (e.g. its
		/// folder is missing).
		/// </summary>
		public static bool SavePlistToFile(string path, object rootObject)
		{
			string xml = ToPlist(rootObject).ToXmlPropertyList();
			try
			{
				File.WriteAllText(path, xml);
			}
			catch (IOException)
			{
				return false;
			}
			return true;
		}

		private static Plist.NSObject Parse(string text)
		{
			return Plist.PropertyListParser.Parse(Encoding.UTF8.GetBytes(text));
		}

		private static object FromPlist(Plist.NSObject node)
		{
			if (node is Plist.NSNumber)
			{
				Plist.NSNumber number = (Plist.NSNumber)node;
				if (number.isBoolean())
				{
					return number.ToBool();
				}
				if (number.isInteger())
				{
					return number.ToInt();
				}
				return number.floatValue();
			}
			if (node is Plist.NSString)
			{
				return ((Plist.NSString)node).Content;
			}
			if (node is Plist.NSDictionary)
			{
				Plist.NSDictionary plistDictionary = (Plist.NSDictionary)node;
				NSDictionary dictionary = new NSDictionary(plistDictionary.Count);
				foreach (var entry in plistDictionary)
				{
					dictionary.setObject(FromPlist(entry.Value), entry.Key);
				}
				return dictionary;
			}
			if (node is Plist.NSArray)
			{
				Plist.NSArray plistArray = (Plist.NSArray)node;
				NSArray array = NSArray.arrayWithCapacity(plistArray.Count);
				foreach (Plist.NSObject item in plistArray)
				{
					array.addObject(FromPlist(item));
				}
				return array;
			}
			return node.ToObject();
		}

		/// <summary>
		/// Anything that is not a property-list value (or a uint) makes plist-cil throw.
		/// </summary>
		private static Plist.NSObject ToPlist(object value)
		{
			if (value is NSDictionary)
			{
				NSDictionary dictionary = (NSDictionary)value;
				Plist.NSDictionary plistDictionary = new Plist.NSDictionary(dictionary.count());
				foreach (string key in dictionary.allKeys())
				{
					plistDictionary.Add(key, ToPlist(dictionary.objectForKey(key)));
				}
				return plistDictionary;
			}
			if (value is NSArray)
			{
				NSArray array = (NSArray)value;
				Plist.NSArray plistArray = new Plist.NSArray(array.count());
				foreach (object item in array)
				{
					plistArray.Add(ToPlist(item));
				}
				return plistArray;
			}
			if (value is uint)
			{
				return new Plist.NSString(((uint)value).ToString(CultureInfo.InvariantCulture));
			}
			if (value is float)
			{
				// Through the float's shortest text, so 0.1f is written as 0.1, not 0.100000001490116.
				return new Plist.NSNumber(double.Parse(((float)value).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
			}
			return Plist.NSObject.Wrap(value);
		}
	}
}

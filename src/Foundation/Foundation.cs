/*
 * Maps Foundation-style classes onto .NET and Unity: path and string helpers wrap System.IO.Path
 * and string methods, NSUserDefaults stores values in PlayerPrefs, NSString reads text from
 * Resources, and NSSearchPathForDirectoriesInDomains builds folders under
 * Application.persistentDataPath. NSObject.performSelector runs through NSTimer, whose timers are
 * components on one shared game object, each driven by a coroutine. NSScanner walks a string with
 * one cursor that each successful scan advances and each failed scan leaves in place. NSSet keeps
 * objects in a list in insertion order and skips duplicates on add. NSNotificationCenter accepts
 * observers but keeps none.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Foundation
{
	public class NSNotificationCenter : NSObject
	{
		// Fields
		private static NSNotificationCenter defaultCenter_ = new NSNotificationCenter();

		// Methods
		public static NSNotificationCenter defaultCenter()
		{
			return defaultCenter_;
		}

		/// <summary>
		/// The registration is discarded, so no observer is ever called.
		/// </summary>
		public void addObserver(object notificationObserver, System.Action notificationSelector, string notificationName, object notificationSender)
		{
		}

		public void addObserver(object notificationObserver, System.Action<SHKSharer> notificationSelector, string notificationName, object notificationSender)
		{
		}

		public void removeObserver(object notificationObserver)
		{
		}

		public void removeObserver(object notificationObserver, string notificationName, object notificationSender)
		{
		}
	}

	public class NSObjCRuntime
	{
		public const int NSNotFound = 2147483647;

		public static System.Type NSClassFromString(string aClassName)
		{
			if (string.IsNullOrEmpty(aClassName))
			{
				return null;
			}
			// Type.GetType needs a name it can resolve, such as a namespace-qualified one;
			// otherwise it returns null.
			return System.Type.GetType(aClassName);
		}
	}

	[System.Serializable]
	public class NSObject : NSObjectProtocol
	{
		public virtual void dealloc()
		{
		}

		/// <summary>
		/// True for aClass and for every class it derives from.
		/// </summary>
		public bool isKindOfClass(System.Type aClass)
		{
			return aClass != null && aClass.IsInstanceOfType(this);
		}

		public virtual string description()
		{
			return ToString();
		}

		/// <summary>
		/// Shallow copy: fields are copied, objects they refer to are shared.
		/// </summary>
		public virtual object copy()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Runs aSelector once after delay seconds, on an NSTimer.
		/// </summary>
		public void performSelector(System.Action aSelector, float delay)
		{
			// The timer's own argument is dropped, and the target passed is not used by the timer.
			NSTimer.scheduledTimerWithTimeInterval(delay, this, timer => aSelector(), null, false);
		}

		/// <summary>
		/// True when the class has a public member of that name.
		/// </summary>
		public bool respondsToSelector(string aSelector)
		{
			// Any public member kind counts (method, property or field), and GetMember matches the
			// name case-sensitively by default.
			return GetType().GetMember(aSelector).Length > 0;
		}
	}

	public static class NSPathUtilities
	{
		/// <summary>
		/// Joins the base data path to the folder name with '/', the separator every platform
		/// accepts, as the folder names below use it too.
		/// </summary>
		public const char DirectorySeparatorChar = '/';
		/// <summary>
		/// Read once, when the class is first used.
		/// </summary>
		private static readonly string BaseDataPath = Application.persistentDataPath;

		private static string FolderInBaseDataFolder(string folder)
		{
			return BaseDataPath + DirectorySeparatorChar + folder;
		}

		public static NSArray NSSearchPathForDirectoriesInDomains(NSSearchPathDirectory directory, NSSearchPathDomainMask domainMask, bool expandTilde)
		{
			// Only the user domain with these three directories is handled, each giving an array
			// of one NSURL; every other combination throws NotSupportedException.
			if (domainMask == NSSearchPathDomainMask.User)
			{
				switch (directory)
				{
				case NSSearchPathDirectory.Document:
					return NSArray.arrayWithObjects(new object[] { new NSURL(FolderInBaseDataFolder("Documents")) });
				case NSSearchPathDirectory.Caches:
					return NSArray.arrayWithObjects(new object[] { new NSURL(FolderInBaseDataFolder("Library/Caches")) });
				case NSSearchPathDirectory.ApplicationSupport:
					return NSArray.arrayWithObjects(new object[] { new NSURL(FolderInBaseDataFolder("Library/Application Support")) });
				default:
					break;
				}
			}
			throw new System.NotSupportedException();
		}
	}

	public static class NSStringExtensions
	{
		public static bool isAbsolutePath(this string s)
		{
			return Path.IsPathRooted(s);
		}

		public static string lastPathComponent(this string s)
		{
			return Path.GetFileName(s);
		}

		public static string pathExtension(this string s)
		{
			return Path.GetExtension(s);
		}

		public static string stringByAppendingPathComponent(this string s, string aString)
		{
			// Path.Combine returns aString alone when aString is rooted.
			return Path.Combine(s, aString);
		}

		public static string stringByAppendingPathExtension(this string s, string ext)
		{
			// ChangeExtension replaces an existing extension instead of appending, so "a.txt" with
			// "png" gives "a.png".
			return Path.ChangeExtension(s, ext);
		}

		public static string stringByDeletingLastPathComponent(this string s)
		{
			// Cuts only the trailing file name, so "a/a" becomes "a".
			s = s.Substring(0, s.Length - lastPathComponent(s).Length);
			// TrimEnd removes every trailing separator of either kind.
			return s.TrimEnd(new char[] { '\\', '/' });
		}

		public static string stringByDeletingPathExtension(this string s)
		{
			if (Path.HasExtension(s))
			{
				// pathExtension includes the leading dot, so "icon.png" becomes "icon".
				s = s.Replace(pathExtension(s), string.Empty);
			}
			return s;
		}

		public static string stringByAppendingString(this string s, string aString)
		{
			return s + aString;
		}

		public static NSArray componentsSeparatedByString(this string s, string separator)
		{
			// StringSplitOptions.None keeps empty pieces, so "a,,b" split on "," gives three
			// components.
			return NSArray.arrayWithObjects(s.Split(new string[] { separator }, System.StringSplitOptions.None));
		}

		public static NSArray componentsSeparatedByCharactersInSet(this string s, params string[] separators)
		{
			return NSArray.arrayWithObjects(s.Split(separators, System.StringSplitOptions.None));
		}

		public static NSArray componentsSeparatedByCharactersInSet(this string s, params char[] separators)
		{
			return NSArray.arrayWithObjects(s.Split(separators, System.StringSplitOptions.None));
		}

		public static string substringToIndex(this string s, uint anIndex)
		{
			// Indexes at or past Length return the whole string, e.g. for "abc" an index of 3
			// returns "abc" and 2 returns "ab".
			if (anIndex >= s.Length)
			{
				return s;
			}
			return s.Substring(0, (int)anIndex);
		}

		public static NSRange rangeOfString(this string s, string aString)
		{
			if (string.IsNullOrEmpty(aString))
			{
				// An empty or null search string gives location 0 and length 0.
				return default(NSRange);
			}
			// When nothing is found, the location is NSNotFound.
			int location = s.IndexOf(aString);
			return new NSRange(location < 0 ? (uint)NSObjCRuntime.NSNotFound : (uint)location, (uint)aString.Length);
		}

		public static string stringByReplacingOccurrencesOfString(this string s, string target, string replacement)
		{
			return s.Replace(target, replacement);
		}

		public static bool hasPrefix(this string s, string aString)
		{
			if (string.IsNullOrEmpty(aString))
			{
				return false;
			}
			// StartsWith with a string argument compares using the current culture.
			return s.StartsWith(aString);
		}

		public static bool isEqualToString(this string s, string aString)
		{
			// The == operator compares contents ordinally, and two nulls are equal.
			return s == aString;
		}
	}

	public struct NSRange
	{
		public uint location;
		public uint length;

		public NSRange(uint loc, uint len)
		{
			location = loc;
			length = len;
		}
	}

	public class NSScanner : NSObject
	{
		// Fields
		private int currChar;
		private string stringToScan;

		// Constructors
		private NSScanner(string aString)
		{
			currChar = 0;
			// A null input scans as empty text, so every later scan fails at once.
			stringToScan = aString == null ? string.Empty : aString;
		}

		// Methods
		public bool scanString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}
			// A match must lie wholly within the remaining text; the cursor moves only on a match.
			if (currChar + s.Length > stringToScan.Length)
			{
				return false;
			}
			string token = stringToScan.Substring(currChar, s.Length);
			if (token == s)
			{
				currChar += token.Length;
				return true;
			}
			return false;
		}

		public static NSScanner scannerWithString(string aString)
		{
			return new NSScanner(aString);
		}

		public bool scanFloat(ref float floatValue)
		{
			int length = stringToScan.Length - currChar;
			// The number is the longest run of digits and dots from the cursor; a sign, exponent
			// or space ends it, so "12.5px" reads 12.5 and leaves the cursor on "p".
			for (int i = currChar; i < stringToScan.Length; i++)
			{
				char c = stringToScan[i];
				if (!char.IsDigit(c) && c != '.')
				{
					length = i - currChar;
					break;
				}
			}
			if (length <= 0)
			{
				floatValue = 0f;
				return false;
			}
			string number = stringToScan.Substring(currChar, length);
			// A run such as "1.2.3" still fails TryParse; the cursor then stays put and floatValue
			// is left at the 0 TryParse sets.
			if (float.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue))
			{
				currChar += length;
				return true;
			}
			return false;
		}

		public bool scanInteger(ref int value)
		{
			int length = stringToScan.Length - currChar;
			for (int i = currChar; i < stringToScan.Length; i++)
			{
				char c = stringToScan[i];
				// Only digits count, so a leading minus sign stops the run before any digit and
				// the call fails.
				if (!char.IsDigit(c))
				{
					length = i - currChar;
					break;
				}
			}
			if (length <= 0)
			{
				value = 0;
				return false;
			}
			string number = stringToScan.Substring(currChar, length);
			// A run of digits too large for int fails TryParse and leaves the cursor unchanged.
			if (int.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
			{
				currChar += length;
				return true;
			}
			return false;
		}

		public bool scanString(string s, ref string stringValue)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}
			if (currChar + s.Length > stringToScan.Length)
			{
				return false;
			}
			string token = stringToScan.Substring(currChar, s.Length);
			if (NSStringExtensions.isEqualToString(token, s))
			{
				if (stringValue != null)
				{
					stringValue = s;
				}
				currChar += token.Length;
				return true;
			}
			return false;
		}

		public bool isAtEnd()
		{
			// True once the cursor has passed the last character; empty text is at its end from
			// the start.
			return currChar > stringToScan.Length - 1;
		}
	}

	public class NSSet : NSObject, IEnumerable
	{
		// Fields
		private List<object> set;

		// Constructors
		public NSSet()
		{
			set = new List<object>();
		}

		// Methods
		public IEnumerator GetEnumerator()
		{
			// The enumerator reads the live list, so adding or removing during enumeration changes
			// what it visits.
			return new NSSetEnum(set);
		}

		public static NSSet setWithSet(NSSet aSet)
		{
			// The copy has its own list holding the same object references.
			NSSet result = setWithCapacity(aSet.count());
			result.set.AddRange(aSet.set);
			return result;
		}

		public int count()
		{
			return set.Count;
		}

		public object anyObject()
		{
			if (set.Count <= 0)
			{
				return null;
			}
			// Gives the earliest added object still present, or null when the set is empty.
			return set[0];
		}

		public bool containsObject(object anObject)
		{
			return member(anObject) != null;
		}

		public object member(object anObject)
		{
			// Find returns the first stored object whose Equals accepts anObject, or null when
			// none does.
			return set.Find(s => s.Equals(anObject));
		}

		public static NSSet setWithCapacity(int numItems)
		{
			NSSet result = new NSSet();
			result.initWithCapacity(numItems);
			return result;
		}

		private void initWithCapacity(int numItems)
		{
			set = new List<object>(numItems);
		}

		public void addObject(object anObject)
		{
			// List.Contains uses default equality, so equal objects are stored once.
			if (set.Contains(anObject))
			{
				return;
			}
			set.Add(anObject);
		}

		public void removeObject(object anObject)
		{
			set.Remove(anObject);
		}

		public void removeAllObjects()
		{
			set.Clear();
		}

		// Nested Types
		private class NSSetEnum : IEnumerator
		{
			private List<object> objects;
			/// <summary>
			/// Starts before the first element, so MoveNext must run before Current is read.
			/// </summary>
			private int position = -1;

			public NSSetEnum(List<object> list)
			{
				objects = list;
			}

			public bool MoveNext()
			{
				position++;
				return position < objects.Count;
			}

			public void Reset()
			{
				position = -1;
			}

			public object Current
			{
				get
				{
					try
					{
						return objects[position];
					}
					catch (System.ArgumentOutOfRangeException)
					{
						// Reading Current before MoveNext or past the end surfaces as
						// InvalidOperationException, the exception IEnumerator uses for that
						// state.
						throw new System.InvalidOperationException();
					}
				}
			}
		}
	}

	public static class NSString
	{
		public static string stringWithFormat(string format, string tok)
		{
			// Every "%@" is replaced by the same token, so "Level %@" with "3" gives "Level 3".
			return format == null ? null : format.Replace("%@", tok);
		}

		public static string stringWithContentsOfFile(string path, NSStringEncoding encoding, out NSError error)
		{
			error = null;
			// The path is a Resources path without file extension; the encoding argument is not
			// used.
			TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			if (asset == null)
			{
				// A missing asset gives null plus a new NSError; on success error stays null.
				error = new NSError();
				return null;
			}
			return asset.text;
		}

		public static string stringWithCapacity(uint capacity)
		{
			// The capacity is only a hint; the string starts empty.
			return string.Empty;
		}
	}

	/// <summary>
	/// Each timer is a component on one shared "NSTimers" object that is created on demand and,
	/// like a run loop, outlives scene loads.
	/// </summary>
	public class NSTimer : NSBehaviour
	{
		// Fields
		private const string GameObjectName = "NSTimers";
		private static GameObject m_GameObjectInstance;
		private bool m_Running;

		// Properties
		private static GameObject gameObjectInstance
		{
			get
			{
				// Unity's null test is also true for a destroyed object, so a new holder is made
				// after stop destroys the last timer with its holder.
				if (m_GameObjectInstance == null)
				{
					m_GameObjectInstance = new GameObject(GameObjectName);
					Object.DontDestroyOnLoad(m_GameObjectInstance);
				}
				return m_GameObjectInstance;
			}
		}

		// Methods
		private IEnumerator timerCoroutine(float seconds, object target, System.Action<NSTimer> step, bool repeats)
		{
			// Set before the first wait, so an invalidate at any time before a tick is seen when
			// that wait ends.
			m_Running = true;
			while (true)
			{
				yield return new WaitForSeconds(seconds);
				// invalidate takes effect only at the next tick: that tick's step is skipped and
				// the timer removes itself.
				if (!m_Running)
				{
					stop();
					yield break;
				}
				step(this);
				if (!repeats)
				{
					stop();
					yield break;
				}
			}
		}

		private void stop()
		{
			// The last timer destroys the whole holder object; otherwise only this component goes.
			lock (gameObjectInstance)
			{
				if (gameObjectInstance.GetComponents<NSTimer>().Length == 1)
				{
					Object.Destroy(gameObjectInstance);
				}
				else
				{
					Object.Destroy(this);
				}
			}
		}

		public static NSTimer scheduledTimerWithTimeInterval(float seconds, object target, System.Action<NSTimer> step, object userInfo, bool repeats)
		{
			NSTimer timer = GameObjectExtension.InstantiateAndAddTo<NSTimer>(gameObjectInstance, false);
			// The coroutine runs on the timer's own component, so destroying that component also
			// stops it.
			timer.StartCoroutine(timer.timerCoroutine(seconds, target, step, repeats));
			return timer;
		}

		public void invalidate()
		{
			// Only clears the flag; the timer stays until its current wait ends.
			m_Running = false;
		}
	}

	public class NSURL : NSObject
	{
		public NSURL(string URLString)
		{
			path = URLString;
		}

		public bool isFileURL
		{
			get
			{
				// Every NSURL here is treated as a file path, whatever its string.
				return true;
			}
		}

		public override string description()
		{
			return path;
		}

		public string path { get; private set; }

		/// <summary>
		/// Nothing sets scheme, so it stays null.
		/// </summary>
		public string scheme { get; private set; }

		public NSURL URLByAppendingPathComponent(string pathComponent)
		{
			return new NSURL(NSStringExtensions.stringByAppendingPathComponent(path, pathComponent));
		}
	}

	public class NSUserDefaults : NSObject
	{
		// Fields
		private static NSUserDefaults standardUserDefaults_;

		// Methods
		public static NSUserDefaults standardUserDefaults()
		{
			if (standardUserDefaults_ == null)
			{
				standardUserDefaults_ = new NSUserDefaults();
			}
			return standardUserDefaults_;
		}

		public void registerDefaults(NSDictionary dictionary)
		{
			if (dictionary == null)
			{
				return;
			}
			object value;
			foreach (string key in dictionary.allKeys())
			{
				value = dictionary.objectForKey(key);
				if (value == null)
				{
					// A null value becomes an empty string and is stored as a string default.
					value = string.Empty;
				}
				// A registered default applies only to a key that was never set; a stored value
				// wins.
				if (PlayerPrefs.HasKey(key))
				{
					continue;
				}
				// Values of other types, such as float or double, are skipped.
				if (value is bool)
				{
					setBool((bool)value, key);
				}
				else if (value is int)
				{
					setInteger((int)value, key);
				}
				else if (value is string)
				{
					setString((string)value, key);
				}
			}
		}

		public bool boolForKey(string defaultName)
		{
			// Bools are stored as 1 or 0; any nonzero int reads as true, and a missing key reads 0
			// and so false.
			return PlayerPrefs.GetInt(defaultName) != 0;
		}

		public int integerForKey(string defaultName)
		{
			return PlayerPrefs.GetInt(defaultName);
		}

		public string stringForKey(string defaultName)
		{
			// A missing key gives an empty string.
			return PlayerPrefs.GetString(defaultName);
		}

		public void setBool(bool value, string defaultName)
		{
			PlayerPrefs.SetInt(defaultName, value ? 1 : 0);
		}

		public void setInteger(int value, string defaultName)
		{
			PlayerPrefs.SetInt(defaultName, value);
		}

		public void setString(string value, string defaultName)
		{
			PlayerPrefs.SetString(defaultName, value);
		}

		public bool synchronize()
		{
			// Writes pending PlayerPrefs changes to disk; the result is true in every case.
			PlayerPrefs.Save();
			return true;
		}
	}

	public static class NSValueExtensions
	{
		public static bool boolValue(this object obj)
		{
			if (obj is bool)
			{
				return (bool)obj;
			}
			if (obj is int)
			{
				return (int)obj != 0;
			}
			// Only bool and int convert; every other type, including the string "true", gives
			// false.
			return false;
		}

		public static float floatValue(this object obj)
		{
			float result = 0f;
			if (obj is float)
			{
				return (float)obj;
			}
			if (obj is int)
			{
				// An int converts to float exactly only up to 2^24; larger values round.
				return (int)obj;
			}
			if (obj is string && float.TryParse((string)obj, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return 0f;
		}

		public static int intValue(this object obj)
		{
			int result = 0;
			if (obj is int)
			{
				return (int)obj;
			}
			// Strings parse with the invariant culture and NumberStyles.Any, so "1,000" reads as
			// 1000; a failed parse gives 0.
			if (obj is string && int.TryParse((string)obj, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return 0;
		}
	}
}

/*
 * String-keyed dictionary with read methods and mutating methods on one type. Lookups return null
 * for missing or null keys instead of throwing, and the indexer routes to objectForKey and
 * setObject. Contents load from and save to a Unity PlayerPrefs string or a file through
 * PropertyListSerializer. A load returns null when its source is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;

namespace Foundation {
    [Serializable]
    public class NSDictionary : NSObject { 
        Dictionary<string, object> dic;

        public NSDictionary() {
            dic = new Dictionary<string, object>();     
        }

        public NSDictionary(int numItems) {
            dic = new Dictionary<string, object>(numItems);
        }

        public object this[string aKey] {
            get {
                return objectForKey(aKey);
            }
            set {
                this.setObject(value, aKey);
            }
        }
        
        public string firstKeyForObject(object anObject)
        {
            // Compares values by object reference. When nothing matches, it returns null, because
            // the default pair has a null key. With several matches, Dictionary's enumeration
            // order decides which key comes first.
            var key = dic.FirstOrDefault(obj => obj.Value == anObject).Key;
            return key;
        }

        public static NSDictionary dictionaryWithContentsOfPlayerPrefs(string prefKey)
        {
			// A missing preference key gives null, which differs from a stored but empty
			// dictionary.
			if(!PlayerPrefs.HasKey(prefKey))
				return null;

			var str = PlayerPrefs.GetString(prefKey);
			NSDictionary dict = new NSDictionary();
			PropertyListSerializer.LoadPlistFromText(str, ref dict);
			return dict;
        }

        public bool writeToPlayerPrefs(string prefKey)
        {
            return PropertyListSerializer.SavePlistToPlayerPrefs(prefKey, this, true);
        }

		/// <summary>
		/// Returns an NSDictionary containing the keys and values from a Unity Resources file.
		/// Equivalent to Objective-C's initWithContentsOfFile method on NSDictionary.
		/// </summary>
		/// <param name="path">A path to a file or the name of a Unity Resource.</param>
        public static NSDictionary dictionaryWithContentsOfFile(string path) {
			string contents = null;
			// An absolute path is read from disk, and any other path is loaded as a Resources
			// TextAsset. Either missing source returns null.
			if(path.isAbsolutePath())
			{
	            if(!FileUtils.fileExists(path))
	                return null;

				contents = File.ReadAllText(path);
			}
			else
			{
                var xmlDoc = Resources.Load(path, typeof(TextAsset)) as TextAsset;
                if(xmlDoc == null)
                    return null;
				contents = xmlDoc.text;
			}

            NSDictionary dict = new NSDictionary();
            PropertyListSerializer.LoadPlistFromText(contents, ref dict);
            return dict;
        }
        
        /// <returns>The total number of objects</returns>
        public int count() {
            return dic.Count;
        }

        public IEnumerable<string> allKeys() {
            // Returns the live key collection, which reflects later changes. Enumerating it while
            // the dictionary is modified throws InvalidOperationException.
            return dic.Keys;
        }

        public NSArray allKeysForObject(object obj) {
            NSArray ret = NSArray.array();
            if(obj == null)
                return ret;

            // ContainsValue matches with Equals, but the loop below uses reference ==. An equal
            // but distinct value therefore passes this check and still yields no keys.
            if(!dic.ContainsValue(obj))
                return ret;

            foreach(var v in dic) {
                if(v.Value == obj) {
                    ret.addObject(v.Key);
                }
            }
            return ret;
        }

        public IEnumerable<object> allValues() {
            return dic.Values;
        }

        public object objectForKey(string aKey)
        {
            // Guards against null, because Dictionary.ContainsKey throws on a null key.
            if(aKey == null)
                return null;

            if(dic.ContainsKey(aKey))
                return dic[aKey];

            return null;
        }

        public object valueForKey(string aKey) {
            return this[aKey];
        }

        public new bool writeToFile(string path, bool flag = true) {
            return PropertyListSerializer.SavePlistToFile(path, this);
        }

        //// Mutable ////

        public void setObject(object anObject, string aKey) {
            // Overwrites an existing key instead of throwing as Dictionary.Add would. A null key
            // throws from ContainsKey.
            if(dic.ContainsKey(aKey))
                dic[aKey] = anObject;
            else
                dic.Add(aKey, anObject);
        }

        public void removeObjectForKey(string aKey) {
            // A missing key is ignored, because Remove returns false rather than throwing.
            dic.Remove(aKey);
        }

        public void removeAllObjects() {
            dic.Clear();
        }

        public void removeObjectsForKeys(NSArray keyArray) {
            // foreach casts each element to string, so a non-string element throws
            // InvalidCastException.
            foreach(string key in keyArray) {
                removeObjectForKey(key);
            }
        }

        //// End ////
    }

}

/*
 * List-backed array with read methods and mutating methods on the same type, so any instance can
 * be changed in place. Both constructors are private, so outside code gets instances through the
 * static factories. containsObject, indexOfObject and withDuplicatesRemoved match elements with
 * default Equals, while removeObject matches by reference. arrayWithContentsOfFile reads plist
 * text from an absolute file or from a Unity Resources TextAsset and hands it to
 * PropertyListSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Foundation
{
    [Serializable]
    public class NSArray:NSObject, IEnumerable
    {
        List<object> arr;

        NSArray()
        {
            arr = new List<object>();
        }

        NSArray(IEnumerable<object> array)
        {
            arr = new List<object>(array);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public object this[int index]
        {
            get {
                return arr[index];
            }
            set {
                arr[index] = value;
            }
        }

        public NSArray withDuplicatesRemoved() {
            // Distinct matches elements with default Equals. For example, elements a, b, a yield a
            // new array holding a and b.
            return new NSArray(arr.Distinct());
        }

        /// <summary>
        /// Keeps a reference to the live backing list rather than a copy. Changes made to the array
        /// during enumeration are therefore seen by this enumerator and are not detected.
        /// </summary>
        class NSArrayEnum : IEnumerator
        {
            List<object> objects;
            int position = -1;

            public NSArrayEnum(List<object> list)
            {
                objects = list;
            }

            object IEnumerator.Current {
                get {
                    return Current;
                }
            }

            public bool MoveNext()
            {
                position++;
                return (position < objects.Count);
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current {
                get {
                    try {
                        return objects[position];
                    }
                    catch (IndexOutOfRangeException) {
                        throw new InvalidOperationException();
                    }
                }
            }
            
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new NSArrayEnum(arr);
        }

        public static NSArray array()
        {
            return new NSArray();
        }

        public static NSArray arrayWithArray(NSArray array)
        {
            NSArray ret = new NSArray();
            // Builds a shallow copy: the new array holds the same element objects as the source.
            foreach(var element in array)
            {
                ret.addObject(element);
            }
            return ret;
        }

        public static NSArray arrayWithContentsOfFile(string aPath)
        {
            string contents = null;
            // An absolute path is read from disk, and any other path is treated as a Resources
            // name loaded as a TextAsset. If either source is missing, the method returns null
            // rather than an empty array.
            if(aPath.isAbsolutePath())
            {
                if(!FileUtils.fileExists(aPath))
                    return null;

                contents = File.ReadAllText(aPath);
            }
            else
            {
                var xmlDoc = Resources.Load(aPath, typeof(TextAsset)) as TextAsset;
                if(xmlDoc == null)
                    return null;
                contents = xmlDoc.text;
            }
            NSArray array = new NSArray();
            // The array is passed by ref, so the serializer can fill it or replace it.
            PropertyListSerializer.LoadPlistFromText(contents, ref array);
            return array;
        }

        public static NSArray arrayWithObjects(params object[] objects)
        {
            // The params array is copied into a new list, so later changes to the caller's array
            // do not reach this one.
            return new NSArray(new List<object>(objects));
        }

        public bool containsObject(object anObject)
        {
            return arr.Contains(anObject);
        }
        
        public int count()
        {
            return arr.Count;
        }
        
        public object lastObject()
        {
            // Returns null when the array is empty instead of throwing. A stored null element also
            // comes back as null.
            if(count() == 0)
                return null;
            return this[count()-1];
        }
        
        public object objectAtIndex(int index)
        {
            // An index outside 0..count-1 throws ArgumentOutOfRangeException from List.
            return arr[index];
        }
        
        public IEnumerator objectEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator reverseObjectEnumerator()
        {
            // Reverses a snapshot copy. The array keeps its own order, and later changes to the
            // array are not seen by the returned enumerator.
            var list = new List<object>(arr);
            list.Reverse();
            return list.GetEnumerator();
        }

        public int indexOfObject(object anObject)
        {
            // Returns the index of the first element that Equals the argument, or -1 when there is
            // none.
            return arr.IndexOf(anObject);
        }

        //// Mutable ////
        
        public static NSArray arrayWithCapacity(int numItems)
        {
            // Capacity only preallocates space, and the count starts at zero. The object
            // initializer replaces the list that the private constructor created.
            return new NSArray() { arr = new List<object>(numItems)};
        }
        
        public void addObject(object obj)
        {
            arr.Add(obj);
        }
        
        public void addObjectsFromArray(NSArray otherArray)
        {
            // A null argument is ignored, and the other array's elements are appended in their
            // order.
            if(otherArray == null)
                return;
            
            arr.AddRange(otherArray.arr);
        }
        
        public void insertObject(object anObject, int index)
        {
            // An index equal to count appends; a larger index or a negative one throws.
            arr.Insert(index, anObject);
        }
        
        public void removeAllObjects()
        {
            arr.Clear();
        }
        
        public void removeLastObject()
        {
            if(count() == 0)
                return;
            arr.RemoveAt(count()-1);
        }
        
        public void removeObject(object anObject)
        {
            // Matches with object reference equality and removes every occurrence. Equal values
            // held in distinct objects, such as two separate boxings of 5, are not removed.
            arr.RemoveAll (obj => obj == anObject);
        }

        public void removeObjectAtIndex(int index)
        {
            arr.RemoveAt(index);
        }
        
        public void removeObjectsInArray(NSArray otherArray)
        {
            // otherArray must not be null here, unlike in addObjectsFromArray, and each of its
            // elements removes all reference-equal matches.
            foreach(var obj in otherArray)
                removeObject(obj);
        }

        public void sortUsingFunction(Comparison<object> context)
        {
            // List.Sort is not stable, so elements that the comparison calls equal may change
            // their relative order.
            arr.Sort(context);
        }

        //// End ////
        
        public void ensureExtraCapacity (int capacity)
        {
            // Only grows the capacity. A smaller request leaves it unchanged, and the count is
            // never affected.
            if(capacity > arr.Capacity)
                arr.Capacity = capacity;
        }

        public void appendObject(object anObject) {
            // Has the same effect as addObject.
            arr.Add(anObject);
        }
	}
}

/*
 * Static helpers that build, compare and parse points, sizes and rectangles. Points map to Unity's
 * Vector2, rectangles to Unity's Rect, and sizes use the CGSize struct. The three zero properties
 * are built through the matching Make functions. The FromString parsers strip braces and spaces,
 * split on commas and parse each piece with the invariant culture. When a piece fails to parse,
 * they return the matching zero value.
 */
using System;
using System.Linq;
using System.Globalization;
using UnityEngine;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;

namespace ApplicationServices
{
    public class CGGeometry
    {
        static string FormatFromStringErrorMessage(string type, string aString)
        {
            return string.Format("Could not load {0} from following string, wrong format: {1}", type, aString);
        }

        public static Vector2 CGPointZero
        {
            get {
            return Vector2.zero;
            }
        }
        
        public static Rect CGRectZero
        {
            get {
            return CGRectMake(0f, 0f, 0f, 0f);
            }
        }
        
        public static CGSize CGSizeZero
        {
            get {
            return CGSizeMake(0f, 0f);
            }
        }

        public static Vector2 CGPointMake(float x, float y)
        {
            return new Vector2(x,y);
        }
        
        public static bool CGPointEqualToPoint(Vector2 point1, Vector2 point2)
        {
            // Uses Unity's Vector2 ==, which counts points as equal within a small tolerance
            // rather than comparing exactly.
            return point1 == point2;
        }

        public static Rect CGRectMake(float x, float y, float width, float height)
        {
            return new Rect(x, y,width, height);
        }
        
        public static bool CGSizeEqualToSize(CGSize size1, CGSize size2)
        {
            // Compares both components with exact float equality, unlike the tolerant point
            // comparison above.
            return size1.width == size2.width && size1.height == size2.height;
        }
        
        public static CGSize CGSizeMake(float width, float height)
        {
            return new CGSize(width, height);
        }
        
        public static Vector2 CGPointFromString(string aString)
        {
            string s = aString;
            // Example: "{ 3.5, 4 }" becomes "3.5,4", which splits into "3.5" and "4" and gives
            // (3.5, 4).
            s = s.Replace("{",string.Empty);
            s = s.Replace("}",string.Empty);
            s = s.Replace(" ",string.Empty);
            string[] coords = s.Split(',');

            float x, y;

            // Both pieces must parse, or the result is CGPointZero. NumberStyles.Any with the
            // invariant culture treats '.' as the decimal point whatever the device locale is.
            if(!(float.TryParse(coords[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                && float.TryParse(coords[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y)))
            {
                return CGPointZero;
            }

            return CGPointMake(x, y);
        }

        public static Rect CGRectFromString(string aString)
        {
            string s = aString;
            s = s.Replace("{",string.Empty);
            s = s.Replace("}",string.Empty);
            s = s.Replace(" ",string.Empty);
            string[] coords = s.Split(',');
            
            float x, y, width, height;
            
            // Pieces are read as x, y, width, height to match CGRectMake. Because every brace is
            // removed, the nested form "{{0, 0}, {10, 20}}" flattens to "0,0,10,20".
            if(!(    float.TryParse(coords[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                &&    float.TryParse(coords[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y)
                &&    float.TryParse(coords[2], NumberStyles.Any, CultureInfo.InvariantCulture, out width)
                &&    float.TryParse(coords[3], NumberStyles.Any, CultureInfo.InvariantCulture, out height)))
            {
                return CGRectZero;
            }

            return CGRectMake(x, y, width, height);
        }
        
        public static CGSize CGSizeFromString(string aString)
        {
            string s = aString;
            s = s.Replace("{",string.Empty);
            s = s.Replace("}",string.Empty);
            s = s.Replace(" ",string.Empty);
            string[] coords = s.Split(',');
            
            float width, height;
            
            // Only the first two pieces are read, and any further pieces are ignored.
            if(!(    float.TryParse(coords[0], NumberStyles.Any, CultureInfo.InvariantCulture, out width)
                &&    float.TryParse(coords[1], NumberStyles.Any, CultureInfo.InvariantCulture, out height)))
            {
                return CGSizeZero;
            }
            
            return CGSizeMake(width, height);
        }

        public static bool CGRectContainsPoint(Rect rect, Vector2 point)
        {
            // Rect.Contains counts points on the minimum edges as inside and points on the maximum
            // edges as outside.
            return rect.Contains(point);
        }
    }

}

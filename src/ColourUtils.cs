/*
 * Parses colour strings such as "{255,128,0}" into cocos2d colour structs with NSScanner. All
 * three methods accept the same shape: "{", one number, further ", number" pairs, then "}" with
 * nothing after it. Any mismatch returns the method's starting colour: black, with opaque alpha
 * for the four-component types. Integer components are clamped to 0..255 and float components to
 * 0..1.
 */
using System.Linq;
using UnityEngine;
using Foundation;
using Cocos2D;

public class ColourUtils : NSObject
{
	public ColourUtils ()
	{
	}
	
	public static ccColor3B ccColor3BFromString(string colourStringToConvert)
	{
	    // Returned as it is on any parse failure.
	    ccColor3B colour = ccColor3B.ccBLACK;
	    
	    NSScanner scanner = NSScanner.scannerWithString(colourStringToConvert);
	    
	    if (!scanner.scanString("{")) {
	        return colour;
	    }  
      
	    int[] values = new int[3];
		uint scannedValues = 0;
	    // The post-increment stores the first value at index 0 and leaves the count at 1.
	    if (!scanner.scanInteger(ref values[scannedValues++])) {
	        return colour;
	    }
	    
	    while (true) {
		    if (scanner.scanString("}")) {
		        break;
		    }   
		    
		    // Checked before another value is read, so a surplus value such as "{1,2,3,4}" fails
		    // here instead of writing past the array.
		    if (scannedValues == 3) {
		        return colour;
		    }
		    
		    if (scanner.scanString(",")) {
			    if (!scanner.scanInteger(ref values[scannedValues++])) {
			        return colour;
			    }
		    } else {
		        return colour;
		    }
	    }
	    
	    // Trailing text after the closing brace, as in "{1,2,3}x", rejects the whole string.
	    if (!scanner.isAtEnd()) {
	        return colour;
	    }
	    
		// For example, 300 becomes 255 and −5 becomes 0. Components that were not supplied stay 0
		// from the array's initial values.
		colour.r = (byte)(Mathf.Max(0, Mathf.Min(values[0], 0xFF)));
		colour.g = (byte)(Mathf.Max(0, Mathf.Min(values[1], 0xFF)));
		colour.b = (byte)(Mathf.Max(0, Mathf.Min(values[2], 0xFF)));
	    
	    return colour;    
	}
	
	public static ccColor4B ccColor4BFromString(string colourStringToConvert)
	{
	    ccColor4B colour = ccColor4B.ccc4(0, 0, 0, 0xFF);
	    
	    NSScanner scanner = NSScanner.scannerWithString(colourStringToConvert);
	    
	    if (!scanner.scanString("{")) {
	        return colour;
	    }  

	    int[] values = new int[4];
		uint scannedValues = 0;
	    if (!scanner.scanInteger(ref values[scannedValues++])) {
	        return colour;
	    }
	    
	    while (true) {
		    if (scanner.scanString("}")) {
		        break;
		    }
		    
		    if (scannedValues == 4) {
		        return colour;
		    }
		    
		    if (scanner.scanString(",")) {
			    if (!scanner.scanInteger(ref values[scannedValues++])) {
			        return colour;
			    }
		    } else {
		        return colour;
		    }
	    }
	    
	    if (!scanner.isAtEnd()) {
	        return colour;
	    }
	    
		colour.r = (byte)(Mathf.Max(0, Mathf.Min(values[0], 0xFF)));
		colour.g = (byte)(Mathf.Max(0, Mathf.Min(values[1], 0xFF)));
		colour.b = (byte)(Mathf.Max(0, Mathf.Min(values[2], 0xFF)));
		// A three-value string such as "{255,0,0}" leaves values[3] at 0, so alpha becomes 0, not
		// the default 255.
		colour.a = (byte)(Mathf.Max(0, Mathf.Min(values[3], 0xFF)));
	    
	    return colour;    
	}
	
	public static ccColor4F ccColor4FFromString(string colourStringToConvert)
	{
	    ccColor4F colour = new ccColor4F(0f, 0f, 0f, 1f);
	    
	    NSScanner scanner = NSScanner.scannerWithString(colourStringToConvert);
	    
	    if (!scanner.scanString("{")) {
	        return colour;
	    }  

	    float[] values = new float[4];
		uint scannedValues = 0;
	    if (!scanner.scanFloat(ref values[scannedValues++])) {
	        return colour;
	    }
	    
	    while (true) {
		    if (scanner.scanString("}")) {
		        break;
		    }     
		    
		    if (scannedValues == 4) {
		        return colour;
		    }
		    
		    if (scanner.scanString(",")) {
			    if (!scanner.scanFloat(ref values[scannedValues++])) {
			        return colour;
			    }
		    } else {
		        return colour;
		    }
	    }
	    
	    if (!scanner.isAtEnd()) {
	        return colour;
	    }
	    
		// For example, 1.5 becomes 1 and −0.2 becomes 0.
		colour.r = Mathf.Max(0f, Mathf.Min(values[0], 1f));
		colour.g = Mathf.Max(0f, Mathf.Min(values[1], 1f));
		colour.b = Mathf.Max(0f, Mathf.Min(values[2], 1f));
		colour.a = Mathf.Max(0f, Mathf.Min(values[3], 1f));
	    
	    return colour;    
	}	
}

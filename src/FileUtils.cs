using System.Linq;
using Foundation;
using Cocos2D;

public class FileUtils : NSObject
{
	public FileUtils ()
	{
	}
	
	public static bool fileExists(string filePath)
	{
		NSFileManager fileManager = NSFileManager.defaultManager;
		return fileManager.fileExistsAtPath(filePath);
	}
	
	public static string documentsDirectory { 
		get {
			// Assumes the search returns at least one user documents folder; index 0 is used.
			NSArray documentsDirs = NSPathUtilities.NSSearchPathForDirectoriesInDomains(NSSearchPathDirectory.Document, NSSearchPathDomainMask.User, true);
			string documentDirectory = (string)(documentsDirs[0]);
				
			return documentDirectory;				
		}
	}
		
	/// Provides a path for the specified file in the documents directory
	public static string documentsFilePath(string documentsFileName)
	{
		// Absolute paths are returned unchanged, so this works for both relative names and full
		// paths.
		if (NSStringExtensions.isAbsolutePath(documentsFileName)) {
			return documentsFileName;
		}
		
		string pathToWrite = FileUtils.documentsDirectory;
		pathToWrite = NSStringExtensions.stringByAppendingPathComponent(pathToWrite, documentsFileName);
		
		return pathToWrite;
	} 
	
	/// This method provides documents functionality (see documentsFilePath:) with a
	/// specific fallback parameter.
	/// The purpose of this method is to check if a file exists in the documents directory,
	/// in which case it provides the documents file path, and if it doesn't it provides a fallback (which
	/// really should) be the same file just from the static directory. Essentially, this method
	/// allows a fallback if the file doesn't exist in the documents directory.
	public static string documentsFilePathIfExistsFallbackFileName(string documentsFileName, string fallbackFileName)
	{
		// The fallback is returned without checking that it exists.
		string documentsFilePath = FileUtils.documentsFilePath(documentsFileName);
		if (fileExists(documentsFilePath)) {
			return documentsFilePath;
		}
		
		return fallbackFileName;
	}
}

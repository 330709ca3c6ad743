using System;
using System.IO;
using UnityEngine;

namespace Foundation
{
	/// <summary>
	/// Where each resource file lives: its file name, extension included, mapped to its Resources
	/// path (folder under the Resources root plus the name without extension, as Resources.Load
	/// takes it). Built on first use by listing the Resources folder, and again only if that folder
	/// changes. When two folders hold the same file name, the first path in ordinal order wins.
	/// </summary>
	public static class NSResources
	{
		private static NSDictionary sharedListing_;
		private static string listedFolder_;

		public static NSDictionary SharedListing
		{
			get
			{
				string root = EngineHost.ResourcesPath;
				if (sharedListing_ == null || listedFolder_ != root)
				{
					sharedListing_ = listingOfFolder(root);
					listedFolder_ = root;
				}
				return sharedListing_;
			}
		}

		/// <summary>
		/// Empty when the folder does not exist.
		/// </summary>
		private static NSDictionary listingOfFolder(string root)
		{
			NSDictionary listing = new NSDictionary();
			if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
			{
				return listing;
			}
			string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string name = Path.GetFileName(file);
				if (listing.objectForKey(name) != null)
				{
					continue;
				}
				string relativePath = Path.GetRelativePath(root, file).Replace('\\', '/');
				listing.setObject(Path.ChangeExtension(relativePath, null), name);
			}
			return listing;
		}
	}
}

/*
 * Keeps one shared component, kept alive across scene loads, that maps image paths with their
 * suffix stripped to loaded CCTexture2D objects, so loading the same image again returns the
 * cached texture. addImage and addPVRImage resolve the path through the shared file utils, build a
 * texture from a UIImage and store it under the stripped path. The remove methods dealloc each
 * texture before dropping its keys. textures_ is created in init, so every other member assumes
 * init has already run.
 */
using System;
using Cocos2D;
using UnityEngine;
using UIKit;
using Foundation;

public class CCTextureCache : NSBehaviour
{
	private const string SingletonName = "Texture Cache (Cocos2D)";
	private static CCTextureCache sharedTextureCache_;

	[SerializeField] protected NSDictionary textures_;

	public void removeAllTextures(NSArray texturesToKeep)
	{
		// We cannot change the collection while we are iterating over it,
		// so the textures to remove are collected first.

		if (texturesToKeep == null) {
			return;
		}

		NSArray texturesToRemove = NSArray.array();
		// The lock is taken on the dictionary itself and held through the removals, since
		// removeTexture runs inside it.
		lock (textures_) {
			foreach (CCTexture2D tex in textures_.allValues()) {
				if (!texturesToKeep.containsObject(tex)) {
					texturesToRemove.addObject(tex);
				}
			}
			foreach (CCTexture2D texture in texturesToRemove) {
				// removeTexture deallocs the texture and drops every key that maps to it, so a
				// texture cached under two paths is handled once.
				removeTexture(texture);
			}
		}
	}

	public static CCTextureCache sharedTextureCache()
	{
		if (sharedTextureCache_ == null) {
			// Created on the first call and marked DontDestroyOnLoad; dealloc clears the static
			// field, so a later call builds a fresh instance.
			sharedTextureCache_ = GameObjectExtension.InstantiateAndAddTo<CCTextureCache>(SingletonName, true);
			UnityEngine.Object.DontDestroyOnLoad(sharedTextureCache_.gameObject);
		}

		return sharedTextureCache_;
	}

	protected override void init()
	{
		base.init();

		textures_ = new NSDictionary(10);
	}

	public override string description()
	{
		return string.Format("<{0} = {1} | num of textures =  {2} | keys: {3}>", typeof(CCTextureCache), this, textures_.count(),
							 textures_.allKeys());
	}

	public override void dealloc()
	{
		ccMacros.CCLOG(string.Format("cocos2d: deallocing {0}", this));

		sharedTextureCache_ = null;

		base.dealloc();
	}

	public CCTexture2D addImage(string path)
	{
		CCTexture2D textureToAdd = null;

		// remove possible suffix to find the required texture in the dictionary!
		path = Cocos2D.CCFileUtils.sharedFileUtils().removeSuffixFromFile(path);
		// A cache hit is returned at once, with no file lookup.
		textureToAdd = (CCTexture2D)textures_.objectForKey(path);

		if (textureToAdd == null)
		{
			string lowerCase = path.ToLower();
			// The test runs on a lowercased copy so ".PVR" matches too, while the unchanged path
			// stays the dictionary key.
			if (lowerCase.EndsWith(".pvr") || lowerCase.EndsWith(".pvr.gz") || lowerCase.EndsWith(".pvr.ccz"))
			{
				textureToAdd = addPVRImage(path);
			}
			else
			{
				ccResolutionType resolutionType;
				// resolutionType is filled in by the file utils and handed to the texture.
				string fullpath = Cocos2D.CCFileUtils.sharedFileUtils().fullPathFromRelativePath(path, out resolutionType);

				UIImage img = new UIImage(fullpath);
				textureToAdd = new CCTexture2D();
				textureToAdd.initWithCGImage(img.CGImage, resolutionType);
				if (textureToAdd != null)
					textures_.setObject(textureToAdd, path);
				else
					ccMacros.CCLOG(string.Format("cocos2d: Couldn't add image:{0} in CCTextureCache", path));
			}
		}

		return textureToAdd;
	}

	public void removeAllTextures()
	{
		// Every cached texture is dealloc'd, including any still referenced elsewhere.
		foreach (CCTexture2D texture in textures_.allValues())
			texture.dealloc();

		textures_.removeAllObjects();
	}

	public void removeTexture(CCTexture2D tex)
	{
		if (tex==null)
			return;
		
		// Keys are gathered before the dealloc, since the same texture may sit under several keys.
		NSArray keys = textures_.allKeysForObject(tex);
		
		tex.dealloc();
		
		for (int i=0;i<keys.count();i++)			
			textures_.removeObjectForKey((string) keys[i]);
	}

	public void removeTextureForKey(string name)
	{
		if (string.IsNullOrEmpty(name))
			return;

		CCTexture2D tex = (CCTexture2D)textures_.objectForKey(name);

		if (tex != null)
			tex.dealloc();
		
		// The key is removed even when it held no texture.
		textures_.removeObjectForKey(name);
	}

	public CCTexture2D textureForKey(string key)
	{
		if (string.IsNullOrEmpty(key))
			return null;

		return (CCTexture2D)textures_[key];
	}

	CCTexture2D addPVRImage(string path)
	{
		path = Cocos2D.CCFileUtils.sharedFileUtils().removeSuffixFromFile(path);
		// The path is stripped and looked up again, so a direct call with a cached path returns
		// the existing texture.
		CCTexture2D tex = (CCTexture2D) textures_.objectForKey(path);

		if (tex != null)
		{
			return tex;
		}

		ccResolutionType resolutionType;
		string fullpath = Cocos2D.CCFileUtils.sharedFileUtils().fullPathFromRelativePath(path, out resolutionType);
		tex = new CCTexture2D();
		tex.initWithCGImage(new UIImage(fullpath).CGImage, resolutionType);

		if (tex != null)
			textures_.setObject(tex,path);
		else
			ccMacros.CCLOG("cocos2d: Couldn't add PVRImage:%@ in CCTextureCache",path);

		return tex;
	}
}

/*
 * Holds named numeric statistics in a shared NSDictionary and persists them to PlayerPrefs. The
 * single instance is created when the type is first used. Its constructor loads the saved
 * dictionary, or creates an empty one and saves it at once. Getters return 0 for a missing name
 * and the increment methods read through them, so a new stat starts counting from zero. Changes
 * stay in memory until saveStats is called.
 */
using System;
using System.Text;
using UnityEngine;
using System.Globalization;
using Foundation;
using Cocos2D;

public class Stats : NSObject
{
    protected NSDictionary stats_;

    #region Singleton
    public Stats ()
    {
        initStats();
    }

    private static Stats sharedInstanceStats = new Stats();

    public static Stats sharedInstance()
    {
        lock (sharedInstanceStats)
        {
            return sharedInstanceStats;
        }
    }
    #endregion
    
    #region Public members
    /// <summary>
    /// Logs every entry as a float, whatever type it was stored as.
    /// </summary>
    public void dumpInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Stats");
        
        foreach(string key in stats_.allKeys()) {
            sb.AppendLine(string.Format("{0}: {1}", key, stats_.objectForKey(key).floatValue()));
        }
        
        ccMacros.CCLOG(sb.ToString());
    }
    
    public void saveStats()
    {
        ccMacros.CCLOG("Stats save stats");
        
        string statsFilePath = Stats.statsFilePath();
        
        if (stats_.writeToPlayerPrefs(statsFilePath)) {
            ccMacros.CCLOG("Stats stats file saved");
        } else {
            ccMacros.CCLOGWARN("Stats stats file could not be saved!");
        }
    }
    
    /// <summary>
    /// Removes the saved entry, then reinitialises; initStats creates and saves an empty dictionary
    /// if nothing can be read back.
    /// </summary>
    public void deleteStats()
    {
        ccMacros.CCLOG("Stats delete stats");
        
        deleteStatsFile();
        initStats();
    }
    
    public static void deleteStatsFile()
    {
        ccMacros.CCLOG("Stats delete stats file");
        
        string statsFilePath = Stats.statsFilePath();
        if (PlayerPrefs.HasKey(statsFilePath)) {
            PlayerPrefs.DeleteKey(statsFilePath);
            ccMacros.CCLOG("Stats stats file deleted");
        }
    }
    
    /// <summary>
    /// The PlayerPrefs key is the path from cacheDirectory with "Stats.archive" appended.
    /// </summary>
    public static string statsFilePath()
    {
        string path = cacheDirectory().stringByAppendingPathComponent("Stats.archive");
        return path;
    }
    
    #region stats
    public int getStatInt(string statName)
    {
        if (stats_.objectForKey(statName) != null) {
            // This converts the stored object, so a boxed number or a numeric string (as reloaded
            // from PlayerPrefs) is accepted.
            return Convert.ToInt32(stats_.objectForKey(statName), CultureInfo.InvariantCulture);
        }
        
        return 0;
    }
    
    public void setStatIntValue(string statName, int value)
    {
        stats_.setObject((object)value, statName);
    }
    
    /// <summary>
    /// Reads, adds and stores back through the getter and setter, so a missing stat starts from 0.
    /// </summary>
    public void incrementStatIntValue(string statName, int deltaValue)
    {
        int value = getStatInt(statName);
        setStatIntValue(statName, value + deltaValue);
    }
    
    /// <summary>
    /// Numeric strings, as reloaded from storage, are parsed and the uint result is written back,
    /// so later reads skip the parse. Any other stored value must already be a boxed uint for the
    /// unboxing cast to succeed.
    /// </summary>
    public uint getStatUInt(string statName)
    {
        if (stats_.objectForKey(statName) == null) {
            return 0;
        }
        
        object obj = stats_.objectForKey(statName);
        int intObj;
        
        if (obj is string
            && Int32.TryParse((string)obj, NumberStyles.Any, CultureInfo.InvariantCulture,  out intObj)) {
            stats_[statName] = obj = (uint)intObj;
        }
        
        return (uint)obj;
    }
    
    public void setStatUIntValue(string statName, uint value)
    {
        stats_.setObject((object)value, statName);
    }
    
    public void incrementStatUIntValue(string statName, uint deltaValue)
    {
        uint value = getStatUInt(statName);
        setStatUIntValue(statName, value + deltaValue);
    }
    
    public float getStatFloat(string statName)
    {
        if (stats_.objectForKey(statName) != null) {
            return Convert.ToSingle(stats_.objectForKey(statName), CultureInfo.InvariantCulture);
        }
        
        return 0.0f;
    }
    
    public void setStatFloatValue(string statName, float value)
    {
        stats_.setObject((object)value, statName);
    }
    
    public void incrementStatFloatValue(string statName, float deltaValue)
    {
        float value = getStatFloat(statName);
        setStatFloatValue(statName, value + deltaValue);
    }
    #endregion
    #endregion
    
    #region Private members
    void initStats()
    {
        ccMacros.CCLOG("Stats initStats");
        
        string statsFilePath = Stats.statsFilePath();
        
        stats_ = NSDictionary.dictionaryWithContentsOfPlayerPrefs(statsFilePath);
        bool saveStats = false;
        // The fresh dictionary is saved at once, so the stored entry exists from the first run.
        if (stats_ == null) {
            ccMacros.CCLOG("Stats no stats file found, creating a new one");
            stats_ = new NSDictionary();
            saveStats = true;
        }
        
        if (saveStats) {
            this.saveStats();
        }
    }
    
    public static string cacheDirectory()
    {
        string bundleId = NSBundle.mainBundle().bundleIdentifier();
        NSArray dirPaths = NSPathUtilities.NSSearchPathForDirectoriesInDomains(
            NSSearchPathDirectory.ApplicationSupport, 
            NSSearchPathDomainMask.User, true);
        
        // Uses the first user Application Support directory returned and appends the bundle
        // identifier.
        string path = ((NSURL)dirPaths.objectAtIndex(0)).path.stringByAppendingPathComponent(bundleId); 
        return path;
    }
    #endregion
}

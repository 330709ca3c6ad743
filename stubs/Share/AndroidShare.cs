// Stand-in for the device's share sheet (the AndroidShare plugin): instead of sharing, it writes the
// image and the message (textAndLink; text is the subject a share sheet would add) under
// Application.persistentDataPath, named from filePrefix and the time.
using System;
using System.IO;
using UnityEngine;

public static class AndroidShare
{
	public static void Share(string text, string textAndLink, string filePrefix, byte[] png)
	{
		string path = Path.Combine(Application.persistentDataPath, filePrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
		File.WriteAllBytes(path + ".png", png);
		File.WriteAllText(path + ".txt", textAndLink);
	}
}

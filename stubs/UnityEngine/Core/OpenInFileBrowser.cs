// Stand-in for the Unity community script OpenInFileBrowser: shows a folder in the desktop's file browser.
using System;
using System.Diagnostics;

public static class OpenInFileBrowser
{
	public static void Open(string path)
	{
		try
		{
			Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Cannot open " + path + ": " + e.Message);
		}
	}
}

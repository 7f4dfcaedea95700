// Stand-in for Unity's Application, Debug, Time, SystemInfo, HideFlags and the inspector attributes that the game's code
// uses.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static partial class Application
	{
		// UNITY_DATA_PATH and UNITY_PERSISTENT_DATA_PATH (tests and CI) or the player's folder and the user's
		public static string dataPath
		{
			get { return Folder("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Data")); }
		}

		public static string persistentDataPath
		{
			get { return Folder("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "UnMech3")); }
		}

		static string Folder(string variable, string fallback)
		{
			string path = Environment.GetEnvironmentVariable(variable);
			path = string.IsNullOrEmpty(path) ? fallback : path;
			Directory.CreateDirectory(path);
			return path;
		}

		public static string version { get { return "1.0"; } }

		public static int targetFrameRate { get; set; } = -1;

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		// the player's window always has the focus
		public static bool isFocused { get { return true; } }

		public static void Quit() { EngineLoop.quitRequested = true; }
	}

	public static partial class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

		// lines in the editor's scene view: nothing is drawn
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public static partial class Time
	{
		// a fixed step, so that runs repeat exactly; one FixedUpdate a frame
		public static float deltaTime { get { return 0.02f; } }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			time += deltaTime;
		}
	}

	public static partial class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13,
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute() { }
		public SpaceAttribute(float height) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static partial class SceneManager
	{
		internal static Scene activeScene;

		public static Scene GetActiveScene() { return activeScene; }

		// takes effect at the end of the frame: the objects not kept by DontDestroyOnLoad go, the host builds the scene anew
		public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
	}
}

// Stand-in for Unity's Screen, Resolution and Cursor: a fixed player window of 1280x720 at 60 Hz; nothing is shown.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }

		public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720, refreshRate = 60 }; } }

		// the display's modes, smallest first, as Unity lists them
		public static Resolution[] resolutions
		{
			get
			{
				return new[]
				{
					new Resolution { width = 1024, height = 768, refreshRate = 60 },
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 },
				};
			}
		}
	}

	public static class Cursor
	{
		/// <summary>
		/// Only stored here; Unity also hides the system cursor.
		/// </summary>
		public static bool visible { get; set; } = true;
	}
}

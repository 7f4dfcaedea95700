// Stand-in for Unity's ColorUtility: HTML colour strings ("#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA") to Color.
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = Color.black;
			// A colour name without '#', such as "red", fails in this stub, while Unity parses
			// such names.
			if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
				return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
			{
				string wide = "";
				foreach (char c in hex)
					wide += new string(c, 2);
				hex = wide;
			}
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
				return false;
			if (hex.Length == 6)
				v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}

// Stand-in for Mech3DotNet's plain value types (Mech3DotNet.Types): vectors, colours, ranges and quaternions as mech3ax gives them.
namespace Mech3DotNet.Types
{
	public struct Vec3
	{
		public float x;
		public float y;
		public float z;

		public Vec3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
	}

	public struct Range
	{
		public float min;
		public float max;
	}
}

// Stand-in for Mech3DotNet's mech motions (Mech3DotNet.Types.Motion): per-part frames of translation and rotation, generic over the vector types.
using System.Collections.Generic;
using Mech3DotNet.Types.Motion;

namespace Mech3DotNet.Types.Motion
{
	public sealed class Motion<TQuaternion, TVec3>
	{
		public float loopTime;
		public List<MotionPart<TQuaternion, TVec3>> parts = new List<MotionPart<TQuaternion, TVec3>>();
	}

	public sealed class MotionPart<TQuaternion, TVec3>
	{
		public string name;
		public List<MotionFrame<TQuaternion, TVec3>> frames = new List<MotionFrame<TQuaternion, TVec3>>();
	}

	public sealed class MotionFrame<TQuaternion, TVec3>
	{
		public TVec3 translation;
		public TQuaternion rotation;
	}
}

namespace Mech3DotNet.Zbd
{
	// motion.zbd: each motion by its name; the vector types are read through Exchange.Options.DefaultConverters.
	public static class MotionMw
	{
		public static Dictionary<string, Motion<TQuaternion, TVec3>> ReadAsDict<TQuaternion, TVec3>(string path)
		{
			return JsonArchive.Read<Dictionary<string, Motion<TQuaternion, TVec3>>>(path);
		}
	}
}

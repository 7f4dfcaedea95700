// Stand-in for Mech3DotNet's GameType: which of the MW3 games a data file comes from, by the callers' names.
namespace Mech3DotNet
{
	public enum GameType { Mw, Pm, Rc }
}

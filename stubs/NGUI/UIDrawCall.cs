// Stand-in for NGUI: UIDrawCall, only its Clipping enum (a panel's clipping mode).
public class UIDrawCall
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}

// Stand-in for the spline and easing scripts: EasingType, the easing curves applied to a spline's parameter.
public enum EasingType
{
	Linear,
	SineEaseIn,
	SineEaseOut,
	SineEaseInOut,
	QuadEaseIn,
	QuadEaseOut,
	QuadEaseInOut,
	CubicEaseIn,
	CubicEaseOut,
	CubicEaseInOut,
	QuartEaseIn,
	QuartEaseOut,
	QuartEaseInOut,
	QuintEaseIn,
	QuintEaseOut,
	QuintEaseInOut,
	BounceEaseIn,
	BounceEaseOut,
	BounceEaseInEaseOut,
}

// Stand-in for BitStrap: the inspector attribute that shows a method as a button (no inspector here).
using System;

namespace BitStrap
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ButtonAttribute : Attribute
	{
	}
}

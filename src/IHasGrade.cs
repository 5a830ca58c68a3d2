using AssemblyCSharp;

/// <summary>
/// Implemented by content that has a route grade.
/// </summary>
public interface IHasGrade
{
	RouteGrade Grade { get; }
}

// Content that carries a route grade (RouteContent and its kinds).
using AssemblyCSharp;

/// <summary>
/// Implemented by content that has a route grade.
/// </summary>
public interface IHasGrade
{
	RouteGrade Grade { get; }
}

/*
 * Holds enumerable lines; a line may be added under an optional parent, or deleted.
 */
using System.Collections.Generic;

namespace AssemblyCSharp
{
    public interface IHasLines
    {
        IEnumerable<Line> Lines { get; }
        void AddLine(Line line, Line parentLine = null);
        void DeleteLine(Line line);
    }
}

/*
 * Adds a line to a road object, then selects it by passing only its Uid to SetSelectedLines.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class AddRoadLineAction : AddLineAction<RoadManagedObject>
    {
        protected override void AddLine(RoadManagedObject rmo, Line line)
        {
            rmo.AddLine(line);
            rmo.SetSelectedLines(new[] { line.Uid });
        }
    }
}

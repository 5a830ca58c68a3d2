/*
 * Adds a zone-only rule to point deletion: the first line must keep at least four unselected
 * markers. For example, 5 markers with 2 selected leave 3, so deletion is blocked.
 */
using System.Linq;

namespace ObjectEditors
{
	public class DeleteZonePointAction : DeletePointAction
	{
		protected override bool CanExecute
		{
			get
			{
				bool baseCanExecute = base.CanExecute;
				if (baseCanExecute)
				{
					var line = Input2.Lines.First();
					if (line.LinePointMarkers.Count(p => !Input1.SelectedPoints.Contains(p)) < 4)
					{
						// Only implement this restriction for zones for now
						baseCanExecute = false;
					}
				}
				return baseCanExecute;
			}
		}
	}
}

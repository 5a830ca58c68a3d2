/*
 * Editor for roads held by a RoadManager. StartEdit shows the markers, builds the name, type and
 * directional fields, and subscribes to segment-selection events. EndEdit unsubscribes, saves the
 * name and any values pending for the selected segment, and clears the selection. The type and
 * directional fields hold values of the selected segment only. RoadManaged_SelectedSegmentChanging
 * therefore writes them into the segment being left and loads them from the newly selected one.
 * Segments whose Source is "osm" are shown read-only and never written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using ObjectEditors.ObjectData;

namespace ObjectEditors
{
	public class RoadObjectEditor : BaseObjectEditor<RoadManagedObject>
	{
		private RoadManager manager;
		private RoadManagedObject roadManaged;
		private DataFields data;

		private EditorMode<RoadManagedObject> defaultMode = new DragRoadMode();
		private EditorMode<RoadManagedObject> defaultNewMode = new DragRoadMode(true);

		public RoadObjectEditor(RoadManager manager)
		{
			this.manager = manager;
		}
		
		/// <summary>
		/// When several segments are selected, this is raised once for each of them.
		/// </summary>
		public event Action<PathSegment> PathSegmentEditing;

		public override EditorMode DefaultMode
		{
			get
			{
				return defaultMode;
			}
		}

		public override EditorMode DefaultNewMode
		{
			get
			{
				return defaultNewMode;
			}
		}

		public override IEnumerable<RoadManagedObject> Items
		{
			get
			{
				return manager.Items;
			}
		}

		public override DataFields StartEdit(RoadManagedObject roadManaged)
		{
			base.StartEdit(roadManaged);

			this.roadManaged = roadManaged;
			roadManaged.ShowPointMarkers(true);
			roadManaged.Highlight(true);

			roadManaged.SelectedSegmentChanging += RoadManaged_SelectedSegmentChanging;
			roadManaged.SelectedSegmentsChanging += RoadManaged_SelectedSegmentsChanging;
			RoadContent road = roadManaged.Content;
			data = new DataFields();
			data.Add(new DataFieldText(kName, road.Name));
			// The type field starts at Unknown and gets a real value only when a segment is
			// selected.
			data.Add(new DataFieldList(kType, System.Enum.GetNames(typeof(PathType)).ToList(), PathType.Unknown.ToString()));
			data.Add(new DataFieldToggle(kDirectional, false));

			foreach (BaseDataField field in data)
			{
				// Only the name is visible until a segment is selected.
				field.Show(field.Name == kName);
			}

			return data;
		}

		private void RoadManaged_SelectedSegmentsChanging(IEnumerable<PathSegment> pathSegments)
		{
			if (PathSegmentEditing == null)
				return;

			foreach (var pathSegment in pathSegments)
			{
				PathSegmentEditing(pathSegment);
			}
		}

		private void RoadManaged_SelectedSegmentChanging(PathSegment oldValue, PathSegment newValue)
		{
			if (oldValue != null)
			{
				if (oldValue.Source != "osm")
				{
					// The values typed into the inputs must be read into the fields before they
					// are read below.
					data.UpdateFromInput();

					PathType oldPathType = oldValue.PathType;
					// The list offers only PathType names, so the selected text parses back to a
					// value.
					oldValue.PathType = (PathType)Enum.Parse(typeof(PathType), data.GetValue<string>(kType));
					if (oldPathType != oldValue.PathType)
					{
						// The segment is redrawn only when its type changed.
						roadManaged.Show(oldValue.Line, true);
					}
					oldValue.IsDirectional = data.GetValue<bool>(kDirectional);
				}
			}

			if (newValue != null)
			{
				data.Update(kType, newValue.PathType.ToString());
				data.Update(kDirectional, newValue.IsDirectional);
			}

			foreach (BaseDataField field in data)
			{
				if (field.Name != kName)
				{
					if (newValue != null)
					{
						field.Input.Show(true);
						// Segments with the "osm" source are shown but cannot be edited.
						field.Input.Enable(newValue.Source != "osm");
					}
					else
					{
						field.Input.Show(false);
					}
				}
			}

			// The layout is refreshed because fields were shown or hidden above.
			ObjectDigitiser.Instance.EditFields.Reposition();
		}

		public override void EndEdit(RoadManagedObject roadManaged, DataFields data)
		{
			roadManaged.SelectedSegmentChanging -= RoadManaged_SelectedSegmentChanging;
			roadManaged.SelectedSegmentsChanging -= RoadManaged_SelectedSegmentsChanging;

			RoadContent road = roadManaged.Content;
			if (data != null)
			{
				road.Name = data.GetValue<string>(kName);
				// Passing null as the new segment saves the pending values of the selected segment
				// and hides the per-segment fields.
				RoadManaged_SelectedSegmentChanging(roadManaged.SelectedSegment, null);
			}

			roadManaged.Highlight(false);
			roadManaged.ShowPointMarkers(false);
			roadManaged.SetSelectedLines(new Guid[] { });
			base.EndEdit(roadManaged, data);
		}

		public override void Delete(RoadManagedObject roadManaged)
		{
			manager.Unload(roadManaged);
		}

		public override bool IsNew(RoadManagedObject roadManaged)
		{
			// A road without a name counts as new.
			return string.IsNullOrEmpty(roadManaged.GetName());
		}

		public override RoadManagedObject New()
		{
			RoadContent road = new RoadContent();
			RoadManagedObject newRoadManaged = manager.Load(road);
			return newRoadManaged;
		}

		public override EditorValidation Validate(RoadManagedObject selectedObject, DataFields dataFields)
		{
			EditorValidation baseValidation = base.Validate(selectedObject, dataFields);
			if (baseValidation != EditorValidation.Valid)
				return baseValidation;

			// A new road with no lines yet asks the user to draw first.
			if (IsNew(selectedObject) && !selectedObject.Content.Lines.Any())
			{
				return new EditorValidation("Draw road", "Click on the map several times to draw road boundaries");
			}
			return EditorValidation.Valid;
		}
	}
}

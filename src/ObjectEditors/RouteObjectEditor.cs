/*
 * Editor for routes of one MapActivity, held by a RouteManager and edited through the network-line
 * drag modes. New creates a HikeRoute or a BikeRoute with an empty English name and a temporary
 * placeholder line. StartEdit offers name and grade fields, and EndEdit writes them back. While
 * IsNew holds, the name is also copied into Filename. Validation relies on checking the topology,
 * and GetFlags sums up the topology state as a string of letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using ObjectEditors.ObjectData;
using UnityEngine;

namespace ObjectEditors
{
	public class RouteObjectEditor : BaseObjectEditor<RouteManagedObject>
	{
		private RouteManager manager;
		private RoadManager roadManager;
		private DataFields data;
		private BikeRoute bike;
		private HikeRoute hike;
		private ClimbRoute climb;
		private MapActivity activityType;

		private EditorMode<NetworkManagedObject> defaultMode = new DragNetworkLineMode();
		private EditorMode<NetworkManagedObject> defaultNewMode = new DragNetworkLineMode(true);

		public RouteObjectEditor(RouteManager manager, MapActivity activityType_)
		{
			this.manager = manager;
			activityType = activityType_;
		}

		public MapActivity Activity { get { return activityType; } }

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

		public override IEnumerable<RouteManagedObject> Items
		{
			get
			{
				return manager.Items;
			}
		}

		public override DataFields StartEdit(RouteManagedObject routeManaged)
		{
			base.StartEdit(routeManaged);

			routeManaged.HighlightAll(true);
			routeManaged.ShowPointMarkers(true);
			RouteContent route = routeManaged.Content;
			data = new DataFields();
			data.Add(new DataFieldText(kName, (string)route.Name));
			List<string> grades = Enum.GetNames(typeof(RouteGrade)).ToList();
			if (route.Type == RouteType.Hike)
			{
				// Hike routes do not offer the Extreme grade.
				grades.Remove(RouteGrade.Extreme.ToString());
			}
			var gradeField = new DataFieldList(kGrade, grades, routeManaged.Content.Grade.ToString());
			data.Add(gradeField);

			return data;
		}

		public override void EndEdit(RouteManagedObject routeManaged, DataFields data)
		{
			RouteContent route = routeManaged.Content;
			if (data != null)
			{
				route.Name.SetTranslation("EN", data.GetValue<string>(kName));
				route.Grade = data.GetEnumValue<RouteGrade>(kGrade);
				// Filename follows the name only while IsNew holds. A route with a filename and
				// real lines keeps its filename when it is renamed.
				if (IsNew(routeManaged))
				{
					route.Filename = data.GetValue<string>(kName);
				}
			}
			routeManaged.Highlight(false);
			routeManaged.ShowPointMarkers(false);
			base.EndEdit(routeManaged, data);
		}

		public override void Delete(RouteManagedObject routeManaged)
		{
			RouteContent route = routeManaged.Content;
			// Unloading is done by the route name.
			manager.UnloadRoute((string)route.Name);
		}

		public override bool IsNew(RouteManagedObject selectedObject)
		{
			RouteContent route = selectedObject.Content;
			// A route is new if it has no filename, if it has no lines, or if its only line is the
			// placeholder.
			return string.IsNullOrEmpty(route.Filename) ||
					selectedObject.Lines.Count() == 0 ||
					selectedObject.Lines.Count() == 1 && AnyObjectEditor.IsTemporaryLine(selectedObject.Lines.First());
		}

		public override RouteManagedObject New()
		{
			MultiLangString name = new MultiLangString();
			name.SetTranslation("EN", string.Empty);

			RouteContent route;
			switch (activityType)
			{
				case MapActivity.Hike:
					route = new HikeRoute();
					break;
				case MapActivity.Bike:
					route = new BikeRoute();
					break;
				// Any other activity logs an error and falls back to plain RouteContent.
				default:
					Debug.LogError("Unsupported activity");
					route = new RouteContent();
					break;
			}

			route.Name = name;

			// The placeholder line gives the route some geometry until the user draws one.
			Line tempLine = AnyObjectEditor.CreateTemporaryLine();

			var modelLineData = new ModelLineData(tempLine);

			RouteManagedObject newRoute = manager.LoadRoute(modelLineData, route);
			return newRoute;
		}

		public override EditorValidation Validate(RouteManagedObject selectedObject, DataFields dataFields)
		{
			EditorValidation baseValidation = base.Validate(selectedObject, dataFields);
			if (baseValidation != EditorValidation.Valid)
				return baseValidation;

			List<string> nodeErrors, edgeErrors;
			// Node errors and edge errors are merged into a single comma-separated message.
			if (!selectedObject.topology.Validate(out nodeErrors, out edgeErrors, true))
			{
				nodeErrors.AddRange(edgeErrors);
				return new EditorValidation("Invalid topology", string.Join(", ", nodeErrors.ToArray()));
			}
			else
				return EditorValidation.Valid;
		}

		public string GetFlags(RouteManagedObject rmo)
		{
			string r = string.Empty;
			AssemblyCSharp.Topology2.Topology2 topology = rmo.topology;
			// The letters are added in a fixed order: 'A' when any node needs a decision, 'C' when
			// ValidateLoops returns true, and 'D' when the topology is invalid. For example, "AD"
			// means a decision is needed and the topology is invalid.
			if (topology.Nodes.Any((n) => { return n.DecisionRequired; })) r = r + 'A';
			if (topology.ValidateLoops()) r = r + 'C';
			if (!topology.IsValid) r = r + 'D';
			return r;
		}

		public override IEnumerable<IEditableObject> Objects
		{
			get
			{
				// Only routes of this editor's activity are listed.
				return Items.Where(o => o.Activity == activityType).Cast<IEditableObject>();
			}
		}

		public override bool IsTemporary(IEditableObject obj)
		{
			RouteManagedObject routeManaged = (RouteManagedObject)obj;
			// Same rule as the line checks in IsNew, without the filename check.
			return routeManaged.Lines.Count() == 0 ||
					routeManaged.Lines.Count() == 1 && AnyObjectEditor.IsTemporaryLine(routeManaged.Lines.First());
		}
	}
}

/*
 * Editor for zones of one ZoneType. They live in a ZoneManager whose ManagedZones dictionary is
 * looked up by name and covers all zone types. New loads a level-1 polygon built from a temporary
 * placeholder line, which the drawn line later replaces. StartEdit and EndEdit build and read
 * name, hole and level fields. The hole field is left out for ski area boundaries, and the level
 * field appears only when the app skin allows more than one level for this type. Both methods must
 * apply the same conditions, so every field that EndEdit reads exists.
 */
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using ObjectEditors.ObjectData;

namespace ObjectEditors
{
	public class ZoneObjectEditor : BaseObjectEditor<ZoneManagedObject>
	{
		private ZoneManager manager;
		private ZoneType zoneType;

		private EditorMode<ZoneManagedObject> defaultMode = new DragZoneMode();
		private EditorMode<ZoneManagedObject> defaultNewMode = new DragZoneMode(true);

		public ZoneObjectEditor(ZoneManager manager, ZoneType zoneType)
		{
			this.manager = manager;
			this.zoneType = zoneType;
		}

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

		public override IEnumerable<ZoneManagedObject> Items
		{
			get
			{
				// The dictionary holds every zone type, so zones are filtered to this editor's
				// type.
				return manager.ManagedZones.Values.Where(z => z.Content.ZoneType == zoneType);
			}
		}

		public override DataFields StartEdit(ZoneManagedObject zoneManaged)
		{
			base.StartEdit(zoneManaged);

			zoneManaged.ShowPointMarkers(true);
			zoneManaged.Highlight(true);

			ZonePolygonDef zone = zoneManaged.Content;
			var dataFields = new DataFields();
			dataFields.Add(new DataFieldText(kName, zone.Name));
			if (zoneType != ZoneType.SkiAreaBoundary)
			{
				dataFields.Add(new DataFieldToggle(kHole, zone.Inverted));
			}
			int maxZoneLevelsCount = CurrentApplicationInfo.GetAppSkin().GetZoneLevelsCount(zoneType);
			if (maxZoneLevelsCount > 1)
			{
				List<string> zoneLevels = new List<string>();
				// Example: a count of 3 gives the choices "1", "2" and "3", with the current level
				// preselected.
				for (int i = 1; i <= maxZoneLevelsCount; i++) zoneLevels.Add(i.ToString());
				dataFields.Add(new DataFieldList(kLevel, zoneLevels, zone.Level.ToString()));
			}

			return dataFields;
		}

		public override void EndEdit(ZoneManagedObject selectedObject, DataFields data)
		{
			ZonePolygonDef zone = selectedObject.Content;
			if (data != null)
			{
				zone.Name = data.GetValue<string>(kName);
				if (zoneType != ZoneType.SkiAreaBoundary)
				{
					zone.Inverted = data.GetValue<bool>(kHole);
				}
				int maxZoneLevelsCount = CurrentApplicationInfo.GetAppSkin().GetZoneLevelsCount(zoneType);
				if (maxZoneLevelsCount > 1)
				{
					zone.Level = data.GetValue<int>(kLevel);
				}
				// Names are refreshed because the name may have changed.
				manager.RefreshZoneNames();
			}

			ZoneManagedObject z = selectedObject;
			z.Highlight(false);
			z.ShowPointMarkers(false);

			base.EndEdit(selectedObject, data);
		}

		public override void Delete(ZoneManagedObject zoneManaged)
		{
			manager.UnloadZone(zoneManaged);
		}

		public static bool IsNewZone(ZoneManagedObject zoneManaged)
		{
			ZonePolygonDef zone = zoneManaged.Content;
			// A zone is new while its name is empty or its polygon is still the placeholder.
			return string.IsNullOrEmpty(zone.Name) || AnyObjectEditor.IsTemporaryZoneLine(zone.ModelPolygon);
		}

		public override bool IsNew(ZoneManagedObject zoneManaged)
		{
			return IsNewZone(zoneManaged);
		}

		public override ZoneManagedObject New()
		{
			MultiLangString name = new MultiLangString();
			name.SetTranslation("EN", string.Empty);

			var tempPolygon = AnyObjectEditor.CreateTemporaryZoneLine();

			ZonePolygonDef polygon = new ZonePolygonDef(tempPolygon, zoneType, (string)name);
			polygon.Level = 1; // Just the default value
			return manager.LoadZonePolygon(polygon);
		}

		public override EditorValidation Validate(ZoneManagedObject selectedObject, DataFields dataFields)
		{
			EditorValidation baseValidation = base.Validate(selectedObject, dataFields);
			if (baseValidation != EditorValidation.Valid)
				return baseValidation;

			if (IsNew(selectedObject))
			{
				if (AnyObjectEditor.IsTemporaryZoneLine(selectedObject.Content.ModelPolygon))
				{
					return new EditorValidation("Draw zone", "Click on the map several times to draw zone");
				}

				// Duplicate names are checked only for new zones, against zones of every type.
				string zoneName = dataFields.GetValue<string>(kName);
				if (manager.ManagedZones.ContainsKey(zoneName))
				{
					// The message names the type of the zone that already uses the name.
					return new EditorValidation("Duplicate name", "This name is already used in other zone type: " + manager.ManagedZones[zoneName].Content.ZoneType);
				}
			}
			return EditorValidation.Valid;
		}
	}
}

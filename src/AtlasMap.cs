using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AssemblyCSharp;
using JsonData = LitJson.JsonData;

public class AtlasMap {
	public class Area {
		public int Id { get; set; }
		public string Name { get; set; }
	}

	public int MapId { get; private set; }
	public List<Area> Areas { get; private set; }

	/// <summary>
	/// The "area_of_interest" polygon (GeoJSON), or null when the map has none.
	/// </summary>
	JsonData polygon;

	/// <summary>
	/// Reads "id", the "areas" list (each with "id" and "name") and "area_of_interest".
	/// </summary>
	public AtlasMap(JsonData json) {
		MapId = json.Int("id") ?? 0;
		Areas = new List<Area>();
		if(json.Keys.Contains("areas") && json["areas"] != null) {
			JsonData areas = json["areas"];
			for(int i = 0; i < areas.Count; ++i) {
				Areas.Add(new Area() { Id = areas[i].Int("id") ?? 0, Name = areas[i].String("name") });
			}
		}
		if(json.Keys.Contains("area_of_interest")) {
			polygon = json["area_of_interest"];
		}
	}

	/// <summary>
	/// The area new objects are created in: the map's first area, or 0 when it has none.
	/// </summary>
	public int GetDefaultAreaId() {
		return Areas.Count > 0 ? Areas[0].Id : 0;
	}

	/// <summary>
	/// The area an object belongs to by its content's AreaId. Objects without one (labels,
	/// houses, roads, new objects) are in the default area; an id the map lacks gives null.
	/// </summary>
	public Area FindArea(IEditableObject obj) {
		string areaId = GetAreaId(obj);
		if(string.IsNullOrEmpty(areaId)) {
			return Areas.FirstOrDefault(a => a.Id == GetDefaultAreaId());
		}
		return Areas.FirstOrDefault(a => a.Id.ToString() == areaId);
	}

	static string GetAreaId(IEditableObject obj) {
		if(obj is IHasContent<PisteContent>)
			return ((IHasContent<PisteContent>)obj).Content.AreaId;
		if(obj is IHasContent<LiftContent>)
			return ((IHasContent<LiftContent>)obj).Content.AreaId;
		if(obj is IHasContent<SymbolContent>)
			return ((IHasContent<SymbolContent>)obj).Content.AreaId;
		if(obj is IHasContent<RouteContent>)
			return ((IHasContent<RouteContent>)obj).Content.AreaId;
		if(obj is IHasContent<ZonePolygonDef>)
			return ((IHasContent<ZonePolygonDef>)obj).Content.AreaId;
		return null;
	}

	/// <summary>
	/// The query string asking the path segment service for the segments inside the area of
	/// interest: "polygon=" and the outer ring as escaped WKT, e.g. POLYGON((6.1 45.2,6.2 45.2,...)).
	/// Null when the map has no polygon.
	/// </summary>
	public string GetPolygonQuery() {
		if(polygon == null || !polygon.Keys.Contains("coordinates") || polygon["coordinates"] == null || polygon["coordinates"].Count == 0)
			return null;

		JsonData ring = polygon["coordinates"][0];
		List<string> points = new List<string>();
		for(int i = 0; i < ring.Count; ++i) {
			points.Add(Number(ring[i][0]) + " " + Number(ring[i][1]));
		}
		return "polygon=" + System.Uri.EscapeDataString("POLYGON((" + string.Join(",", points.ToArray()) + "))");
	}

	static string Number(JsonData json) {
		double value = json.IsDouble ? (double)json : json.IsLong ? (long)json : (int)json;
		return value.ToString(CultureInfo.InvariantCulture);
	}
}

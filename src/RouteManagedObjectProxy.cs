/*
 * Adapts a RouteManagedObject for UI lists and detail pages, building on
 * AbstractManagedObjectUIProxy. Identity and description text come from the route's content.
 * Enabled, LovedIt, DoneIt and highlighting are forwarded to the route itself. Title and property
 * rows are built by testing whether the content is a HikeRoute, BikeRoute or ClimbRoute, and
 * length, ascent and altitude text comes from the cached LineProperties that GetCache returns.
 * Colours and icons are looked up from the application's route colour scheme by content.
 */
using System;
using AssemblyCSharp;
using System.Collections.Generic;
using static AssemblyCSharp.DalvolixContent;
using UnityEngine;

// for displaying/interacting with in UI
public class RouteManagedObjectProxy : AbstractManagedObjectUIProxy<RouteManagedObject>
{

	public RouteManagedObject route;

	public RouteManagedObjectProxy(RouteManagedObject _route)
	{
		route = _route;
	}

	public override String Id
	{
		get { return route.Content.Id; }
	}
		
	public override String Name
	{
		get { return route.Content.Name; }
	}
		
	protected override void GetDescriptions(out String shortDescription, out String description)
	{
		shortDescription = route.Content.ShortDescription;
		description = route.Content.Description;
	}

	public override List<AtlasUser> Contributors
	{
		get { return route.Content.Contributors; }
	}

	public override int? Rating
	{
		get { return route.Content.Rating; }
	}

	/// <summary>
	/// Routes here always report false, whatever the route content holds.
	/// </summary>
	public override bool IsOffPiste
	{
		get { return false; }
	}
		
	public override bool Enabled
	{
		get { return route.Enabled; }
		set { route.Enabled = value; }
	}
		
	public override bool LovedIt
	{
		get { return route.LovedIt; }
		set { route.LovedIt = value; }
	}
		
	public override bool DoneIt
	{
		get { return route.DoneIt; }
		set { route.DoneIt = value; }
	}
		
	/// <summary>
	/// Each pair is display text with an optional icon type. Null means the text is shown without
	/// an icon. Hike gives grade, length and ascent. Bike adds descent. Climb gives local grade,
	/// length, time required and climb type.
	/// </summary>
	protected override List<KeyValuePair<String, AttributeType?>> GetTitlePropertyList()
	{
		List<KeyValuePair<String, AttributeType?>> titlePropertyList = new List<KeyValuePair<String, AttributeType?>>();
		LineProperties cache__ = GetCache();

		if (route.Content is HikeRoute) 
		{
			HikeRoute hikeRoute = route.Content as HikeRoute;
			// Grade and climb type are upper-cased from their ToString form before display.
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(hikeRoute.Grade.ToString().ToUpper(), null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_Length, null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_CumulativeAscent, AttributeType.IconAscent));

		} 
		else if (route.Content is BikeRoute) 
		{
			BikeRoute bikeRoute = route.Content as BikeRoute;
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(bikeRoute.Grade.ToString().ToUpper(), null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_Length, null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_CumulativeAscent, AttributeType.IconAscent));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_CumulativeDescent, AttributeType.IconDescent));
		} 
		else if (route.Content is ClimbRoute) 
		{
			ClimbRoute climbRoute = route.Content as ClimbRoute;
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(climbRoute.LocalGrade, null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(cache__.Display_Length, null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(climbRoute.TimeRequired, null));
			titlePropertyList.Add (new KeyValuePair<String, AttributeType?>(climbRoute.ClimbType.ToString().ToUpper (), null));
		} 
		else 
		{
			// For any other content type an error is logged and the returned list is empty.
			Debug.LogError ("Unknown route type: " + route.Content.Type);
		}

		return titlePropertyList;
	}
		
	protected override List<DisplayProperty> GetPropertyList(Boolean fullDetails)
	{
		List<DisplayProperty> propertyList = new List<DisplayProperty> ();
		RouteContent content = route.Content;

		// In full detail the short description comes first. In summary mode it is added last
		// instead, so it appears exactly once in either mode.
		if(fullDetails)
		{
			propertyList.Add(new DisplayProperty(content.ShortDescription, DisplayProperty.PropType.MultiLine));
		}
			
		if(content is HikeRoute)
		{
			HikeRoute hikeRoute = content as HikeRoute;	

			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelTerrain, hikeRoute.Terrain, DisplayProperty.PropType.MultiLine));

			if(fullDetails)
			{
				propertyList.Add(new DisplayProperty(LocalizationUtils.LabelNearestTown, hikeRoute.NearestTown));
				propertyList.Add(new DisplayProperty(LocalizationUtils.LabelPublicTransport, hikeRoute.PublicTransport, DisplayProperty.PropType.MultiLine));
				propertyList.Add(new DisplayProperty(LocalizationUtils.LabelSeasonalVariation, hikeRoute.SeasonalVariations, DisplayProperty.PropType.MultiLine));
			}
		}
		else if(content is BikeRoute)
		{
			BikeRoute bikeRoute = content as BikeRoute;	

			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelTrackCharacter, bikeRoute.TrackCharacter));
			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelTerrain, bikeRoute.Terrain, DisplayProperty.PropType.MultiLine));
		}
		else if(content is ClimbRoute)
		{
			ClimbRoute climbRoute = content as ClimbRoute;	
			// The cache is fetched only in the climb branch, because only climbs show altitude
			// from it here.
			LineProperties cache__ = GetCache();

			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelAltitude, cache__.Display_Vertical));
			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelAspect, climbRoute.Aspect));

			if(fullDetails)
			{
				propertyList.Add(new DisplayProperty(LocalizationUtils.LabelAccess, climbRoute.Access, DisplayProperty.PropType.MultiLine));
				propertyList.Add(new DisplayProperty(LocalizationUtils.LabelSeason, climbRoute.Season));
			}
		}
		else
		{
			// Unknown content types log an error, but the shared description rows below are still
			// added.
			Debug.LogError("Unknown route type: " + content.Type);
		}

		if(fullDetails)
		{
			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelDescription, content.Description, DisplayProperty.PropType.MultiLine));
			propertyList.Add(new DisplayProperty(LocalizationUtils.LabelDirections, content.Directions, DisplayProperty.PropType.MultiLine));

			// The contributors line is added only when the application settings enable
			// contributors.
			if (CurrentApplicationInfo.GetGO().usesContributors) {
				propertyList.Add(new DisplayProperty(LocalizationUtils.ContributorsLine(content), DisplayProperty.PropType.MultiLine));
			}
		}
		else
		{
			propertyList.Add(new DisplayProperty(content.ShortDescription, DisplayProperty.PropType.MultiLine));
		}

		return propertyList;
	}

	public override UnityEngine.Color MenuColor
	{
		// The menu colour and the light variant are chosen by the route colour scheme from the
		// content, not stored on the proxy.
		get { return CurrentApplicationInfo.GetRouteColors().GetUIColor(route.Content); }
	}

	public override UnityEngine.Color MenuColorLight
	{
		get { return CurrentApplicationInfo.GetRouteColors().GetUILightColor(route.Content); }
	}

	public override bool IsDashedColor
	{
		get{ return false; }
	}

	public override String Icon
	{
		get { return CurrentApplicationInfo.GetRouteColors().GetFilterBgIcon(route.Content); }
	}
		
	public override MapObjectType MapObjectType
	{
		get { return MapObjectType.Route; }
	}

	// ------------------- highlight-related
	public override void Highlight(bool on)
	{
		route.Highlight(on);
	}

	protected override RouteManagedObject GetManagedObject()
	{
		return route;
	}
		
	/// <summary>
	/// The default line is taken from the managed object that is passed in, not necessarily from
	/// the route field.
	/// </summary>
	protected override Line GetDefaultLine(RouteManagedObject managedObject)
	{
		return managedObject.GetDefaultLine();
	}
		
	public override string GetObjectTypeName()
	{
		// Route content is used through IHasGrade, and the grade's string form is joined to
		// "Route". For example, a grade that prints as "Easy" gives "EasyRoute".
		IHasGrade hikeRoute = route.Content; 
		return hikeRoute.Grade + "Route"; 
	}
}

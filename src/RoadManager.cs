/*
 * Manages road and path map objects through the generic base manager, supplying a binary loader,
 * two road line renderers, and a factory that creates a RoadManagedObject from each RoadContent. A
 * nested visibility controller lists the path types found across all loaded segments and stores
 * each type's shown state in UserSettings. Awake creates that controller, and BuildObjects creates
 * the renderers before handing off to the base class.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;

public class RoadManager : BaseManagerMapObjectsOnly<RoadManagedObject, RoadContent>
{
	public class PathTypeVisibilityController : BaseItemTypeVisibilityController<PathType>
	{
		private RoadManager manager;

		public PathTypeVisibilityController(RoadManager manager_)
		{
			this.manager = manager_;
		}

		public static int SortByType(PathType a, PathType b)
		{
		    // Orders path types by their underlying integer value, giving ascending enum order.
		    return ((int) a < (int) b) ? -1 : (((int) a > (int) b) ? 1 : 0);
		}
		
		public override List<PathType> GetUsedTypes ()
		{
			// Collects each segment's type across all items, then removes duplicates, so a type
			// appears once however many segments use it.
			var types = new List<PathType>(this.manager.Items.SelectMany(i => i.Content.PathSegments).Select(p => p.PathType).Distinct());
			types.Sort(SortByType);
			return types;
		}

		public override bool IsTypeVisible(PathType type)
		{
			return  UserSettings.GetPathTypeEnabled(type);
		}

		public override void SetTypeVisible (PathType type, bool show)
		{
			// Stores the setting first, then calls Show(segment, true) on every segment of this
			// type in every loaded item.
			UserSettings.SetPathTypeEnabled(type, show);

			foreach(var item in this.manager.Items)
			{
				foreach(var segment in item.Content.PathSegments)
				{
					if(segment.PathType == type)
					{
						item.Show(segment, true);
					}
				}
			}
		}
	}

	public const string kName = "Roads";

	public Material LineMaterial;

	private RoadLineRenderer lineRenderer;
	private RoadLineRenderer selectedLineRenderer;

	private PathTypeVisibilityController visibility;
	public PathTypeVisibilityController Visibility { get { return visibility; } }

	protected override bool ShouldLoadData { get { return true; } }
	
	protected override BaseDataLoader<RoadManagedObject, RoadContent> Loader {
		// Each read of this property builds a new loader instance.
		get { return new RoadDataLoaderBinaryMultipleFiles(kName); }
	}
	
	public override void BuildObjects()
	{
		// Create passes both renderers to each new object, so they are built before
		// base.BuildObjects runs.
		lineRenderer 		= LineRendererBaseT<RoadLineRenderer>.BuildLineRenderer(kName, LineMaterial, null);
		selectedLineRenderer = LineRendererBaseT<RoadLineRenderer>.BuildLineRenderer(kName, LineMaterial, null);
		
		base.BuildObjects();
	}

	protected override RoadManagedObject Create(RoadContent content)
	{
		return new RoadManagedObject(lineRenderer, selectedLineRenderer, content);
	}

	void Awake ()
	{
		visibility = new PathTypeVisibilityController(this);
	}
}

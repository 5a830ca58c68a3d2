/*
 * Wraps a PisteManagedObject so the UI can show it through the shared managed-object proxy
 * interface. Identity and text come from the piste's Content, while the Enabled, LovedIt and
 * DoneIt flags are read and written straight through to the wrapped object. The display-list
 * builders combine piste content, formatted values from the line-property cache returned by
 * GetCache, and the piste's own grooming, opening-hours and optional-property methods. Which extra
 * rows appear depends on the fullDetails flag and on the current application's settings.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

/// <summary>
/// Proxy for a ManagedObject subclass.
/// Provides UI-friendly properties and methods
/// </summary>
public class PisteManagedObjectProxy : AbstractManagedObjectUIProxy<PisteManagedObject>
{
	/// <summary>
	/// Every member reads through this field, and the constructor stores it unchecked, so it must
	/// be non-null before any property is used.
	/// </summary>
	public PisteManagedObject piste;

	public PisteManagedObjectProxy(PisteManagedObject _piste)
	{
		piste = _piste;
	}

	public override string Id
	{
		get { return piste.Content.Id; }
	}

	public override string Name
	{
		get { return piste.Content.Name.Value; }
	}

	protected override void GetDescriptions(out string shortDescription, out string description)
	{
		shortDescription = piste.Content.ShortDescription;
		description = piste.Content.Description;
	}

	public override List<DalvolixContent.AtlasUser> Contributors
	{
		get { return piste.Content.Contributors; }
	}

	public override int? Rating
	{
		get { return piste.Content.Rating; }
	}

	public override bool IsOffPiste
	{
		get { return piste.IsOffPiste; }
	}

	public override bool Enabled
	{
		get { return piste.Enabled; }
		set { piste.Enabled = value; }
	}

	public override bool LovedIt
	{
		get { return piste.LovedIt; }
		set { piste.LovedIt = value; }
	}
	
	/// <summary>
	/// The UI's generic "done" flag is stored in the piste's SkiedIt state, so setting DoneIt marks
	/// the piste as skied.
	/// </summary>
	public override bool DoneIt
	{
		get { return piste.SkiedIt; }
		set { piste.SkiedIt = value; }
	}

	/// <summary>
	/// These rows are lifts, grooming and opening hours, in the same order and with the same labels
	/// that the non-title property list uses.
	/// </summary>
	protected override List<DisplayProperty> GetExtraTitlePropertyList()
	{
		return new List<DisplayProperty>
		       {
					new DisplayProperty(LocalizationUtils.LabelLifts, piste.Content.Lifts, DisplayProperty.PropType.SingleLine),
					new DisplayProperty(LocalizationUtils.LabelPistesItemGrooming, piste.GetGroomingStatus(), DisplayProperty.PropType.SingleLine),
					new DisplayProperty(LocalizationUtils.LabelPistesItemOpen, piste.GetOpenHours(), DisplayProperty.PropType.SingleLine)
				};
	}

	/// <summary>
	/// Key = value, Value = attribute type, e.g.
	/// Key = "Intermediate grade for richer skiers", Value = TitleVerticalFull
	/// Key = "Length:7.3km", Value = TitleLength
	/// Key = "Facing East", Value = null
	/// Key = "Offpiste", Value = AttributeType.NewLine (i.e. arbitrary string)
	/// </summary>
	/// <returns></returns>
	protected override List<KeyValuePair<string, AttributeType?>> GetTitlePropertyList()
	{
		// Vertical and length text come from the cache, while the grade and aspect are read from
		// the piste itself.
		var linePropertyCache = GetCache();

		var list = new List<KeyValuePair<string, AttributeType?>>();
		if (IsOffPiste)
		{
			// An off-piste run starts with its uppercased freeride grade, followed by a null key
			// whose NewLine type acts as a break marker. An off-piste run with an aspect therefore
			// yields five entries: grade, break, vertical, length, aspect.
			list.Add(new KeyValuePair<string, AttributeType?>(piste.Display_FreerideCompoundGrade.ToUpper(), null));
			// breaks a two line title into three lines
			list.Add(new KeyValuePair<string, AttributeType?>(null, AttributeType.NewLine));
		}

		list.Add(new KeyValuePair<string, AttributeType?>(linePropertyCache.Display_VerticalFull, null));
		list.Add(new KeyValuePair<string, AttributeType?>(linePropertyCache.Display_Length, null));

		// A piste with an empty or null aspect yields only the vertical and length entries, or
		// four entries in total when it is off-piste.
		if (!string.IsNullOrEmpty(piste.Content.Aspect))
		{
			list.Add(new KeyValuePair<string, AttributeType?>(piste.Content.Aspect, null));
		}
		return list;
	}

	/// <summary>
	/// The full view gives lifts, start, finish, both gradients, any optional rows, grooming,
	/// opening hours, then the description and contributors where the application allows them. The
	/// short view gives only lifts, grooming, opening hours and the short description.
	/// </summary>
	protected override List<DisplayProperty> GetPropertyList(bool fullDetails)
	{
		var lineProps = GetCache();
		var pisteData = piste.Content;
		var list = new List<DisplayProperty>();

		list.Add(new DisplayProperty(
						   LocalizationUtils.LabelLifts,
						   pisteData.Lifts,
						   DisplayProperty.PropType.SingleLine));

		if (fullDetails)
		{
			list.Add(new DisplayProperty(
							   LocalizationUtils.LabelStart,
							   lineProps.Display_StartLocation,
							   DisplayProperty.PropType.SingleLine));
			list.Add(new DisplayProperty(
							   LocalizationUtils.LabelFinish,
							   lineProps.Display_EndLocation,
							   DisplayProperty.PropType.SingleLine));
			// The maximum gradient comes from the content and is formatted by the cache, whereas
			// the mean gradient is taken ready-made from the cache.
			list.Add(new DisplayProperty(
							   LocalizationUtils.LabelMaxGradient,
							   lineProps.Display_MaxGradient(pisteData.MaxGradient),
							   DisplayProperty.PropType.SingleLine));
			list.Add(new DisplayProperty(
							   LocalizationUtils.LabelAvgGradient,
							   lineProps.Display_MeanGradient,
							   DisplayProperty.PropType.SingleLine));
			// Treat skating trail options as extra properties
			List<DisplayProperty> optionalDisplayProperties = piste.DetailsPageOptionalDisplayProperties;
			// A null optional list adds nothing, so a piste without optional properties goes
			// straight from the gradients to grooming.
			if (optionalDisplayProperties != null)
			{
				list.AddRange(optionalDisplayProperties);
			}

			list.Add(new DisplayProperty(
							LocalizationUtils.LabelPistesItemGrooming,
							 piste.GetGroomingStatus(),
							 DisplayProperty.PropType.SingleLine));

			list.Add(new DisplayProperty(
							LocalizationUtils.LabelPistesItemOpen,
							piste.GetOpenHours(),
							DisplayProperty.PropType.SingleLine));

			// Some applications don't use descriptions and so we must not show their content
			if (CurrentApplicationInfo.GetGO().usesDescriptions)
			{
				// The description row has no label and is shown as multi-line text.
				list.Add(new DisplayProperty(pisteData.Description, DisplayProperty.PropType.MultiLine));
			}

			if (CurrentApplicationInfo.GetGO().usesContributors)
			{
				// Contributors appear only in the full view, and only when the application enables
				// them.
				list.Add(new DisplayProperty(LocalizationUtils.ContributorsLine(pisteData),
											 DisplayProperty.PropType.MultiLine));
			}
		}
		else // shorter details
		{
			list.Add(new DisplayProperty(
							LocalizationUtils.LabelPistesItemGrooming,
							piste.GetGroomingStatus(),
							DisplayProperty.PropType.SingleLine));

			list.Add(new DisplayProperty(
							LocalizationUtils.LabelPistesItemOpen,
							piste.GetOpenHours(),
							DisplayProperty.PropType.SingleLine));

			// Some applications don't use descriptions and so we must not show their content
			if (CurrentApplicationInfo.GetGO().usesDescriptions)
			{
				// The short view uses the short description in place of the full one, under the
				// same application setting.
				list.Add(new DisplayProperty(pisteData.ShortDescription, DisplayProperty.PropType.MultiLine));
			}
		}

		return list;
	}

	public override Color MenuColor { get { return piste.GetMenuColor(); } }
	public override Color MenuColorLight { get { return piste.GetMenuColorLight(); } }
	/// <summary>
	/// The dashed state is looked up from the terrain manager's piste colours on every read, and
	/// the Icon choice depends on it.
	/// </summary>
	public override bool IsDashedColor { get { return Terrascope.Instance.TerrainManager.GetPisteColors().IsDashed(piste.Content); } }

	public override string Icon
	{
		get { return IsDashedColor ? "icon_skier_dashed" : "icon_skiier_@2x"; }
	}

	public override MapObjectType MapObjectType
	{
		// The map type follows the content's off-piste flag.
		get { return piste.Content.IsOffPiste ? MapObjectType.OffPiste : MapObjectType.Piste; }
	}

	public override void Highlight(bool on)
	{
		piste.Highlight(on);
	}

	protected override PisteManagedObject GetManagedObject()
	{
		return piste;
	}

	/// <summary>
	/// This uses the object passed in rather than the piste field.
	/// </summary>
	protected override Line GetDefaultLine(PisteManagedObject managedObject)
	{
		return managedObject.GetDefaultLine();
	}

	public override string GetObjectTypeName()
	{
		return piste.GetPisteTypeName();
	}
}

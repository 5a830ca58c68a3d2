/*
 * Adapts a managed map object of type MT into the text, colours and actions that the UI shares.
 * Subclasses supply the object, its default line, its descriptions and its property lists, and
 * this base turns them into formatted strings. FormattedTitleProperties joins title entries with
 * separators and arrow icons. Format puts that title in front of a DisplayProperty list, drops
 * empty values and wraps each value in bold markers. Figures taken from the line come from a
 * LineProperties cache, which GetCache rebuilds whenever GetManagedObject returns a different
 * instance, so the length, altitude and gradient strings all read the same Line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Object = UnityEngine.Object;
using System.Linq;
using AssemblyCSharp;
using static AssemblyCSharp.DalvolixContent;

/// <summary>
/// Convenience base that unifies all different managed object to use common UI etc
/// </summary>
public abstract class AbstractManagedObjectUIProxy<MT> : IManagedObjectUIProxy, ICommentableObject where MT : class, ISelectableObject
{
    public abstract string Id { get; }
    public abstract string Name { get; }
    public abstract List<AtlasUser> Contributors { get; }
    public abstract int? Rating { get; }
    public abstract MapObjectType MapObjectType { get; }
    public abstract string GetObjectTypeName();
    public abstract bool IsOffPiste { get; }

    /// <summary>
    /// The newline and bold markers are copied from ManagedObjectUIProxyPropStrings into instance
    /// fields, so every string formatted here uses those markers, and changing the constants
    /// changes all popup text.
    /// </summary>
    string kStrNewLine = ManagedObjectUIProxyPropStrings.kStrNewLine;
    string kStrBoldOpen = ManagedObjectUIProxyPropStrings.kStrBoldOpen;
    string kStrBoldClose = ManagedObjectUIProxyPropStrings.kStrBoldClose;

    public string ShortDescription
    {
        get
        {
            string sd, d;
            GetDescriptions(out sd, out d);

            // Falls back to the full description when the subclass returns a null or empty short
            // one.
            return string.IsNullOrEmpty(sd) ? d : sd;
        }
    }
    /// <summary>
    /// Read through GetCache, so it reflects the line of whatever object GetManagedObject currently
    /// returns.
    /// </summary>
    public string Length { get { return GetCache().Display_Length; } }
    public abstract bool Enabled { get; set;  }
    public abstract bool LovedIt { get; set; }
    public abstract bool DoneIt { get; set; }
    public ISelectableObject GetISelectable()
    {
        return GetManagedObject();
    }
    public void HighlightWithoutPopUp()
    {
        Terrascope.Instance.HighlightPisteWithoutPopUp(this);
    }
    public abstract void Highlight(bool on);

    public abstract Color MenuColor { get; }
    public abstract Color MenuColorLight { get; }
    public abstract bool IsDashedColor { get; }
    public abstract string Icon { get; }

    protected enum AttributeType { IconAscent, IconDescent, NewLine }

    protected abstract void GetDescriptions(out string shortDescription, out string description);

    /// <summary>
    /// Returns a list of property names (e.g. ascent, offPiste) along with the corresponding attribute type
    /// </summary>
    protected abstract List<KeyValuePair<string, AttributeType?>> GetTitlePropertyList();

    /// <summary>
    /// Builds the title line from GetTitlePropertyList. Entries in a row are joined with " | ", and
    /// an IconAscent or IconDescent entry gets an up or down arrow before its key. A NewLine entry
    /// emits only a newline and starts a new row, and its key is never appended. Example: ("1200m",
    /// IconAscent), ("off-piste", null), ("", NewLine), ("x", null) gives "↑1200m | off-piste\nx".
    /// </summary>
    public string FormattedTitleProperties
    {
        get
        {
            var propBuilder = new StringBuilder();

            string separatorPropBuilder;
            bool firstProperty = true;
            foreach (var pair in GetTitlePropertyList())
            {

                separatorPropBuilder = string.Empty;
                // A separator is only wanted between two entries of the same row; the NewLine
                // check is repeated below, where it replaces the separator outright.
                if (!firstProperty && !(pair.Value != null && pair.Value == AttributeType.NewLine))
                {
                    separatorPropBuilder = @" | ";
                }
                firstProperty = false;

                if (pair.Value != null && pair.Value == AttributeType.NewLine)
                {
                    separatorPropBuilder = kStrNewLine;
                    // Resetting firstProperty means the entry after a line break gets no leading "
                    // | ".
                    firstProperty = true;
                }

                propBuilder.Append(separatorPropBuilder);

                var attr = pair.Value;
                if (attr != null)
                {
                    switch (attr.Value)
                    {
                        case AbstractManagedObjectUIProxy<MT>.AttributeType.IconAscent:
                            propBuilder.Append('↑');
                            break;
                        case AbstractManagedObjectUIProxy<MT>.AttributeType.IconDescent:
                            propBuilder.Append('↓');
                            break;
                        case AbstractManagedObjectUIProxy<MT>.AttributeType.NewLine:
                            // continue skips appending the key, so a NewLine entry adds nothing
                            // beyond the newline already written.
                            continue;
                        default:
                            // An unrecognised value is logged, but its key is still appended,
                            // without an icon.
                            Debug.LogError("Unknown attribute type: " + attr);
                            break;
                    }
                }

                var propStr = pair.Key;
                propBuilder.Append(propStr);
            }
            return propBuilder.ToString();

        }
    }

    /// <summary>
    /// Defaults to no extra entries, in which case TitleProperties is just FormattedTitleProperties
    /// in bold markers, or an empty string when that title is empty.
    /// </summary>
    protected virtual List<DisplayProperty> GetExtraTitlePropertyList()
    {
        return new List<DisplayProperty>();
    }

    public string TitleProperties
    {
        get
        {
            return this.Format(GetExtraTitlePropertyList(), true);
        }
    }

    public string PopupProperties
    {
        get
        {
            return Format(GetPropertyList(fullDetails:false), true);
        }
    }
    public string FullProperties
    {
        get
        {
            return Format(GetPropertyList(fullDetails: true), true);
        }
    }

    /// <summary>
    /// Joins display properties into one string. With addTitleProperties the formatted title is
    /// inserted at index 0 of the list passed in, so the caller's list is changed. Empty values, an
    /// empty title included, are removed before joining. Each label becomes "label: ", followed by
    /// a newline for MultiLine properties, and each value is wrapped in bold markers. Example
    /// without a title: SingleLine ("Length", "2.0 km") then SingleLine ("Slope", "20°") gives
    /// "Length: [b]2.0 km[/b]\nSlope: [b]20°[/b]".
    /// </summary>
    private string Format(List<DisplayProperty> props, bool addTitleProperties)
    {
        if (addTitleProperties)
        {
            props.Insert(0, new DisplayProperty(FormattedTitleProperties));
        }
        
        props.RemoveAll(p => string.IsNullOrEmpty(p.value));

        var result = new StringBuilder();
        for (int i = 0; i < props.Count; ++i)
        {
            var p = props[i];
            if (i > 0)
            {
                // Two SingleLine neighbours get one newline and any other pair a blank line; the
                // neighbour is the previous property kept, since empties are already gone.
                result.Append((props[i - 1].type == DisplayProperty.PropType.SingleLine 
                    && p.type == DisplayProperty.PropType.SingleLine) ? kStrNewLine : kStrNewLine + kStrNewLine);
            }
            if (!string.IsNullOrEmpty(p.label))
            {
                result.Append(p.label).Append(": ");
                if (p.type == DisplayProperty.PropType.MultiLine)
                {
                    result.Append(kStrNewLine);
                }
            }
            result.Append(kStrBoldOpen).Append(p.value).Append(kStrBoldClose);
        }
        return result.ToString();
    }

    /// <summary>
    /// Returns a list of pairs of property labels and the corresponding values
    /// </summary>
    
    protected abstract List<DisplayProperty> GetPropertyList(bool fullDetails);

    public void SnapToStandardView()
    {
        // The camera snaps to the cached default line, not to a freshly fetched one.
        Line line = this.GetCache().line;
        CameraController.instance.SnapToStandardView(line);
    }

    /// <summary>
    /// Only GetCache writes these two fields; cache always holds the LineProperties built for the
    /// object in cacheManagedObject.
    /// </summary>
    private LineProperties cache;
    private MT cacheManagedObject;

    /// <summary>
    /// Get the line from the managed object and format all distance, gradient, altitude to use as explicit display properties
    /// </summary>
    protected LineProperties GetCache()
    {
        // The check is by reference, since MT is a class. A new LineProperties is built on the
        // first non-null object or whenever a different instance comes back. A null object on the
        // first call leaves cache null.
        var man = this.GetManagedObject();
        if (this.cacheManagedObject != man)
        {
            this.cacheManagedObject = man;
            this.cache = new LineProperties(this.GetDefaultLine(man));
        }
        return this.cache;
    }

    /// <summary>
    /// Returns the cached line, so the abstract GetDefaultLine(MT) is not called again while the
    /// object stays the same.
    /// </summary>
    public Line GetDefaultLine()
    {
        return this.GetCache().line;
    }

    protected abstract MT GetManagedObject();

    protected abstract Line GetDefaultLine(MT managedObject);
    

    #region Display Properties
    /// <summary>
    /// Wraps one Line and formats its measurements when read; only the line is stored, and each
    /// string is recomputed on every access. Start and end values read Points[0] and the last
    /// point, so they need at least one point.
    /// </summary>
    public class LineProperties
    {
        public LineProperties(Line line_)
        {
            this.line = line_;
        }
        public Line line { get; private set; }
        public string Display_Length { get { return UnitConverter.ConvertToString(line.Length, UnitConverter.LengthUnits.km_mi, "0.0", true, false); } }
        /// <summary>
        /// Altitude is the y coordinate of a point.
        /// </summary>
        private float StartAltitude { get { return line.Points[0].y; } }
        private float EndAltitude { get { return line.Points[line.Points.Length - 1].y; } }
        private string Display_StartAltitude { get { return UnitConverter.ConvertToString(this.StartAltitude, true, false); } }
        private string Display_EndAltitude { get { return UnitConverter.ConvertToString(this.EndAltitude, true, false); } }
        public string Display_StartAltitudeWithoutUnit { get { return UnitConverter.ConvertToString(this.StartAltitude, false, false); } }
        public string Display_EndAltitudeWithoutUnit { get { return UnitConverter.ConvertToString(this.EndAltitude, false, false); } }
        /// <summary>
        /// Gives the start altitude without a unit, a dash, then the end altitude with its unit.
        /// </summary>
        public string Display_Vertical { get {
                return string.Format("{0} - {1}", this.Display_StartAltitudeWithoutUnit, this.Display_EndAltitude,
                    UnitConverter.ConvertToString(this.StartAltitude - this.EndAltitude, true, false));
            }
        }
        public string Display_VerticalFull
        {
            get
            {
                // Adds the drop in parentheses, computed as start minus end, so it is positive on
                // a descending line: start 2500 and end 1800 put 700 in the brackets before unit
                // formatting.
                return string.Format("{0} ({1})", this.Display_Vertical, UnitConverter.ConvertToString(this.StartAltitude - this.EndAltitude, true, false));
            }
        }
        public string Display_CumulativeAscent { get { return UnitConverter.ConvertToString(line.CumulativeAscent, UnitConverter.LengthUnits.m_ft, "0", true, false); } }
        public string Display_CumulativeDescent { get { return UnitConverter.ConvertToString(line.CumulativeDescent, UnitConverter.LengthUnits.m_ft, "0", true, false); } }
        public string Display_StartLocation { get { return CoordinateGeometry.GetPointDisplayLocation(line.Points[0]); } }
        public string Display_EndLocation { get { return CoordinateGeometry.GetPointDisplayLocation(line.Points[line.Points.Length - 1]); } }
        /// <summary>
        /// F0 rounds to a whole number before the degree sign, so a mean of 23.6 shows as "24°".
        /// </summary>
        public string Display_MeanGradient { get { return string.Format("{0:F0}{1}", line.MeanGradient, '°'); } }

        int MaxGradient
        {
            get
            {
                return Mathf.RoundToInt(this.line.Points.GetMaxInterpolatedGradient());
            }
        }
        /// <summary>
        /// A manual value of null or 0 falls back to the rounded maximum interpolated gradient of
        /// the points. So manual 35 gives "35°", while manual 0 with a computed 31.4 gives "31°".
        /// </summary>
        public string Display_MaxGradient(int? manualMaxGradient)
        {
            return string.Format( "{0:F0}{1}", manualMaxGradient == null || manualMaxGradient == 0 ? MaxGradient : manualMaxGradient, '°');
        }

        #endregion
    }

}

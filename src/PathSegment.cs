/*
 * Wraps a Line as a path piece with its type and direction, plus source, parent and raw JSON
 * attributes that are kept out of serialization.
 */
using System;
using System.Xml.Serialization;
using AssemblyCSharp;
using LitJson;

[Serializable]
public class PathSegment : IContent
{
    public PathSegment()
    {
        PathType = PathType.Unknown;
    }

    public PathSegment(Line line) : this()
    {
        Line = line;
    }

    public string Id { get; set; }

    public Line Line { get; set; }

    public PathType PathType { get; set; }

    public bool IsDirectional { get; set; }

    [DoNotSerialize]
    [XmlIgnore]
    public string Source { get; set; }

    [DoNotSerialize]
    [XmlIgnore]
    public string ParentId { get; set; }

    [DoNotSerialize]
    [XmlIgnore]
    public JsonData AttributesJson { get; set; }

    /// <summary>
    /// Shares the same Line and JSON objects, records this segment's Id as ParentId and leaves the
    /// copy's own Id null.
    /// </summary>
    public PathSegment Clone()
    {
        return new PathSegment
        {
            Line = Line, PathType = PathType, IsDirectional = IsDirectional,
            Source = Source, ParentId = Id, AttributesJson = AttributesJson
        };
    }
}

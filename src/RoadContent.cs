/*
 * Keeps a road's geometry as path segments plus a cached list of their lines, index-aligned so
 * position i in one list matches position i in the other. Lookups by line Uid or segment Id search
 * linearly and log an error on a miss. AddLine, DeleteLine and AddPathSegment change both lists
 * together, and AddLine can copy an existing segment for a child line with only one level of
 * nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class RoadContent : IHasName, IHasLines
{
    public const string kDefaultName = "Default";
    public const string kDigitiserSource = "Digitiser";
    public const string kOsmSource = "osm";

    private List<Line> lines;

    public RoadContent()
    {
        Name = string.Empty;
        lines = new List<Line>();
        PathSegments = new List<PathSegment>();
    }

    public string Name { get; set; }

    public List<PathSegment> PathSegments { get; set; }

    [DoNotSerialize]
    [XmlIgnore]
    public IEnumerable<Line> Lines
    {
        get
        {
            // Only the counts are compared: if PathSegments was assigned from outside, say with 3
            // segments while the cache is empty, the first read rebuilds the cache to those 3
            // lines.
            if (lines.Count != PathSegments.Count)
            {
                lines = PathSegments.Select(ps => ps.Line).ToList();
            }
            return lines;
        }
    }

    public PathSegment GetPathSegment(Guid lineUid)
    {
        var ps = PathSegments.Find(p => p.Line.Uid == lineUid);
        if (ps == null) { Debug.LogError("Path segment not found, line id: " + lineUid); }
        return ps;
    }

    /// <returns>Guid value of lineUid</returns>
    public Guid? GetLineId(int pathSegmentId)
    {
        // The number is matched against segment Ids as text, so 7 finds the segment whose Id is
        // "7".
        return GetLineId(pathSegmentId.ToString());
    }

    /// <returns>Guid value of lineUid</returns>
    public Guid? GetLineId(string pathSegmentId)
    {
        var pathSegment = PathSegments.Find(p => p.Id == pathSegmentId);
        if (pathSegment != null) { return pathSegment.Line.Uid; }
        Debug.LogError("Path segment not found, id: " + pathSegmentId);
        return null;
    }

    public Line GetLine(Guid lineUid)
    {
        // Searches the cached field rather than Lines, so it does not trigger the rebuild and sees
        // only what is cached at the time.
        return lines.Find(p => p.Uid == lineUid);
    }

    /// <summary>
    /// The line is cached together with its segment, after the parent lookup, so the two lists
    /// stay index-aligned.
    /// </summary>
    public void AddLine(Line line, Line parentLine = null)
    {
        if (parentLine != null)
        {
            // Going through Lines refreshes the cache first, and the index found there also
            // addresses PathSegments because the lists are aligned; a parentLine that is not found
            // falls through to an ordinary add.
            var parentIndex = Lines.ToList().IndexOf(parentLine);
            if (parentIndex >= 0)
            {
                var parentSegment = PathSegments[parentIndex];
                var parentId = parentSegment.ParentId;

                if (!string.IsNullOrEmpty(parentId))
                {
                    // We need to create child line instead
                    parentSegment = PathSegments.Find(p => p.Id == parentId);
                    if (parentSegment == null)
                    {
                        Debug.LogError("Unable to find parent line with id " + parentId);
                        // On failure neither the line is cached nor a segment is added, so the
                        // two lists keep the same count.
                        return;
                    }

                    // The top-level segment must itself have no parent; a chain such as child,
                    // parent, grandparent is rejected and nothing is added.
                    if (!string.IsNullOrEmpty(parentSegment.ParentId))
                    {
                        Debug.LogError("There are more than one level of line hierarhy " + parentId + " -> " + parentSegment.ParentId);
                        return;
                    }
                }

                PathSegment subLine = parentSegment.Clone();
                subLine.Line = line;
                lines.Add(line);
                PathSegments.Add(subLine);
                return;
            }
        }

        lines.Add(line);
        PathSegments.Add(new PathSegment(line));
    }

    /// <param name="line">Line has to be instance from Lines (reference comparison)</param>
    public void DeleteLine(Line line)
    {
        // The same index is removed from both lists; a line not in the cache leaves both
        // unchanged.
        var index = lines.IndexOf(line);
        if (index >= 0)
        {
            lines.RemoveAt(index);
            PathSegments.RemoveAt(index);
        }
    }

    public void AddPathSegment(PathSegment pathSegment)
    {
        lines.Add(pathSegment.Line);
        PathSegments.Add(pathSegment);
    }
}

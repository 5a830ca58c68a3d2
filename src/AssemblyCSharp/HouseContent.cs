using UnityEngine;
using AssemblyCSharp;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
    /// <summary>
    /// House content.
    /// </summary>
    [Serializable]
    public class HouseContent : IHasName, IHasLines
    {
        public HouseContent()
        {
            Name = string.Empty;
            Lines = new List<Line>();
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set;}

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        /// <value>The lines.</value>
        public List<Line> Lines { get; set; }

        // explicitly implement interface properties to allow generic access
        IEnumerable<Line> IHasLines.Lines
        {
            get
            {
                return this.Lines;
            }
        }

        /// <summary>
        /// parentLine is accepted but not used; the line is always appended at the end.
        /// </summary>
        public void AddLine(Line line, Line parentLine = null)
        {
            this.Lines.Add(line);
        }

        public void DeleteLine(Line line)
        {
            this.Lines.Remove(line);
        }
    }
}

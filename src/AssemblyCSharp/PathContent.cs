/*
 * Serializable path content record that adds a path type, a description and a grade to
 * DalvolixContent.
 */
using System;
using UnityEngine;


namespace AssemblyCSharp
{
    [Serializable]
    public class PathContent : DalvolixContent
    {
        public PathContent()
        {
            // empty constructor
        }

        public PathType PathType { get; set; }

        public string Description { get; set; }

		public string Grade { get; set; }
    }
}

/*
 * Serializable named section holding an id, an override string and a default sequence of strings,
 * which the constructor creates empty.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp
{
    [System.Serializable()]
    public class LineSection
    {        
        public LineSection()
        {
            DefaultSequence = new List<string>();
        }
        
        public string Name { get; set; }

        public string Id { get; set; }

        public List<string> DefaultSequence { get; set; }

        public string Override { get; set; }
    }
}

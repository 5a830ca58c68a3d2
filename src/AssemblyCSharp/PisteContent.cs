/*
 * Serializable data record describing a ski piste or off-piste run, extending DalvolixContent with
 * grading, grooming, surface, access and lift-link fields. Most values are nullable, so an unknown
 * value stays distinct from false or zero. Three read-only flags are derived from Difficulty,
 * PisteType and IsOpen.
 */
using System;
using System.Collections.Generic;
using AssemblyCSharp;

namespace AssemblyCSharp
{
    [Serializable]
    public class PisteContent : DalvolixContent
    {
        /// <summary>
        /// Starts LiftIds and Description as empty objects, so callers can add lifts or
        /// translations without a null check.
        /// </summary>
        public PisteContent()
        {
            LiftIds = new List<string>();
            Description = new MultiLangString();
        }

        public MultiLangString Description { get; set; }

        public int? Number { get; set; }

        public PisteType PisteType { get; set; }

        [Obsolete("Groomed is not stored in Atlas, so it should not be used. Use GroomingStatus instead.")]
        public bool? Groomed { get; set; }

        public GroomingStatus GroomingStatus { get; set; }

        public int? Rating { get; set; }

        public string Lifts { get; set; }

        public string Access { get; set; }

        public string Aspect { get; set; }

        public bool? IsOpen { get; set; }

        public bool? SnowCannon { get; set; }

        public bool? Glacier { get; set; }

        public string Sun { get; set; }

        public int? MaxGradient { get; set; }

        public string DalvolixUrl { get; set; }

        public List<string> LiftIds { get; set; }

        public SkiDifficulty Difficulty { get; set; }

        public SkiSeriousness Seriousness { get; set; }

        public RouteFinding RouteFinding { get; set; }

        public string Grade { get; set; }

        public Exposure Exposure { get; set; }

        public string Terrain { get; set; }

        public bool? WalkRequired { get; set; }

        public string TimeRequired { get; set; }

        /// <summary>
        /// Obsolete with error set to true, so any source reference to Season is a compile error
        /// rather than a warning.
        /// </summary>
        [Obsolete("Season is not stored in Atlas, so it should not be used", true)]
        public string Season { get; set; }

        public string Equipment { get; set; }

        public string Risks { get; set; }

        /// <summary>
        /// Moguls, Trees and Cliffs carry DoNotSerialize, unlike the other surface flags in this
        /// class.
        /// </summary>
        [DoNotSerialize]
        public bool? Moguls { get; set; }

        [DoNotSerialize]
        public bool? Trees { get; set; }

        [DoNotSerialize]
        public bool? Cliffs { get; set; }

        /// <summary>
        /// Read-only and derived: it is true only for SkiDifficulty.Extreme and changes whenever
        /// Difficulty does.
        /// </summary>
        public bool IsExtreme { get { return Difficulty == SkiDifficulty.Extreme; } }

        public bool IsOffPiste { get { return PisteType == PisteType.OffPiste; } }

        /// <summary>
        /// Ski piste is closed only if IsOpen is set to false
        /// </summary>
        public bool IsOpened { get { return IsOpen == null || IsOpen.Value; } }
    }
}

/*
 * Per-area configuration read through XML serialization: lists of SOS info and sub-areas, the
 * altitude segmentations and the names of the data providers.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp
{
  /// <summary>
  /// Use to create an AreaConfiguration data structure. Serialised by XmlSerialization
  /// </summary>
  [Serializable]
  public class AreaConfiguration
  {
    /// <summary>
    /// Starts with empty lists and a default segmentation, so these properties stay non-null when
    /// the XML omits them.
    /// </summary>
    public AreaConfiguration()
    {
      SOSInfoList = new List<SOSInfo>();
      SubAreas = new List<SubArea>();
      AltitudeSegmentation = new AltitudeSegmentation();
    }

    public List<SOSInfo> SOSInfoList { get; set; }

    public List<SubArea> SubAreas { get; set; }

    public AltitudeSegmentation AltitudeSegmentation { get; set; }
    public AltitudeSegmentation AltitudeSegmentationFranctional { get; set; }

    /// <summary>
    /// The fractional segmentation wins whenever it is non-null; otherwise the regular one is
    /// returned.
    /// </summary>
    public AltitudeSegmentation GetAltitudeSegmentation() { return AltitudeSegmentationFranctional ?? AltitudeSegmentation; }

    public string ImageryProvider { get; set; }
    public string MapDataProvider { get; set; }
    public string StreetDataProvider { get; set; }

    public class Attribution
    {
      public string Provider { get; set; }
      public string LicenseUrl { get; set; }
    }
  }
}

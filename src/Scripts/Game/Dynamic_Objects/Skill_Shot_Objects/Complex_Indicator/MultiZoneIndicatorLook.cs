using System;
using System.Collections.Generic;
using UnityEngine;

//! Describes look of multizone indicator
public class MultiZoneIndicatorLook : MonoBehaviour
{
    /// <summary>
    /// Matched to ZoneEntry.Index. Indices with no matching entry are drawn black.
    /// </summary>
    [Serializable]
    public class ZoneLook
    {
        //! Zone color is mapped to
        public int Index;

        //! Color
        public Color Color;
    }

    [Serializable]
    public class LookSettings
    {
        //! Indicator material
        public Material IndicatorMaterial;

        //! Look of zones
        public List<ZoneLook> Zones = new List<ZoneLook>();
    }

    public LookSettings Settings = new LookSettings();
}

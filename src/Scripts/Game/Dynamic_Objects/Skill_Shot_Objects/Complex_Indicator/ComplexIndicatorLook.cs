using System;
using UnityEngine;

//! Describes indicator look as prefab component
public class ComplexIndicatorLook : MonoBehaviour
{
    //! Progress indicator settings
    public RadialProgressIndicatorLook.LookSettings RadialIndicatorLook = new RadialProgressIndicatorLook.LookSettings();

    //! Zone indicator settings
    public ActiveZoneIndicatorLook.LookSettings ZoneIndicatorLook = new ActiveZoneIndicatorLook.LookSettings();
}

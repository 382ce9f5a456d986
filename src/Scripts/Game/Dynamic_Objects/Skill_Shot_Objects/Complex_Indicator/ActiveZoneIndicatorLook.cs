using System;
using UnityEngine;

//! Describes active zone indicator look as prefab component
public class ActiveZoneIndicatorLook : MonoBehaviour
{
    /// <summary>
    /// Selects the constructor branch. SimpleColored bakes the colours into a generated texture,
    /// with Texture1 as an optional overlay. Textured uses Texture1 as the background plus a
    /// separate Texture2 zone plane.
    /// </summary>
    public enum LookStyleType
    {
        //! Zone overlays simple indicator plane
        SimpleColored,

        //! Zone overlays textured area
        Textured
    }

    /// <summary>
    /// CustomSize is also used whenever Texture1 is null, even if UseCustomSize is off.
    /// </summary>
    [Serializable]
    public class LookSettings
    {
        //! Zone indicator material
        public Material ElementsMaterial;

        //! Zone indicator indication type
        public LookStyleType LookStyle = LookStyleType.Textured;

        //! Indicator texture (in case of textured style)
        public Texture2D Texture1;

        //! Zone texture (in case of textured style)
        public Texture2D Texture2;

        //! Whether non-texture appearance (as plane) uses custom height and width
        public bool UseCustomSize = true;

        //! Custom width and heigth (in case when custom size is used)
        public Vector2 CustomSize = new Vector2(350, 20);

        //! Main color (bars or main for simple indicators)
        public Color Color1 = Color.white;

        //! Zone color
        public Color Color2 = Color.white;

        //! Line thicknesses
        public Vector2 LineScale = Vector2.one;
    }

    public LookSettings Settings = new LookSettings();
}

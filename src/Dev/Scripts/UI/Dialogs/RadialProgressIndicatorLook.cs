/*
 * Holds the serialized appearance shared by both indicator styles, which RadialProgressIndicator
 * reads in Awake and when drawing gizmos. LookStyle picks the controller, AutoTextures chooses
 * generated discs over the Textures list, and AutoSize chooses texture pixel size over Size.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Represents progress indicator look proprerties
/// </summary>
public class RadialProgressIndicatorLook : MonoBehaviour
{
    public enum LookStyleType
    {
        TwoTexturesColored,
        TexturesSequence
    }

    [Serializable]
    public class LookSettings
    {
        public LookStyleType LookStyle;

        public bool AutoSize;

        public float Size = 25.0f;

        public Color Color1 = Color.white;
        public Color Color2 = Color.white;

        public float AutoBorderWidth = 0.25f;
        public Color AutoBorderColor = Color.black;

        public Material ElementsMaterial;

        public bool AutoTextures = true;
        public List<Texture2D> Textures;
        
        public AudioClip ProgressStepSound;
        public AudioClip ProgressResetSound;
    }

    public LookSettings Settings = new LookSettings();
}

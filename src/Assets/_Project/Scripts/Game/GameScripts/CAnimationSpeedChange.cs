/*
 * At Start, sets the playback speed of each listed clip's state on this object's Animation
 * component. Every entry needs a Clip that the Animation holds.
 */
using System;
using UnityEngine;

[ComponentDescription(Name = "Animation Speed Change Component")]
public class CAnimationSpeedChange : ComponentBase 
{
    [Serializable]
    public class AnimationSpeedData
    {
        public AnimationClip Clip;
        public float NewSpeed;
    }

    public AnimationSpeedData[] AnimationSpeedSet;

    private void Start()
    {
        foreach (var data in AnimationSpeedSet)
        {
            AnimationState state = animation[data.Clip.name];
            state.speed = data.NewSpeed;
        }
    }

}

/*
 * Declares the touch and drag event payloads raised through GEvents, each marked as needing no
 * handler. Touch events name a finger by TouchUid and by TouchIndex, where index 0 marks the
 * primary touch. MTInputState consumes the began, updated and ended touch events to keep its touch
 * list, and InputAutoPlayHelper watches TouchBegan to stop scripted playback.
 */
using UnityEngine;

public static class InputEvents
{
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class TouchBegan : GEvents.ActionEvent<TouchBegan>
    {
        public int TouchUid;
        public int TouchIndex;
        public Vector2 Position;

        public bool IsPrimary
        {
            get
            {
                // Index 0 marks the primary touch, the same rule MTInputState.Touch applies.
                return TouchIndex == 0;
            }
        }
    }
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class TouchEnded : GEvents.ActionEvent<TouchEnded>
    {
        public int TouchUid;
        public int TouchIndex;
        public Vector2 Position;
        public float DeltaTime;

        public bool IsPrimary
        {
            get
            {
                return TouchIndex == 0;
            }
        }
    }
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class TouchUpdated : GEvents.ActionEvent<TouchUpdated>
    {
        public int TouchUid;
        public int TouchIndex;
        public Vector2 Position;
        public Vector2 Delta;
        public float DeltaTime;

        public bool IsPrimary
        {
            get
            {
                return TouchIndex == 0;
            }
        }

        public bool IsMoved
        {
            get
            {
                // Any nonzero component counts as movement with no threshold, so a delta of
                // (0.001, 0) already reports true.
                return Delta != Vector2.zero;
            }
        }
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class DragStarted : GEvents.ActionEvent<DragStarted>
    {
        public Vector2 Position;
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class DragUpdated : GEvents.ActionEvent<DragUpdated>
    {
        public Vector2 Position;
        public Vector2 Delta;
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class DragFinished : GEvents.ActionEvent<DragFinished>
    {
        public Vector2 Position;
    }
}

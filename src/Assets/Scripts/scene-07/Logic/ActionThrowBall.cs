/*
 * An action that broadcasts a ThrowBall event carrying the configured ThrowResult and the object
 * that ran the action as Target. ThrowingKinderController throws toward that target and uses
 * ThrowResult to choose a catch or a miss.
 */
using System;
using UnityEngine;
using static GEvents;

[ComponentDescription(Name="Action Throw Ball", WorkingScene="scene-07")]
public class ActionThrowBall : ActionBase 
{
    public bool ThrowResult = false;

    [EventDescription(HandlerRequirement = HandlerRequirementType.Required)]
    public class ThrowBall : ActionEvent<ThrowBall>
    {
        public bool State = false;
        public GameObject Target = null;
    }
    
    protected override void DoActionImpl(GameObject sender)
    {
        ActionEvent<ThrowBall>.Call(new ThrowBall {State = ThrowResult, Target = sender });
    }
}

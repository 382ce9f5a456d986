/*
 * An action that broadcasts ActionTouch with the configured button type, naming this component's
 * own object as Sender rather than the object passed in.
 */
using UnityEngine;
using static GEvents;

[ComponentDescription(Name="Action Touch Button Action", WorkingScene="scene-08")]
public class ActionTouchActionButton : ActionBase 
{
    public CActionButton.ActionTouch.ActionType Action; 
    
    protected override void DoActionImpl(GameObject sender)
    {
        ActionEvent<CActionButton.ActionTouch>.Call(new CActionButton.ActionTouch { TypeAction = Action, Sender = gameObject });
    }
}

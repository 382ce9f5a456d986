/*
 * Waits until the end of the first frame after this component starts, then raises the
 * StartOtherGamesScene action event once.
 */
using UnityEngine;
using System.Collections;

public class OtherGamesNotification : MonoBehaviour
{
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class StartOtherGamesScene : GEvents.ActionEvent<StartOtherGamesScene>
    {}

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        GEvents.ActionEvent<StartOtherGamesScene>.Call();
    }
}

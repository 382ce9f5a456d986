/*
 * Raises a DoRateApp event carrying the inspector-chosen RateType whenever Touched runs on this
 * button.
 */
using UnityEngine;

public class RateAppButton : MonoBehaviour
{
    public GameInfo.AppRateState RateType;

    private void Touched()
    {
        GEvents.ActionEvent<RateApplicationControl.DoRateApp>.Call(new RateApplicationControl.DoRateApp { RateState = this.RateType });
    }
}

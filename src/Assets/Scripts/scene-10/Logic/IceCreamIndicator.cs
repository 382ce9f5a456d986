/*
 * Animates this object's y scale from InitValue to EndValue over MeltTime seconds once the teller
 * finishes, and raises OnFailGame if the tween runs to the end. StopGame halts the tween, so the
 * fail event does not fire. OnRestartGame puts the scale back to InitValue and starts the same
 * tween again.
 */
using UnityEngine;

//Управляет прогрессом шоколадки.
[UserComponent("ПАРАМЕТРЫ ИНДИКАТОРА МОРОЖЕНОГО")]
[ComponentDescriptionAttribute(Name = "Ice Cream Indicator", WorkingScene = "scene-10")]
public class IceCreamIndicator : ComponentBase {
	
	[UserProperty("Время за которое индикатор достигнет максимального значения")]
	public float MeltTime;
	public float InitValue;
	public float EndValue;
	
	public EventPoint OnFailGame = new EventPoint();
	
	[GEvents.EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        // animation of indicator
        iTween.ValueTo(gameObject, Utils.Hash("from", InitValue, "to", EndValue, 
                                        "time", MeltTime, "easetype", iTween.EaseType.linear, 
                                        "oncomplete", "OnMeltComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnMeltUpdate",
                                        "onupdatetarget", gameObject));
    }
	
	private void StopGame()
    {
		iTween.Stop(gameObject);
	}

    private void OnMeltUpdate(float value)
    {
		var scale = transform.localScale;
		// Only y changes; x and z keep their scene values.
		scale.y = value;
		transform.localScale = scale;
	}

    private void OnMeltComplete()
    {
		OnFailGame.Raise(gameObject);
	}

    [GEvents.EventHandler]
    void OnRestartGame(ActionRestartGame.RestartGame ev)
    {
        // The scale is reset first, so the bar shows the start value before the tween's first
        // update.
        var scale = transform.localScale;
		scale.y = InitValue;
		transform.localScale = scale;

        iTween.ValueTo(gameObject, Utils.Hash("from", InitValue, "to", EndValue, 
                                        "time", MeltTime, "easetype", iTween.EaseType.linear, 
                                        "oncomplete", "OnMeltComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnMeltUpdate",
                                        "onupdatetarget", gameObject));
    }

}

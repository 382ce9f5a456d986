/*
 * Raises OnGvozd with this object whenever TakeGvozd is invoked by name.
 */
using UnityEngine;

//Перенаправляет события анимации клипа ded_close_jer
[ComponentDescriptionAttribute(Name = "Redirect Animation Events", WorkingScene = "scene-09")]
public class RedirectAnimationEvents : ComponentBase {

	public EventPoint OnGvozd = new EventPoint();
	
	private void TakeGvozd()
    {
        OnGvozd.Raise(gameObject);
	}
}

/*
 * On each frame the chosen key (F4 by default) goes down, raises OnKey with this game object and
 * writes a debug log line.
 */
using UnityEngine;


[ComponentDescription(Name="Input Key")]
public class CInputKeyListener : ComponentBase {

	public KeyCode Key = KeyCode.F4;
	public EventPoint OnKey = new EventPoint();
	
	void Update() {
		if (Input.GetKeyDown(Key)) {
			OnKey.Raise(gameObject);
			Debug.Log("KEY !");
		}
	}
}

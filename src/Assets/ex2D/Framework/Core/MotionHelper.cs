/*
 * Motion helpers: stepping a point toward a target, and coroutines that interpolate a float or a
 * Color over time and report each value to a handler.
 */
using UnityEngine;
using System;
using System.Collections;

public static class MotionHelper
{
	public static bool LinearStep(ref Vector3 pos, Vector3 targetPos, float step) {
		Vector3 dir  = (targetPos - pos).normalized;
		var next = pos + dir * step;
		// If the remaining direction no longer points along dir, the step reached or passed the
		// target. The point then snaps to the target and the method returns false; it also returns
		// false when pos already equals the target.
		var skip = Vector3.Dot((targetPos - next).normalized, dir) <= 0;
		if(skip)
			pos = targetPos;
		else
			pos = next;
		return !skip;
	}
	
	public static bool LinearStep(ref Vector2 pos, Vector2 targetPos, float step) {
		var v = (Vector3)pos;
		var res = LinearStep(ref v, targetPos, step);
		pos = MathUtils.V2FromV3(v);
		return res;
	}
	
	public static IEnumerator ChangeLinear(float from, float to, float time, Func<float> step, Action<float> handler) {
		var t = 0f;
		do {
			// With no step function, Time.deltaTime drives the progress. The clamp makes the last
			// handler call receive exactly `to`, which ends the loop.
			t += step==null ? Time.deltaTime : step();
			if(t>time) {
				t = time;
			}
			float value = Mathf.Lerp(from, to, t/time);
			handler(value);
			if(t<time) {
				yield return null;
			}
		} while(t!=time);
	}
	
	/// <summary>
	/// The closure keeps the previous real time, so each call returns the time elapsed since the
	/// last call, independent of the time scale.
	/// </summary>
	public static Func<float> GetRealtimeDelta() {
		var  prevTime = Time.realtimeSinceStartup;
		Func<float> func = ()=>{
			var time = Time.realtimeSinceStartup;
			var dt = time - prevTime;
			prevTime = time;
			return dt;
		};
		return func;
	}
	
	public static IEnumerator ChangeColor(Color from, Color to, float time, Action<Color> handler) {
		var linearProcessor = ChangeLinear(0, 1, time, null, (value)=>{
			handler(Color.Lerp(from, to, value));
		});
		// Runs ChangeLinear by hand and yields once for each of its steps.
		while(linearProcessor.MoveNext()) {
			yield return null;
		}
	}
}

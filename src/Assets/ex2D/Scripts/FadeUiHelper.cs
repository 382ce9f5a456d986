/*
 * Fades a UI sprite between transparent and a fixed 0.75 alpha, and during the fade it activates
 * an input-blocking collider on the main camera. FadeIn activates the object and shows the blocker
 * before animating. FadeOut animates and then deactivates both, so the blocker stays on from a
 * fade-in until the next fade-out ends.
 */
using UnityEngine;
using System;
using System.Collections;

using Coroutine = UnityEngine.Coroutine;
using IEnumerator = System.Collections.IEnumerator;

public class FadeUiHelper : MonoBehaviour {
  public Action<float> OnFade;
  public GameObject MainCameraBlocker;
  
  private float m_initialAlpha = -1;

  private void Awake() {
    UISprite visual = gameObject.GetComponent<UISprite>();
    m_initialAlpha = 0.75f;
    visual.alpha = 0.0f;
  }

  private GameObject GetMainCameraBlocker() {
    if (MainCameraBlocker == null) {
      Camera cam = Camera.main;
      if (MainCameraBlocker == null) {
        // Created lazily once: a thin 3000 by 3000 box collider parented to the main camera just
        // beyond its near clip plane, starting inactive.
        MainCameraBlocker = new GameObject("Input Blocker", typeof(BoxCollider));
        MainCameraBlocker.transform.parent = cam.gameObject.transform;
        MainCameraBlocker.transform.localRotation = Quaternion.identity;
        MainCameraBlocker.transform.localScale = Vector3.one;
        MainCameraBlocker.transform.localPosition = new Vector3(0, 0, cam.nearClipPlane + 0.02f);
        ((BoxCollider)MainCameraBlocker.collider).size = new Vector3(3000, 3000, 0.01f);
        MainCameraBlocker.SetActive(false);
      }
    }
    return MainCameraBlocker;
  }

  public void SetFadeInProgress(float a) {
    // Maps progress from 0..1 to an alpha of 0..0.75; for example, 0.5 gives 0.375.
    float alpha = Mathf.Lerp(0, m_initialAlpha, a);
    UISprite visual = gameObject.GetComponent<UISprite>();
    visual.alpha = alpha;
  }

  public Coroutine FadeIn(float time) {
    // The object is activated before StartCoroutine, since Unity cannot start a coroutine on an
    // inactive object.
    gameObject.SetActive(true);
    return StartCoroutine(Fade_Routine(time, true));
  }

  public Coroutine FadeOut(float time) {
    return StartCoroutine(Fade_Routine(time, false));
  }

  private IEnumerator Fade_Routine(float time, bool isVisible) {
    UISprite sprite = gameObject.GetComponent<UISprite>();
    if (isVisible == true) {
	    sprite .alpha = 0.0f;
      gameObject.SetActive(true);
	  GetMainCameraBlocker().SetActive(true);
	}
 
	yield return StartCoroutine(MotionHelper.ChangeLinear (0, 1, time, MotionHelper.GetRealtimeDelta(), (a) => {
	      float newAlpha = (isVisible ? a : (1.0f - a));
          if (OnFade != null) {
              OnFade(newAlpha);
          }
          this.SetFadeInProgress(newAlpha);
      }));

    if (isVisible == false) {
      sprite.alpha = 0.0f;
      gameObject.SetActive(false);
	  GetMainCameraBlocker().SetActive(false);	
    }
  }
}

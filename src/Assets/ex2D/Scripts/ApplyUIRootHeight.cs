/*
 * Once in Awake, sets the scene's UIRoot manual height from a table keyed by exact screen height.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using IEnumerator = System.Collections.IEnumerator;
using Screen = UnityEngine.Screen;

public class ApplyUIRootHeight : MonoBehaviour {
  [Serializable]
  public class HeightEntry {
    public int ScreenHeight;
    public int UIManualHeight;
  }
  public List<HeightEntry> HeightSettigns;

	// Use this for initialization
	private void Awake () {
    // Only an exact pixel match counts and the first matching entry wins; with no match, the
    // UIRoot keeps its own height.
    HeightEntry foundEntry = HeightSettigns.Find((he) => { return he.ScreenHeight == Screen.height; });
    if (foundEntry != null) {
      UIRoot root = FindObjectOfType<UIRoot>();
      if (root != null) {
        root.manualHeight = foundEntry.UIManualHeight;
      }
    }
	}
}

/*
 * Runs an endless slideshow by crossfading two stacked UITexture layers. Start makes both layers
 * visible with only the first opaque, then a coroutine repeats the same cycle: wait, fade one
 * layer into the other, swap their roles, and load the next texture into the layer that is now
 * hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SlideChanger : MonoBehaviour {
	
	public UITexture Texture1;
	public UITexture Texture2;
	
	public float SlideShowTime = 4f;
	public float SlideCrossfadeTime = 1f;
	
	void Start() {
		Texture1.gameObject.SetActive(true);
		Texture2.gameObject.SetActive(true);
		
		Texture1.alpha = 1f;
		Texture2.alpha = 0f;
		
		StartCoroutine(Update_Routine());
	}
	
	public List<Texture> SlideTextures;
	
	/// <summary>
	/// Cycles through SlideTextures forever, wrapping back to index 0; an empty list throws on the
	/// first read.
	/// </summary>
	IEnumerator<Texture> GetNextSlideTexture() {
		int slideIndex = 0;
		while(true) {
			yield return SlideTextures[slideIndex];
			++slideIndex;
			if(slideIndex == SlideTextures.Count) {
				slideIndex = 0;
			}
		}
	}
	
	IEnumerator Update_Routine() {
		var slideEnumerator = GetNextSlideTexture();
		
		System.Func<Texture> getNextSlide = () => {
			slideEnumerator.MoveNext();
			return slideEnumerator.Current;
		};
		
		UITexture visibleSlide = Texture1;
		UITexture nextSlide = Texture2;
		
		visibleSlide.mainTexture = getNextSlide();
		nextSlide.mainTexture = getNextSlide();
					
		bool isActive = true;
		while(isActive) {
			yield return new WaitForSeconds(SlideShowTime);
			yield return StartCoroutine(MotionHelper.ChangeLinear(0f, 1f, SlideCrossfadeTime, null, a => {
				visibleSlide.alpha = 1 - a;
				nextSlide.alpha = a;
			}));
			
			// After the swap, the hidden layer gets the next slide, so slides A, B, C show in the
			// order A, B, C, A, and so on.
			UITexture temp = visibleSlide;
			visibleSlide = nextSlide;
			nextSlide = temp;
			
			nextSlide.mainTexture = getNextSlide();
			
		}
	}
}

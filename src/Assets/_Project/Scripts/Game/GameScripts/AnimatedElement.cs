/*
 * Repeatedly waits a random period, shows AnimatedObject, plays its exSprite animation to the end
 * and hides it again. Hiding sets the sprite alpha to zero rather than deactivating the object.
 * Disabling this component stops the cycle and, with HideElement, deactivates the object.
 * m_isPlaying starts from PlayOnStart in Awake and decides whether OnEnable restarts the cycle.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimatedElement : MonoBehaviour
{
	public bool HideElement = true;
	public GameObject AnimatedObject;
	public float RandomPeriodMin = 3.0f;
	public float RandomPeriodMax = 8.0f;
	public string SpriteAnimationName = string.Empty;
	public bool PlayOnStart = true;

	[NonSerialized] public bool m_isPlaying;
	
	private void Hide(GameObject o)
	{
	    ObjectUtils.SafeAccessComponent<exSprite>(o, delegate(exSprite s)
	    {
	        s.color = new Color(1, 1, 1, 0);
	    });
	}
	
	private void Show(GameObject o)
	{
	    ObjectUtils.SafeAccessComponent<exSprite>(o, delegate(exSprite s)
	    {
	        s.color = Color.white;
	    });
	}
	
	private void Awake()
	{
		m_isPlaying = PlayOnStart;
	}
	
	private void OnEnable()
	{
		// An empty AnimatedObject means this object animates itself.
		if(AnimatedObject == null)
		{
			AnimatedObject = gameObject;
		}
		
		if(m_isPlaying)
		{
			StartCycles();
		}
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
		if(HideElement && AnimatedObject != null)
		{
			AnimatedObject.SetActiveRecursively(false);
		}
	}
	
	public void StartCycles()
	{
		m_isPlaying = true;
		AnimatedObject.SetActiveRecursively(true);
		if(HideElement)
		{
			Hide(AnimatedObject);
		}
		StartCoroutine(Timer_Routine(AnimatedObject));
	}
	
	private IEnumerator Timer_Routine(GameObject targetObject)
	{
		while(true)
	    {
			float waitPeriod = UnityEngine.Random.Range(RandomPeriodMin, RandomPeriodMax);
			// Waits are drawn from RandomPeriodMin to RandomPeriodMax; a period of zero or less
			// waits one frame instead.
			if(waitPeriod > 0)
			{
				yield return new WaitForSeconds(waitPeriod);
			}
			else
			{
				yield return null;
			}
			if(targetObject != null && targetObject.active)
			{
				Show(targetObject);
				exSpriteAnimation spriteAnimation = targetObject.GetComponent<exSpriteAnimation>();
		        if (spriteAnimation != null && !string.IsNullOrEmpty(SpriteAnimationName))
		        {
		            spriteAnimation.Play(SpriteAnimationName);
					// Keeps the element shown while IsPlaying(string.Empty) reports true, checking
					// once per frame.
					while(spriteAnimation.IsPlaying(string.Empty))
					{
						yield return null;
					}
				}
				if(HideElement)
				{
					Hide(targetObject);
				}
			}
			
		} 
	}
}

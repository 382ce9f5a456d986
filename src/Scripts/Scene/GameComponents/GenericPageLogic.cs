/*
 * Base for page scripts. It runs OnSceneAppear exactly once per scene, either on the first
 * Page.PageAppear event or after a two-second fallback, whichever comes first.
 */
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(AutoSubscriber))]
public abstract class GenericPageLogic : ComponentBase 
{
	#region METHODS:
    protected GenericPageLogic()
    {}
	
    /// <summary>
    /// Zero or negative totals are ignored, so the progress display is not initialized.
    /// </summary>
    protected void SetProgressTotal( int progressTotal )
    {
        if( progressTotal > 0 )
        {
            ProgressTextHelper.InitializeProgress.Call( progressTotal );
        }
    }

    protected virtual void OnSceneAppear()
    {
            
    }

    IEnumerator Start()
    {
        // Shared flag that keeps the event path and the timeout path from both calling
        // OnSceneAppear.
        bool isInitialized = false;
        Action handleSceneAppear = ()=>{
            if( !isInitialized )
            {
                isInitialized = true;
                OnSceneAppear();
            }
        };

        var subscriber = GEvents.I.Subscribe<Page.PageAppear>( (ev) => { 
            handleSceneAppear(); 
        });
        // After two seconds the subscription is dropped and the hook runs anyway if no PageAppear
        // arrived.
        yield return new WaitForSeconds( 2.0f );
        subscriber.Unsubscribe();
        handleSceneAppear();
    }

    #endregion METHODS
}

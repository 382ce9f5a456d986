/*
 * Feeds a page's texts and sounds to the interface when the page starts, and plays the page's
 * ending when its game is done. Start looks up the help, tale (single or multipart), task and
 * progress texts in the TextHolder and broadcasts each one. It then starts the tale on the first
 * PageAppear event or after two seconds, whichever comes first. When GameIsDone arrives, page
 * input is turned off, and FinalizePage waits out the optional delays and the closing speech
 * before it asks for the next scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[RequireComponent( typeof( AutoSubscriber ) ),
RequireComponent( typeof( TextHolder ) )]
public class PageInterfaceData : MonoBehaviour
{
	public AudioClip StartTaleSound;
	public AudioClip EndTaleSound;
	
	public string TaleText = "tale";
	public string HelpText = "help";
	public string TaskText = "task";
	public string ProgressText = "progress";
	public string ProgressFormatText = "progress_format";
	/// <summary>
	/// A value of zero or below skips progress setup.
	/// </summary>
	public int TotalItems = -1;
	
	public List< TellerControl.TalePart > MultipartTale = new List< TellerControl.TalePart >();
	
	/// <summary>
	/// Delays of zero or below are skipped.
	/// </summary>
	public float StartDelay = -1;
	public float EndDelay = -1;

	public bool ShowTaleOnStart = true;

	private IEnumerator Start()
	{
		TextHolder textHolder = GetComponent< TextHolder >();
		if( textHolder != null && textHolder.Text != null )
		{
			// A missing text is logged as an error and an empty one as a warning; in both cases
			// the callback does not run, so no event is sent for that text.
			Action< string, Action<string> > setText = ( textName, callback ) =>
			{
				string text = textHolder.GetText( textName );
				if( text == null )
					Debug.LogError( Logs.Fmt( "Text [{0}] isn't specified", textName ) );
				else if( text == string.Empty )
					Debug.LogWarning( Logs.Fmt( "Text [{0}] is empty string", textName ) );
				else
					callback( text );
			};
			
			setText( HelpText, ( text ) =>
			{
				GEvents.ActionEvent< HelpControl.SetHelpText >.Call( new HelpControl.SetHelpText() { Text = text } );
			} );

			if( MultipartTale == null || MultipartTale.Count == 0 )
			{
				setText( TaleText, ( text ) =>
				{
					GEvents.ActionEvent< TellerControl.SetTale >.Call( new TellerControl.SetTale() { TaleText = text, TaleSound = StartTaleSound } );
				} );
			}
			else
			{
				TellerControl.TalePart[] taleParts = new TellerControl.TalePart[ MultipartTale.Count ];
				for( int i = 0; i < MultipartTale.Count; ++i )
				{
					TellerControl.TalePart part = MultipartTale[ i ];
					// Parts without their own text name use the tale name plus the index, for
					// example tale0 and tale1.
					string talePartName = string.IsNullOrEmpty( part.Text ) ? string.Format( "{0}{1}", TaleText, i ) : part.Text;
					// Each part starts with empty text, so a missing entry still yields a part.
					// setText runs its callback before it returns, so i still holds this part's
					// index.
					taleParts[ i ] = new TellerControl.TalePart() { Sound = part.Sound, Text = string.Empty };
					setText( talePartName, ( text ) =>
					{
						taleParts[ i ].Text = text;
					} );
				}
				// All parts are sent together once every lookup has been tried.
				TellerControl.SetMultipartTale.Call( taleParts );
			}
			setText( TaskText, ( text ) =>
			{
				// Task text is shown upper-cased.
				GEvents.ActionEvent< ServiceText.SetTaskText >.Call( new ServiceText.SetTaskText() { Text = text.ToUpper() } );
			} );
			
			string progressText = textHolder.GetText( ProgressText );
			string progressFormat = textHolder.GetText( ProgressFormatText );
			// Progress is sent when either string is found; the other one may be null.
			if( progressFormat != null || progressText != null )
			{
				GEvents.ActionEvent< ServiceText.SetProgressText >.Call( new ServiceText.SetProgressText() { Text = progressText, FormattedText = progressFormat } );
			}
		}
		
		// Shared by the event handler and the timeout path, so the tale setup runs at most once.
		bool taleIsStarted = false;
		
		Action startTale = () =>
		{
			// With no text set, nothing starts, so ShowTaleOnStart and TotalItems have no effect.
			if( textHolder.Text == null )
				return;

			if( !taleIsStarted )
			{
				taleIsStarted = true;
				if (ShowTaleOnStart) {
					TellerControl.TaleEvent.Show( null );
				}
				if( TotalItems > 0 )
				{
					ProgressTextHelper.InitializeProgress.Call( TotalItems );
				}
			}
		};
		
		GEvents.ISubscriber subscriber = GEvents.I.Subscribe< Page.PageAppear >( ( ev ) =>
		{
			startTale();
		} );
		
		// Fallback: after two seconds the subscription is dropped and the tale is started
		// directly; the flag makes this a no-op if PageAppear already started it.
		yield return new WaitForSeconds( 2 );
		subscriber.Unsubscribe();
		startTale();
	}
	
	private IEnumerator FinalizePage()
	{
		if( StartDelay > 0 )
		{
			yield return new WaitForSeconds( StartDelay );
		}
		// With an end sound, the loop below waits until the sound's stopped callback clears this
		// flag.
		bool waitForSpeech = EndTaleSound != null;
		if( waitForSpeech )
		{
			GEvents.FuncEvent< SoundCalls.PlaySingle, AudioSource > .Call( new SoundCalls.PlaySingle()
			{
				Clip = EndTaleSound, Channel = "TellerSpeech", StopedCallback = () =>
				{
					waitForSpeech = false;
				}
			} );
		}
		while( waitForSpeech )
		{
			yield return null;
		}
		
		if( EndDelay > 0 )
		{
			yield return new WaitForSeconds( EndDelay );
		}
		
		GEvents.ActionEvent< Page.ActivateNextScene>.Call();
	}

	[GEvents.EventHandler]
	private void HandleGameIsDone( Page.GameIsDone ev )
	{
		// Input is turned off first, so the player cannot interact while the ending plays.
		GEvents.ActionEvent<PageInput.EnablePageInput>.Call( new PageInput.EnablePageInput() { Enable = false } );
		StartCoroutine( FinalizePage() );
	}
}

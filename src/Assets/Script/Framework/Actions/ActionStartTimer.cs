/*
 * Runs a coroutine timer that raises OnTime after each wait and OnDone once at the end. A trigger
 * while the timer is running is ignored. StopTimer, reached by name through SendMessage, ends the
 * loop early.
 */
using System.Collections;
using UnityEngine;

[ComponentDescription( Name = "Start Timer" )]
public class	ActionStartTimer : ActionBase
{
	public	EventPoint				OnTime = new EventPoint();
	public	EventPoint				OnDone = new EventPoint();
	
	/// <summary>
	/// A negative value repeats without end. A value of 0 raises only OnDone.
	/// </summary>
	public	int						Repeats = -1;
	
	public	float					Period = 0.1f;
	
	public	bool					UseRandomPeriod = false;
	public	float					RandomPeriodMin = 0.1f;
	public	float					RandomPeriodMax = 10f;
	
	private	bool					m_timerStarted = false;
	
	private	bool					m_forceToStop = false;
	
	
	protected override void			DoActionImpl( GameObject target )
										{
											if ( m_timerStarted )
												return;
											
											StartCoroutine( Timer_Routine( target ) );
										}
	
	private	IEnumerator				Timer_Routine( GameObject targetObject )
										{
											m_timerStarted		= true;
											m_forceToStop		= false;
											
											bool	isInfinite = Repeats < 0;
											
											int	counter = Repeats;
											
											while ( isInfinite || counter > 0 )
											{
												if ( m_forceToStop )
													break;
												
												// A random period is drawn again for each tick
												// between RandomPeriodMin and RandomPeriodMax. A
												// period that is not positive fires without waiting.
												float	waitPeriod = UseRandomPeriod ? UnityEngine.Random.Range( RandomPeriodMin, RandomPeriodMax ) : Period;
												
												if ( waitPeriod > 0.0f )
													yield return new WaitForSeconds( waitPeriod );
												
												// A stop request during the wait suppresses that
												// tick's OnTime, but OnDone is still raised.
												if ( !m_forceToStop )
													OnTime.Raise( targetObject );
												
												if ( !isInfinite )
													--counter;
											}
											
											OnDone.Raise( targetObject );
											
											m_timerStarted		= false;
										}
	
	/// <summary>
	/// Private, and reached only by name, as ActionStopTimer does through SendMessage.
	/// </summary>
	private	void					StopTimer()
										{
											if ( m_timerStarted )
												m_forceToStop = true;
										}
}

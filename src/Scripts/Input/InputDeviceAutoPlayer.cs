/*
 * Plays a text script of touch commands as a synthetic touch device. PlayScript parses the text
 * into a chain of iterators inside a ScriptPlayer, and each UpdateState call from the
 * TouchController advances that chain by one step and raises whatever touch it yields. When the
 * chain runs out, or StopScript is called, the stop callback runs at once and Ended touches are
 * queued for every touch still in Began or Updated state. Those Ended touches are raised on the
 * next UpdateState, or later in the same call when the script ran out, and the device then
 * disables itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scripted touch device, plays touch commands from a text script
/// </summary>
public class InputDeviceAutoPlayer : TouchController.InputDevice
{
    /// <summary>
    /// Shared by every scripted touch. It differs from InputDeviceInjector's uid, so both devices
    /// can hold a touch at once without TouchController rejecting a duplicate began uid.
    /// </summary>
    public const int DefaultTouchUid = 1500;

    private ScriptPlayer m_script;
    private System.Action m_callback;
    private bool m_isPaused;

    /// <summary>
    /// Last batch the script raised; StopScript ends the touches in it that were still active.
    /// </summary>
    private List<TouchData> m_lastTouches;
    /// <summary>
    /// Ended touches queued by StopScript, raised once by the following UpdateState and then
    /// cleared.
    /// </summary>
    private List<TouchData> m_forcedTouches;
    /// <summary>
    /// Set by StopScript so that UpdateState disables the device only after the queued Ended
    /// touches have gone out; PlayScript clears it.
    /// </summary>
    private bool m_forceToDisable;

    public override void UpdateState()
    {
        if (m_script != null)
        {
            // While paused, the || short-circuits, so the script is not advanced and counts as
            // still playing. A false return means the command chain is exhausted.
            if (m_isPaused || m_script.UpdateState( (touches) => {
                m_lastTouches = new List<TouchData>(touches);
                RaiseInput(touches); 
            } ))
            {
                // continue playing
            }
            else
            {
                // end of script
                StopScript();
            }
        }

        if (m_forcedTouches != null)
        {
            if (m_forcedTouches.Count > 0)
            {
                RaiseInput(m_forcedTouches.ToArray());
            }

            m_forcedTouches = null;
        }

        if (m_forceToDisable)
        {
            m_forceToDisable = false;
            IsEnabled = false;
        }
    }

    /// <summary>
    /// Replaces any running script with a fresh ScriptPlayer, whose position sentinel makes the
    /// first move_to start a touch, and re-enables the device. The previous script's stop callback
    /// is overwritten without being called.
    /// </summary>
    public void PlayScript(string scriptText, System.Action stopedCallback)
    {
        m_isPaused = false;

        m_script = new ScriptPlayer();
        m_script.Parse(scriptText);

        m_callback = stopedCallback;

        m_forceToDisable = false;
        IsEnabled = true;
    }

    public void StopScript()
    {
        if (m_lastTouches != null)
        {
            m_forcedTouches = new List<TouchData>();

            // force finish each active touch input
            foreach( var t in m_lastTouches )
            {
                // Only touches still down need an Ended; a touch that already ended in the last
                // batch is left out.
                if (t.State == TouchState.Began || t.State == TouchState.Updated)
                {
                    var tc = new TouchData() 
                        { 
                            State = TouchState.Ended, 
                            Uid = t.Uid, 
                            DeltaPosition = Vector2.zero, 
                            Position = t.Position 
                        };
                    m_forcedTouches.Add( tc );
                }
            }
        }

        m_script = null;
        m_forceToDisable = true;

        // The callback is cleared before it runs, so a callback that calls PlayScript keeps its
        // new callback. That PlayScript also clears m_forceToDisable, which keeps the device
        // enabled.
        var cb = m_callback;
        m_callback = null;

        if (cb != null)
        {
            cb();
        }
    }

    public void PauseScript(bool pause)
    {
        m_isPaused = pause;
    }

    private class ScriptPlayer
    {
        /// <summary>
        /// Screen position of the last touch passed on by UpdateState. Infinity marks that no touch
        /// has been played yet, which Command_MoveTo checks.
        /// </summary>
        private Vector2 m_lastPosition = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        /// <summary>
        /// True while the last touch passed on was not Ended; Command_Wait uses it to decide
        /// whether to keep the touch alive.
        /// </summary>
        private bool m_isTouched = false;

        /// <summary>
        /// Projects a world point at near-clip depth through Camera.main to a screen point and
        /// reduces it to a Vector2.
        /// </summary>
        private static Vector2 WorldToScreen(Vector2 worldPos)
        {
            return MathUtils.V2FromV3( Camera.main.WorldToScreenPoint( new Vector3(worldPos.x, worldPos.y, Camera.main.nearClipPlane) ) );
        }

        /// <summary>
        /// Each line is split on spaces: the first token is not read, the second names the command,
        /// and the third holds ';'-separated numbers parsed with the invariant culture. For
        /// example, 'x move_to 1.5;2;0.3' moves to world (1.5, 2) over 0.3 seconds. Empty lines,
        /// including those left by \r\n splits, and '//' lines are skipped. Lines with fewer than
        /// two tokens are logged, and unknown commands are ignored. Always returns true.
        /// </summary>
        public bool Parse( string text )
        {
            var lines = text.Split(new [] { '\n', '\r' } );
            Func<string,float[]> parseNumbers = (str) => 
            {
                var p = str.Split(';');
                float[] par = new float[p.Length];
                for (int i = 0; i<par.Length; i++)
                {
                    par[i] = float.Parse(p[i], System.Globalization.CultureInfo.InvariantCulture);
                }
                return par;
            };

            var commandList = new List<IEnumerator>();

            foreach( var l in lines )
            {
                if (string.IsNullOrEmpty(l) || l.StartsWith("//"))
                {
                    continue;
                }

                var cmd = l.Split( new [] { ' ' } );
                if (cmd.Length < 2)
                {
                    Logs.LogW("bad script line '{0}'", l);
                }
                else
                {
                    var commandName = cmd[1];

                    if (commandName == "move_to")
                    {
                        var par = parseNumbers(cmd[2]); //  pos:x;y , time:t
                        commandList.Add( Command_MoveTo(new Vector2(par[0],par[1]), par[2] ) );
                    }
                    else if (commandName == "began")
                    {
                        var par = parseNumbers(cmd[2]); // pos:x;y
                        commandList.Add( Command_Began(new Vector2(par[0],par[1]) ));
                    }
                    else if (commandName == "ended")
                    {
                        commandList.Add( Command_Ended() );
                    }
                    else if (commandName == "wait")
                    {
                        var par = parseNumbers(cmd[2]); // time:t
                        commandList.Add( Command_Wait( par[0] ));
                    }
                }
            }

            // The iterators are only created here. Their bodies run later as BuildPlayer drives
            // them, so checks such as m_lastPosition see play-time state, not parse-time state.
            m_commands = BuildPlayer(commandList);

            return true;
        }

        /// <summary>
        /// If no touch has been played yet, yields two touches at the target: one with the default
        /// state, then an Updated one. Otherwise it moves from the last position towards the
        /// target, one touch per step. Example: time 0.3 with 0.1 s frames gives fractions 1/3, 2/3
        /// and 1, while a time of 0 or less gives a single step at the target.
        /// </summary>
        private IEnumerator Command_MoveTo( Vector2 pos, float time )
        {
            if (m_lastPosition.x == float.PositiveInfinity)
            {
                Debug.Log("Began");
                // first interation
                yield return new TouchData() 
                    { 
                        Position = WorldToScreen(pos), 
                        Uid = DefaultTouchUid, 
                        DeltaPosition = Vector2.zero 
                    };

                yield return new TouchData() 
                    { 
                        Position = WorldToScreen(pos), 
                        Uid = DefaultTouchUid, 
                        DeltaPosition = Vector2.zero,
                        State = TouchState.Updated,
                    };

            }
            else
            {
                float t = time;
                var startPos = m_lastPosition;
                do 
                {
                    t -= Time.deltaTime;
                    if (t < 0) 
                    {
                        t = 0;
                    }

                    // The target is converted every step, so camera motion during the move shifts
                    // the end point.
                    var newPos = Vector2.Lerp( startPos, WorldToScreen(pos), time > 0 ? 1-t / time : 1);

                    // DeltaPosition is measured from the previous touch because UpdateState
                    // refreshes m_lastPosition between steps.
                    yield return new TouchData() 
                        { 
                            Position = newPos, 
                            DeltaPosition = newPos - m_lastPosition, 
                            Uid = DefaultTouchUid,
                            State = TouchState.Updated
                        };

                } while (t > 0);
            }
        }

        private IEnumerator Command_Began( Vector2 pos )
        {
            yield return new TouchData() 
                { 
                    Position = WorldToScreen(pos), 
                    DeltaPosition = Vector2.zero, 
                    Uid = DefaultTouchUid 
                };
        }

        private IEnumerator Command_Ended()
        {
            yield return new TouchData() 
                { 
                    Position = m_lastPosition, 
                    DeltaPosition = Vector2.zero, 
                    Uid = DefaultTouchUid,
                    State = TouchState.Ended
                };
        }

        /// <summary>
        /// The frame time is subtracted before each step, so 0.25 s at 0.1 s frames takes three
        /// steps, and a time of 0 or less takes none. With no touch held it yields null, which uses
        /// up a frame without raising input. With a touch held it repeats the last position as
        /// Updated so the touch stays alive.
        /// </summary>
        private IEnumerator Command_Wait( float time )
        {
            float t = time;
            while (t > 0)
            {
                t -= Time.deltaTime;
                if (!m_isTouched)
                {
                    yield return null;
                    continue;
                }
                yield return new TouchData() 
                    { 
                        Position = m_lastPosition, 
                        DeltaPosition = Vector2.zero, 
                        Uid = DefaultTouchUid,
                        State = TouchState.Updated,
                    };
            }
        }

        /// <summary>
        /// Runs the command iterators in list order, passing on each item they yield, and removes
        /// each one from the list once it is exhausted.
        /// </summary>
        private IEnumerator BuildPlayer( List<IEnumerator> commands )
        {
            while(commands.Count > 0)
            {
                var c = commands[0];

                while(c.MoveNext())
                {
                    yield return c.Current;
                }

                commands.RemoveAt(0);
            }
        }

        /// <summary>
        /// Advances the chain by one step per call. A null item raises nothing but still returns
        /// true; only an exhausted chain returns false.
        /// </summary>
        public bool UpdateState( System.Action<TouchData[]> inputCallback )
        {
            if (m_commands.MoveNext())
            {
                var t = (TouchData)m_commands.Current;
                if (t != null)
                {
                    m_lastPosition = t.Position;
                    m_isTouched = t.State != TouchState.Ended;
                    inputCallback( new [] { t } );
                }
                return true;
            }

            return false;
        }

        private IEnumerator m_commands = null;
    }
}

/*
 * Provides the shared playback core for the animation components. Each instance keeps an integer
 * clock (Time, LastTime, DeltaTime), a PlayStates value and a pending PlayCommands value, and
 * advances them through a 16-by-3 table of StateUpdateHandler delegates built by InitHandlers.
 * Initialize must succeed first, because it builds that table and requires AASettings and AATime
 * instances in the scene. Each tick a caller passes the elapsed time to UpdateAnimationState,
 * which picks the handler for the current command and state. Handlers move the clock through
 * TimeUpdate, redraw through the overridable AnimationUpdate, and rewrite State and Command for
 * the next tick, while errors latch isError and make isReady false until the next Initialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Unity runs this component's callbacks in edit mode as well as in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class AABase : MonoBehaviour, ILoggable
    {
        /// <summary>
        /// A handler receives the elapsed time for one tick and returns false only when an action
        /// it started failed, such as Play on a component that is not ready; UpdateAnimationState
        /// ignores the result, so a failure shows only through isError.
        /// </summary>
        public delegate bool StateUpdateHandler(int DeltaTime = 0);

        /// <summary>
        /// Length of one animation cycle, in the same units as Time; handlers take Time modulo
        /// Duration to find the position in the cycle, and a value of zero or less is handled as
        /// having no cycle at all.
        /// </summary>
        [NonSerialized]
        public int Duration;

        /// <summary>
        /// Set by RaiseError and cleared only by Initialize.
        /// </summary>
        [NonSerialized]
        public bool isError;

        [NonSerialized]
        internal bool isAutonomous;

        [NonSerialized]
        internal int globalIndex;

        [NonSerialized]
        public AtlasAnimator Animator;

        [NonSerialized]
        public PlayStates State;

        [NonSerialized]
        public PlayCommands Command;

        /// <summary>
        /// Accumulated playback time; Play and ResetVariables set it to 0 and TimeUpdate advances
        /// it.
        /// </summary>
        [NonSerialized]
        public int Time;

        [NonSerialized]
        public int LastTime;

        [NonSerialized]
        protected int DeltaTime;

        [NonSerialized]
        internal float LocalAltitude;

        [NonSerialized]
        internal float LocalAltitudeToX;

        [NonSerialized]
        internal float LocalAltitudeScale;

        [NonSerialized]
        internal Vector3 LocalOffsetForShadow;

        [NonSerialized]
        public float ActualAltitude;


        protected float _lastActualAltitude;

        /// <summary>
        /// Indexed as [(byte)command, (byte)state]. SetCommandHandlers writes column 0 for stopped,
        /// 1 for paused and 2 for playing, so the PlayStates values must match that order. Rows for
        /// commands not registered in InitHandlers stay null, and dispatching one of them throws
        /// NullReferenceException.
        /// </summary>
        public StateUpdateHandler[,] StateUpdateHandlers;


        public bool isReady
        {
            get
            {
                // True only after Initialize has completed and no error has been raised since.
                return isInitialized && !isError;
            }
        }

        protected bool isInitialized { get; set; }


        public string logObjectName
        {
            get
            {
                // Example: an animator object "Hero" and an AASprite on object "Body" give "Hero
                // >> Body: AASprite: "; the object name is dropped when the component is its own
                // Animator, and the prefix is dropped when Animator is unset.
                string prefix = Animator ? Animator.name + " >> " : string.Empty;
                return prefix +
                       ((Animator != this) ? name + ": " : string.Empty) +
                       GetType().Name + ": ";
            }
        }

        public bool logEnableVerbose
        {
            get { return Animator && Animator.VerboseLog; }
        }

        /// <summary>
        /// Calls to these methods are compiled only when the named symbol is defined; otherwise the
        /// call and its argument expressions are removed at the call site.
        /// </summary>
        [System.Diagnostics.Conditional("CONFIGURATION_DEBUG")]
        internal void Log(string message)
        {
        }

        [System.Diagnostics.Conditional("CONFIGURATION_DEBUG")]
        internal void LogWarning(string message)
        {
        }

        [System.Diagnostics.Conditional("CONFIGURATION_DEBUG")]
        internal void LogError(string message)
        {
        }

        [System.Diagnostics.Conditional("LOG_VERBOSE")]
        internal void LogVerbose(string message)
        {
        }


        /// <summary>
        /// Returns false so callers can write return RaiseError(...) in one step; only the isError
        /// flag is set, and the message is not kept.
        /// </summary>
        internal bool RaiseError(string message)
        {
            isError = true;
            return false;
        }


        /// <summary>
        /// The component types that GetAnimationComponents looks for, in this order; a game object
        /// may carry at most one of each.
        /// </summary>
        static protected Type[] SupportedComponentTypes = new Type[]
        {
            typeof(AAShadow),
            typeof(AASprite), 
            typeof(AATransform),
            typeof(AASpawner),
            typeof(AATracker)
        };


        #region SET STATE UPDATE HANDLERS

        private bool ErrorMethod(string methodName)
        {
            return RaiseError("Oops. Method not implemented: " + methodName);
        }

        private bool Handler_EMPTY(int DT = 0) { return true; }

        /// <summary>
        /// Drops a command that has no effect in the current state, so the next tick goes through
        /// the none row.
        /// </summary>
        private bool Handler_SetCommand_NONE(int DT = 0)
        {
            Command = PlayCommands.none;
            return true;
        }

        private bool Handler_Play(int DT = 0)
        {
            return Play();
        }

        private bool Handler_Stop(int DT = 0)
        {
            Stop();
            return true;
        }

        /// <summary>
        /// TimeUpdate(0) sets LastTime to Time and DeltaTime to 0, so the redraw happens without
        /// moving the clock; Command is left unchanged, so the pending command keeps running on
        /// later ticks.
        /// </summary>
        private bool Handler_SetState_PLAYING_and_Update(int DT = 0)
        {
            TimeUpdate(0);
            AnimationUpdate();
            State = PlayStates.PLAYING;
            return true;
        }

        private bool Handler_UpdatePaused(int DT = 0)
        {
            // Component sometimes need to be updated even when animation is on pause
            // (i.e. when sprite is actively animating with no movement).
            if (Animator.forceUpdatePaused)
            {
                TimeUpdate(0);
                AnimationUpdate();
            }
            return true;
        }

        /// <summary>
        /// Moves to the last unit of the current cycle and pauses. Example: Duration 10 and Time 23
        /// give timeleft 7, and TimeUpdate(6) makes Time 29 (29 % 10 = 9). When timeleft is 1 the
        /// clock is already on the last unit, so it only refreshes if paused.
        /// </summary>
        private bool Handler_JUMP_to_end_and_PAUSE(int DT)
        {
            if (Duration > 0)
            {
                int timeleft = Duration - (Time % Duration);
                if (timeleft > 1)
                {
                    // --- Jump to end
                    TimeUpdate(timeleft - 1);
                    // The second call sets LastTime equal to Time and DeltaTime to 0, so
                    // AnimationUpdate runs with DeltaTime 0 rather than with the size of the jump.
                    TimeUpdate(0);
                    AnimationUpdate();
                }
                else if (State == PlayStates.PAUSED)
                {
                    Handler_UpdatePaused(DT);
                }
            }
            else
            {
                AnimationUpdate();
            }
            State = PlayStates.PAUSED;
            Command = PlayCommands.none;
            return true;
        }

        /// <summary>
        /// Moves forward to the start of the next cycle. Example: Duration 10 and Time 23 give
        /// movement 7, so Time becomes 30 and 30 % 10 = 0. A Time already on a multiple of Duration
        /// is left where it is.
        /// </summary>
        private bool Handler_JUMP_to_start_and_PAUSE(int DT)
        {
            if (Duration > 0)
            {
                if ((Time % Duration) > 0)
                {
                    // --- Jump to beginning
                    // Time = Duration * (Time / Duration)
                    int movement = Duration - (Time % Duration);
                    TimeUpdate(movement);
                    TimeUpdate(0);
                    AnimationUpdate();
                }
                else if (State == PlayStates.PAUSED)
                {
                    Handler_UpdatePaused(DT);
                }
            }
            else
            {
                AnimationUpdate();
            }
            State = PlayStates.PAUSED;
            Command = PlayCommands.none;
            return true;
        }

        /// <summary>
        /// Fills one row of the table, in the stopped, paused, playing column order that
        /// UpdateAnimationState relies on through (byte)State.
        /// </summary>
        private void SetCommandHandlers(PlayCommands command, StateUpdateHandler ifStopped, StateUpdateHandler ifPaused, StateUpdateHandler ifPlaying)
        {
            StateUpdateHandlers[(byte)command, 0] = ifStopped;
            StateUpdateHandlers[(byte)command, 1] = ifPaused;
            StateUpdateHandlers[(byte)command, 2] = ifPlaying;
        }

        /// <summary>
        /// Rebuilds the whole table on each Initialize; the lambdas capture this component, so each
        /// instance has its own table.
        /// </summary>
        private void InitHandlers()
        {
            int numStates = 3;
            // Sixteen rows leave room for command values 0 to 15; only the commands registered
            // below get handlers.
            int numCommands = 16;
            StateUpdateHandlers = new StateUpdateHandler[numCommands, numStates];

            SetCommandHandlers(PlayCommands.none,
                // When Stopped
                new StateUpdateHandler(Handler_EMPTY),
                // When Paused
                new StateUpdateHandler(Handler_UpdatePaused),
                // When Playing
                new StateUpdateHandler((DT) =>
                {
                    TimeUpdate(DT);
                    AnimationUpdate();
                    return true;
                })
            );


            // Play restarts from Time 0 in every state and leaves Command as none, so playback
            // then continues through the none row.
            SetCommandHandlers(PlayCommands.PLAY_from_start,
                // When Stopped
                new StateUpdateHandler(Handler_Play),
                // When Paused
                new StateUpdateHandler(Handler_Play),
                // When Playing
                new StateUpdateHandler(Handler_Play)
            );


            SetCommandHandlers(PlayCommands.PLAY_to_end_and_STOP,
                // When Stopped
                new StateUpdateHandler((DT) =>
                {
                    // Play clears Command, so the command is set again to keep the play-to-end
                    // logic running on the following ticks; this tick only restarts the clock.
                    if (!Play()) return false;
                    Command = PlayCommands.PLAY_to_end_and_STOP;
                    return true;
                }),
                // When Paused
                new StateUpdateHandler(Handler_SetState_PLAYING_and_Update),
                // When Playing
                new StateUpdateHandler((DT) =>
                {
                    // With no cycle length there is no end to reach, so the component stops at
                    // once.
                    if (Duration <= 0)
                    {
                        Stop();
                        return true;
                    }
                    int elapsed = Time % Duration;
                    // Example: Duration 10, Time 27 and DT 5 give elapsed 7 and 12 >= 10, so
                    // subFrames is 3 and TimeUpdate(2) lands on Time 29, the last unit of the
                    // cycle. That frame is drawn before Stop resets Time to 0 and State to
                    // STOPPED.
                    if ((elapsed + DT) >= Duration)
                    {
                        // --- Jump to end
                        int subFrames = Duration - elapsed;
                        TimeUpdate(subFrames - 1);
                        AnimationUpdate();
                        Stop();
                    }
                    else
                    {
                        TimeUpdate(DT);
                        AnimationUpdate();
                    }
                    return true;
                })
            );


            SetCommandHandlers(PlayCommands.PLAY_to_end_and_PAUSE,
                // When Stopped
                new StateUpdateHandler((DT) =>
                {
                    if (!Play()) return false;
                    Command = PlayCommands.PLAY_to_end_and_PAUSE;
                    return true;
                }),
                // When Paused
                new StateUpdateHandler(Handler_SetState_PLAYING_and_Update),
                // When Playing
                new StateUpdateHandler((DT) =>
                {
                    // Without a cycle length, the current frame is drawn once and the component
                    // pauses.
                    if (Duration <= 0)
                    {
                        AnimationUpdate();
                        State = PlayStates.PAUSED;
                        Command = PlayCommands.none;
                        return true;
                    }
                    int elapsed = Time % Duration;
                    // Uses the same end detection as the stop variant, but leaves the clock on the
                    // last unit and pauses there.
                    if ((elapsed + DT) >= Duration)
                    {
                        // --- Jump to end
                        int subFrames = Duration - elapsed;
                        TimeUpdate(subFrames - 1);
                        AnimationUpdate();
                        // --- Pause at the end
                        State = PlayStates.PAUSED;
                        Command = PlayCommands.none;
                    }
                    else
                    {
                        TimeUpdate(DT);
                        AnimationUpdate();
                    }
                    return true;
                })
            );


            SetCommandHandlers(PlayCommands.PLAY_to_start_and_PAUSE,
                // When Stopped
                new StateUpdateHandler((DT) =>
                {
                    if (!Play()) return false;
                    Command = PlayCommands.PLAY_to_start_and_PAUSE;
                    return true;
                }),
                // When Paused
                new StateUpdateHandler(Handler_SetState_PLAYING_and_Update),
                // When Playing
                new StateUpdateHandler((DT) =>
                {
                    if (Duration <= 0)
                    {
                        AnimationUpdate();
                        State = PlayStates.PAUSED;
                        Command = PlayCommands.none;
                        return true;
                    }
                    int elapsed = Time % Duration;
                    if ((elapsed + DT) >= Duration)
                    {
                        // --- Jump to beginning
                        int subFrames = Duration - elapsed;
                        // Unlike the two end variants, the full remainder is added, so Time lands
                        // on the next multiple of Duration: Time 27, DT 5 and Duration 10 give
                        // subFrames 3 and Time 30, which is elapsed 0.
                        TimeUpdate(subFrames);
                        AnimationUpdate();
                        // --- Pause in the beginning
                        State = PlayStates.PAUSED;
                        Command = PlayCommands.none;
                    }
                    else
                    {
                        TimeUpdate(DT);
                        AnimationUpdate();
                    }
                    return true;
                })
            );


            // From paused or playing, Stop resets the clock and the state; when the component is
            // already stopped, only the command is cleared.
            SetCommandHandlers(PlayCommands.STOP,
                // When Stopped
                new StateUpdateHandler(Handler_SetCommand_NONE),
                // When Paused
                new StateUpdateHandler(Handler_Stop),
                // When Playing
                new StateUpdateHandler(Handler_Stop)
            );


            SetCommandHandlers(PlayCommands.PAUSE,
                // When Stopped
                new StateUpdateHandler(Handler_SetCommand_NONE),
                // When Paused
                new StateUpdateHandler((DT) =>
                {
                    // Pausing while already paused clears the command and refreshes only if
                    // Animator.forceUpdatePaused is set.
                    Handler_SetCommand_NONE(0);
                    return Handler_UpdatePaused(0);
                }),
                // When Playing
                new StateUpdateHandler((DT) =>
                {
                    // This tick's time is still applied before pausing; the redraw is skipped when
                    // DT is 0 or negative.
                    TimeUpdate(DT);
                    if (DT > 0)
                        AnimationUpdate();
                    State = PlayStates.PAUSED;
                    Command = PlayCommands.none;
                    return true;
                })
            );
            SetCommandHandlers(PlayCommands.RESUME,
                // When Stopped
                new StateUpdateHandler(Handler_SetCommand_NONE),
                // When Paused
                new StateUpdateHandler((DT) =>
                {
                    // Command is cleared here because Handler_SetState_PLAYING_and_Update leaves
                    // it unchanged; later ticks then advance through the none row.
                    Handler_SetState_PLAYING_and_Update(0);
                    Command = PlayCommands.none;
                    return true;
                }),
                // When Playing
                new StateUpdateHandler(Handler_SetCommand_NONE)
            );
            SetCommandHandlers(PlayCommands.JUMP_to_end_and_PAUSE,
                // When Stopped
                new StateUpdateHandler((DT) =>
                {
                    // From stopped, Play resets Time to 0 first, so with a positive Duration the
                    // jump lands on Duration - 1.
                    return Play() ? Handler_JUMP_to_end_and_PAUSE(DT) : false;
                }),
                // When Paused
                new StateUpdateHandler(Handler_JUMP_to_end_and_PAUSE),
                // When Playing
                new StateUpdateHandler((DT) => 
                { 
                    // This tick's elapsed time is applied before the jump, so the jump is measured
                    // from the updated position.
                    TimeUpdate(DT); 
                    AnimationUpdate(); 
                    return Handler_JUMP_to_end_and_PAUSE(DT); 
                })
            );
            SetCommandHandlers(PlayCommands.JUMP_to_start_and_PAUSE,
                // When Stopped
                new StateUpdateHandler((DT) =>
                {
                    // Play sets Time to 0 and State to PLAYING, so with a positive Duration Time %
                    // Duration is 0: the start jump neither moves the clock nor takes the paused
                    // refresh, and only pauses.
                    return Play() ? Handler_JUMP_to_start_and_PAUSE(DT) : false;
                }),
                // When Paused
                new StateUpdateHandler(Handler_JUMP_to_start_and_PAUSE),
                // When Playing
                new StateUpdateHandler((DT) => 
                { 
                    TimeUpdate(DT); 
                    AnimationUpdate(); 
                    return Handler_JUMP_to_start_and_PAUSE(DT); 
                })
            );
        }

        #endregion

        /// <summary>
        /// Negative DT is ignored and leaves LastTime and DeltaTime unchanged. Example: Time 20 and
        /// TimeUpdate(5) give LastTime 20, Time 25 and DeltaTime 5; a TimeUpdate(0) after that
        /// gives LastTime 25 and DeltaTime 0.
        /// </summary>
        internal void TimeUpdate(int DT)
        {
            if (DT < 0) return;
            LastTime = Time;
            Time += DT;
            DeltaTime = DT;
        }

        /// <summary>
        /// Runs the handler in the pending command's row and the current state's column with DT.
        /// Handlers rewrite State and Command, and those values choose the next tick's handler. The
        /// handler's bool result is discarded.
        /// </summary>
        public void UpdateAnimationState(int DT)
        {
            StateUpdateHandlers[(byte)Command, (byte)State](DT);
        }


        public virtual bool Play()
        {
            // Fails and sets isError when Initialize has not succeeded or an error was raised. On
            // success it restarts the clock at 0 in PLAYING with no pending command, and it does
            // not call AnimationUpdate itself.
            if (!isReady) return RaiseError("Not ready to Play.");
            Time = LastTime = DeltaTime = 0;
            State = PlayStates.PLAYING;
            Command = PlayCommands.none;

            return true;
        }

        public virtual bool Stop()
        {
            // Returns to STOPPED with Time 0 and no pending command.
            ResetVariables();
            return true;
        }


        /// <summary>
        /// Subclasses must override this method; the base version raises an error, which sets
        /// isError and makes isReady false from the first tick that redraws.
        /// </summary>
        internal virtual void AnimationUpdate() { ErrorMethod("AnimationUpdate"); }


        public virtual bool Initialize(AtlasAnimator rootAnimator)
        {
            // isError is cleared first so a component that failed earlier can be initialized
            // again. Variables are reset before the scene checks, so even a failed call leaves the
            // component STOPPED at Time 0.
            isError = false;
            Animator = rootAnimator;
            ResetVariables();
            if (!AASettings.instance) return RaiseError("AASettings component not found in the scene.");
            if (!AATime.instance) return RaiseError("AATime component not found in the scene.");
            InitHandlers();
            isInitialized = true;
            return true;
        }


        /// <summary>
        /// For each item in a list, check if specified game object has a corresponding LorbeRen component.
        /// List of allowed components SupportedComponentTypes[] are predefined in the AABase class.
        /// </summary>
        /// <param name="go">Game object we are checking for AA components </param>
        /// <param name="list">List into which we are collecting all found AA components</param>
        /// <param name="name">Parent component name that will be included in a potential error message</param>
        /// <returns> Returns false if we have a nasty conflict situation of multiple components of same class. </returns>
        internal bool GetAnimationComponents(GameObject go, List<AABase> list, string name, bool checkZeroCount)
        {
            if (!go)
                return RaiseError(name + ": Game object not specified.");

            // Objects whose name starts with # are refused.
            if (go.name[0] == '#')
                return RaiseError(name + ": Game object cannot be used because it's commented out with # symbol: " + go.name);

            int componentCount = 0;
            // Only the object itself is searched, one type at a time. Components found before a
            // duplicate is detected are already in the list when false is returned.
            foreach (var type in SupportedComponentTypes)
            {
                var aaComponents = go.GetComponents(type);
                if (aaComponents.Length == 0) continue;

                if (aaComponents.Length > 1)
                {
                    return RaiseError(name + ": Duplicate components not allowed: " + aaComponents[0].GetType().Name + " attached to " + go.name);
                }
                list.Add((AABase)aaComponents[0]);
                componentCount++;
            }
            // With checkZeroCount the || short-circuits: any found component returns true, and
            // finding none calls RaiseError, which returns false. Without checkZeroCount, an
            // object with no components still succeeds.
            return checkZeroCount ? (componentCount != 0 || RaiseError(name + ": No animation components attached to " + go.name)) : true;
        }

        /// <summary>
        /// Resets the component. Can't just the default "Reset", as Unity doesn't Reset MonoBehavior that is "disabled"
        /// </summary>
        public virtual bool ResetComponent()
        {
            ResetVariables();
            return true;
        }


        /// <summary>
        /// Shared by Initialize, Stop and ResetComponent; Duration, Animator and isError are left
        /// untouched.
        /// </summary>
        private void ResetVariables()
        {
            Time = LastTime = DeltaTime = 0;
            State = PlayStates.STOPPED;
            Command = PlayCommands.none;
        }

    }
}

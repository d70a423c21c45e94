/*
 * Drives one tutorial step through a fixed sequence of phases, advanced each time Tick is called:
 * load, wait for a required scene, wait for the init conditions, wait out a delay, then play the
 * Start state and move between Suspend, Resume and Complete as event records match each state's
 * conditions. TutorStepOptions holds the gate conditions and the init callbacks. Each
 * TutorStepState plays its own actions and tween, keeps its own local time and reports when it has
 * finished. SetPhase is where the active state is swapped: it finishes the old state, initialises
 * the new one and resets the step timer. Stop ends the step from any phase that has not completed,
 * and Rewind returns the step and all four states to their starting condition so the step can run
 * again.
 */
using System;
using Assets.Scripts.TweenWrap;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Tutor
{
    /// <summary>
    /// Describes tutorial step.
    /// </summary>
    [DisallowMultipleComponent]
    public class TutorStep : AbstractPrefab
    {
        /// <summary>
        /// Gate conditions checked in WaitForEventOrMarker, plus the delay, pause and callbacks
        /// used around Init.
        /// </summary>
        [Label("██ ----- INIT -----------")]
        public TutorStepOptions Options;

        /// <summary>
        /// First state played after AfterInit; VerifyConditionsWhenPreloaded also reads its
        /// conditions when its PreCheck is set.
        /// </summary>
        [Label("██ ----- START ---------")]
        public TutorStepState StartParams;

        /// <summary>
        /// Entered from Start or Resume; with PreCheck set, its conditions are tested while the
        /// current state is still playing.
        /// </summary>
        [Label("██ ----- SUSPEND ------")]
        public TutorStepState SuspendParams;

        /// <summary>
        /// Entered only from Suspend.
        /// </summary>
        [Label("██ ----- RESUME --------")]
        public TutorStepState ResumeParams;

        /// <summary>
        /// Reachable from Start, Suspend and Resume; once this state finishes the step moves to
        /// AfterComplete.
        /// </summary>
        [Label("██ ----- COMPLETE -----")]
        public TutorStepState CompleteParams;

        /// <summary>
        /// Compared by reference in SetPhase; it is null in the non-state phases, so leaving a
        /// state phase finishes that state.
        /// </summary>
        private TutorStepState _currentState;   // target state phases (start, suspend, resume, complete)
        /// <summary>
        /// Reset by every SetPhase and advanced once at the end of each Tick; only the Init phase
        /// reads it, to enforce Options.Delay.
        /// </summary>
        private float _stateLocalTime;          // time in seconds of current state phase
        private float _lastInfoUpdateTime;      // tech info will be updated only in this rate
        /// <summary>
        /// Raised by Stop and cleared when the step reaches AfterComplete or is rewound.
        /// </summary>
        private bool  _stopRequested;           // flag allows to force finish tutor step
        /// <summary>
        /// Lets Stop tell whether it was called from a callback inside Tick, so it only raises the
        /// flag instead of running Tick again.
        /// </summary>
        private bool  _processingTick;          // this flag should keep tick-part safe from recursive calls of Tick()



        /// <summary>
        /// Set on reaching AfterComplete; while it is true Stop does nothing, and only Rewind
        /// clears it.
        /// </summary>
        public bool isCompleted { get; private set; }

        /// <summary>
        /// Tick walks StepLoaded through AfterInit in order; after that the state phases cycle
        /// until Complete leads to AfterComplete.
        /// </summary>
        public enum Phases { StepLoaded, WaitForScene, WaitForEventOrMarker, Init, AfterInit, Start, Suspend, Resume, Complete, AfterComplete }
        public Phases phase { get; private set; }


        /// <summary>
        /// Every instance starts in StepLoaded with no active state.
        /// </summary>
        protected override bool OnInstanceInit()
        {
            SetPhase(Phases.StepLoaded, null);
            return true;
        }


        /// <summary>
        /// Lets a step that is waiting for a scene advance as soon as the scene changes, without
        /// waiting for the next regular Tick.
        /// </summary>
        public void OnSceneChange()
        {
            // force update
            if (phase == Phases.WaitForScene) Tick();
        }

        // should be called just after preparation of tutor steps, do not move apply event types up to other states
        public bool VerifyConditionsWhenPreloaded()
        {
            // Only a step that has not started yet can qualify.
            if (phase != Phases.StepLoaded) return false;

            // On this path the step qualifies when the scene requirement is empty or matches the
            // active scene and the init conditions verify.
            if (Options.PreCheck)
            {
                if (!string.IsNullOrEmpty(Options.WaitForScene) && Options.WaitForScene != Tutor.activeSceneName) return false;
                if (!TutorEventManager.VerifyEvents(Options.CheckConditions, true)) return false;
                return true;
            }
            // Reached only when Options.PreCheck is off; in that case the Options conditions are
            // not consulted.
            if (StartParams.PreCheck) // ignore second state conditions
            {
                if (!TutorEventManager.VerifyEvents(StartParams.CheckConditions, true)) return false;
                return true;
            }

            // When neither PreCheck flag is set, the step is never reported as satisfied at
            // preload.
            return false;
        }


        /// <summary>
        /// Each case either breaks, which leaves the step waiting for a later call, or calls
        /// SetPhase and continues, so one call can pass through several phases. Stop handling,
        /// completion bookkeeping and the timer update follow the loop.
        /// </summary>
        public void Tick()
        {
            // Any callback below may call Stop; because this flag is set, Stop only raises
            // _stopRequested, and the checks after each callback act on it.
            _processingTick = true;
            if (!_stopRequested)
            {
                // The loop repeats only through continue; the break after the switch ends it
                // whenever a case breaks.
                while (true)
                {
                    switch (phase)
                    {
                        case Phases.StepLoaded:
                            // Runs once after load and again after each Rewind, because StepLoaded
                            // is left right away.
                            if (Options.OnInit != null) Options.OnInit.Invoke();
                            // A Stop raised by the callback is left to the stop handling after the
                            // loop, which moves the step to AfterComplete.
                            if (_stopRequested) break;
                            SetPhase(Phases.WaitForScene, null); // watch for belonging to the current scene
                            continue; // no additional state execution needed (don't waste another frame)
                        case Phases.WaitForScene:
                            // An empty WaitForScene accepts any scene; otherwise the step stays
                            // here until the active scene name matches.
                            if (!string.IsNullOrEmpty(Options.WaitForScene) && Options.WaitForScene != Tutor.activeSceneName) break;
                            SetPhase(Phases.WaitForEventOrMarker, null);
                            continue;
                        case Phases.WaitForEventOrMarker:
                            // Options.CheckConditions is passed as the predicate that each event
                            // record is tested against.
                            if (TutorEventManager.VerifyEvents(Options.CheckConditions, false))
                            {
                                SetPhase(Phases.Init, null);
                                continue; // no additional state execution needed (don't waste another frame)
                            }
                            break;
                        case Phases.Init:
                            // wait few more frames if needed to get correct screen state
                            if (Options.Delay > _stateLocalTime) break;
                            // The pause comes before BeforeStart, and Options.PauseGame also stops
                            // SetPhase from unpausing when later states do not ask for a pause.
                            if (Options.PauseGame) Tutor.PauseGame();
                            if (Options.BeforeStart != null) Options.BeforeStart.Invoke();
                            if (_stopRequested) break;
                            SetPhase(Phases.AfterInit, null);
                            continue;
                        case Phases.AfterInit:
                            if (TutorEventManager.VerifyEvents(StartParams.CheckConditions, false))
                            {
                                SetPhase(Phases.Start, StartParams);
                                continue; // no additional state execution needed (don't waste another frame)
                            }
                            break;


                            // ---------------------------------------------------------------
                        case Phases.Start:
                            // The state's Tick return value is ignored here; isFinished is read
                            // instead.
                            StartParams.Tick();
                            if (_stopRequested) break;
                            // If Start is still playing, SuspendParams.PreCheck is false and
                            // CompleteParams.PreCheck is true, only Complete's conditions are
                            // tested. Once Start finishes, both are tested.
                            var prevEnds = StartParams.isFinished || SuspendParams.PreCheck;
                            var toEnds = StartParams.isFinished || CompleteParams.PreCheck;
                            var phaseChanged = false;
                            if (prevEnds || toEnds)
                            {
                                // The pass with k == -1 is flagged as the first call, where Auto
                                // event types or marker states can match without a record. The
                                // queued events follow in index order; the first match wins, and
                                // Suspend is tested before Complete for the same record.
                                for (int k = -1; k < TutorEventManager.eventCount; k++)
                                {
                                    var e = TutorEventManager.GetEvent(k);
                                    if (prevEnds && SuspendParams.CheckConditions(e, k == -1))
                                    {
                                        // The matching record is consumed before the switch, so it
                                        // is not matched again by the new state.
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Suspend, SuspendParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                    if (toEnds && CompleteParams.CheckConditions(e, k == -1))
                                    {
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Complete, CompleteParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                }
                            }
                            // Continuing lets the new state play its first Tick in this same call.
                            if (phaseChanged) continue;
                            break;


                        // ---------------------------------------------------------------
                        case Phases.Suspend:
                            SuspendParams.Tick();
                            if (_stopRequested) break;
                            // Same scheme as Start, but the outgoing transitions are Resume and
                            // Complete.
                            prevEnds = SuspendParams.isFinished || ResumeParams.PreCheck;
                            toEnds = SuspendParams.isFinished || CompleteParams.PreCheck;
                            phaseChanged = false;
                            if (prevEnds || toEnds)
                            {
                                for (int k = -1; k < TutorEventManager.eventCount; k++)
                                {
                                    var e = TutorEventManager.GetEvent(k);
                                    if (prevEnds && ResumeParams.CheckConditions(e, k == -1))
                                    {
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Resume, ResumeParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                    if (toEnds && CompleteParams.CheckConditions(e, k == -1))
                                    {
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Complete, CompleteParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                }
                            }
                            if (phaseChanged) continue;
                            break;


                        // ---------------------------------------------------------------
                        case Phases.Resume:
                            ResumeParams.Tick();
                            if (_stopRequested) break;
                            // Same scheme as Start: from Resume the step can suspend again or
                            // complete.
                            prevEnds = ResumeParams.isFinished || SuspendParams.PreCheck;
                            toEnds = ResumeParams.isFinished || CompleteParams.PreCheck;
                            phaseChanged = false;
                            if (prevEnds || toEnds)
                            {
                                for (int k = -1; k < TutorEventManager.eventCount; k++)
                                {
                                    var e = TutorEventManager.GetEvent(k);
                                    if (prevEnds && SuspendParams.CheckConditions(e, k == -1))
                                    {
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Suspend, SuspendParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                    if (toEnds && CompleteParams.CheckConditions(e, k == -1))
                                    {
                                        TutorEventManager.UseEvent(k);
                                        SetPhase(Phases.Complete, CompleteParams);
                                        phaseChanged = true;
                                        break;
                                    }
                                }
                            }
                            if (phaseChanged) continue;
                            break;


                        // ---------------------------------------------------------------
                        case Phases.Complete:
                            // tween will not be played when started first time on completing state.
                            // It is useful when previous steps are still playing and we want to play simple tween in the step
                            if (!CompleteParams.Tick())
                            {
                                // CompleteParams.Tick returned false because the state finished or
                                // was skipped. A Stop raised during that Tick is left to the stop
                                // path below.
                                if (_stopRequested) break;
                                SetPhase(Phases.AfterComplete, null); // completed
                            }
                            // AfterComplete has no case of its own; it is handled after the loop.
                            break;
                    }
                    // /////////////////////////////////////////////////////////////////////
                    break;
                }
            }
            // A stop jumps straight to AfterComplete with no state, so SetPhase finishes whichever
            // state was playing, including its AfterAnimation callback.
            if (_stopRequested) SetPhase(Phases.AfterComplete, null);

            // -----------------------------------------------------------
            if (phase == Phases.AfterComplete)
            {
                // Runs on every Tick made while in AfterComplete, not only the first.
                isCompleted = true;
                _stopRequested = false;
                Tutor.UnpauseGame();
                TutorScreenMask.SetDirty();
            }

            // once per tick
            _stateLocalTime += Tutor.tutorDeltaTime;
            // Cleared only here, after all callbacks of this Tick have run.
            _processingTick = false;
        }


        // ------------------------------------------------------------------------------
        private void SetPhase(Phases newPhase, TutorStepState newState)
        {
            // The timer resets on every phase change. The state swap happens only when the
            // reference differs; for example, going from Start to Suspend finishes StartParams and
            // then initialises SuspendParams.
            _stateLocalTime = 0;
            phase = newPhase;
            if (_currentState != newState)
            {
                if (_currentState != null) _currentState.Finish();
                if (newState != null)
                {
                    newState.Init();
                    // A null state leaves the pause unchanged; the pause is then lifted only at
                    // AfterComplete.
                    if (newState.PauseGame) Tutor.PauseGame();
                    else if (!Options.PauseGame) Tutor.UnpauseGame();
                }
                _currentState = newState;
            }
        }


        /// <summary>
        /// Terminates state playback abnormally.
        /// </summary>
        public void Stop()
        {
            // When called from inside Tick, only the flag is set and the running Tick ends the
            // step. Otherwise Tick runs now, skips the phase switch and goes straight to
            // AfterComplete.
            if (isCompleted) return;
            _stopRequested = true;
            if (!_processingTick) Tick();
        }


        /// <summary>
        /// Allows to reuse step again via rewind button.
        /// </summary>
        public void Rewind()
        {
            // SetPhase with a null state first finishes any playing state, and only then are the
            // tweens rewound, Complete first and Start last.
            SetPhase(Phases.StepLoaded, null);
            isCompleted = false;
            _stopRequested = false;
            if (CompleteParams.DOTween != null) CompleteParams.DOTween.Rewind();
            if (ResumeParams.DOTween != null) ResumeParams.DOTween.Rewind();
            if (SuspendParams.DOTween != null) SuspendParams.DOTween.Rewind();
            if (StartParams.DOTween != null) StartParams.DOTween.Rewind();
            if (Options.OnRewind != null) Options.OnRewind.Invoke();

            // Init sets each state's local time back to zero, so its next Tick runs
            // BeforeAnimation and plays the tween again.
            StartParams.Init();
            SuspendParams.Init();
            ResumeParams.Init();
            CompleteParams.Init();
        }


        /// <summary>
        /// May be used in tutorial scripts manually.
        /// </summary>
        public void SendTutorMessage(string msg)
        {
            // Raises a TutorCustomMessage event carrying msg, which states can name in their
            // EventName condition.
            TutorEventManager.Dispatch(TutorEventTypes.TutorCustomMessage, msg);
        }

        public void SendTutorMaskClicked()
        {
            // This is the event type CanSkip looks for, so raising it can end a state that allows
            // skipping.
            TutorEventManager.Dispatch(TutorEventTypes.TutorMaskClicked);
        }

        /// <summary>
        /// May be used in tutorial scripts manually.
        /// </summary>
        public void ShowMask()
        {
            // Uses the global mask alpha and transition time.
            Tutor.instance.TransitMaskState(ScreenMaskStates.Enabled, TutorScreenMask.instance.MaskAlpha, TutorScreenMask.instance.TransitionTime);
        }

        /// <summary>
        /// May be used in tutorial scripts manually.
        /// </summary>
        public void HideMask()
        {
            // Fades the mask to zero alpha using the global transition time.
            Tutor.instance.TransitMaskState(ScreenMaskStates.Off, 0f, TutorScreenMask.instance.TransitionTime);
        }

        /// <summary>
        /// May be used in tutorial scripts manually.
        /// </summary>
        public void MarkAsCompleted()
        {
            // Acts on whatever step Tutor holds as active, which is not necessarily this instance.
            Tutor.MarkActiveStepAsCompleted();
        }
    }



    /// <summary>
    /// Main data, contains CONDITIONS and simple ACTION.
    /// </summary>
    [Serializable]
    public class TutorStepOptions
    {
        /// <summary>
        /// OnInit fires when Tick leaves StepLoaded; OnRewind fires from Rewind after the tweens
        /// are rewound.
        /// </summary>
        public UnityEvent OnInit;
        public UnityEvent OnRewind;

        [Header("Conditions:")]
        [Tooltip("Simulate that conditions are met. This option has no effect in runtime.")]
        [ToggleComment("Imitate conditions in editor")]
        public bool Simulate;

        /// <summary>
        /// Read only by VerifyConditionsWhenPreloaded.
        /// </summary>
        [ToggleComment("Don't wait end of previous state")]
        public bool PreCheck;

        [Tooltip("If specified, this step will not run until loading required scene.")]
        public string WaitForScene;

        /// <summary>
        /// Auto passes the first-call check regardless of the marker settings.
        /// </summary>
        public TutorEventTypes EventType;
        public string EventName;

        public TutorMarkedObject.StateTypes MarkerState;
        public string MarkerName;

        /// <summary>
        /// Counted in tutor time from entering Init.
        /// </summary>
        [Header("Options:")]
        [Tooltip("Delay before pausing the game and processing Start state.")]
        public float Delay;

        [Tooltip("Put game on pause before processing Start state.")]
        public bool PauseGame;

        [Header("Actions:")]
        public UnityEvent BeforeStart;


        /// <summary>
        /// A first call accepts an Auto event type or a marker in the required state. Any other
        /// call, or a first call whose checks fail, falls back to matching the record against
        /// EventType and EventName.
        /// </summary>
        public bool CheckConditions(EventRecord e, bool firstCall)
        {
            if (firstCall)
            {
                // no conditions - allow
                if (EventType == TutorEventTypes.Auto && MarkerState == TutorMarkedObject.StateTypes.Auto) return true;
                if (EventType == TutorEventTypes.Auto) return true;
                if (TutorMarkedObject.VerifyState(MarkerState, MarkerName)) return true;
            }
            if (TutorEventManager.VerifyEvent(e, EventType, EventName)) return true;
            return false;
        }
    }


    /// <summary>
    /// Conditions, options and actions.
    /// </summary>
    [Serializable]
    public class TutorStepState
    {
        [Header("Conditions:")]
        [Tooltip("Simulate that conditions are met. This option has no effect in runtime.")]
        [ToggleComment("Imitate conditions in editor")]
        public bool Simulate;

        /// <summary>
        /// TutorStep reads this to test the state's conditions while the previous state is still
        /// playing, letting it cut that state short.
        /// </summary>
        [ToggleComment("Don't wait end of previous state")]
        public bool PreCheck;

        public TutorEventTypes EventType;
        public string EventName;

        // marker icon in Inspector shows state of object we are listening to
        public TutorMarkedObject.StateTypes MarkerState;
        public string MarkerName;

        /// <summary>
        /// When above zero, Tick does not look at the tween until this many seconds of local time
        /// have passed, and GetDuration returns it. Zero leaves both to the tween.
        /// </summary>
        [Header("Options:")]
        [Tooltip("Set exact duration for animation instead of calculated by the Animation tweener.")]
        [Range(0, 100)]
        public float OverrideDuration;  // ability not to use DotweenManager to calc duration

        [PlaceProperty(0, 0, fieldWidth = 20, xStartFromDefaultLabel = false, tooltip = "If enabled allows to skip state animation by clicking on screen mask. Animation will be rewinded to the end immediately.")]
        public bool AllowSkipping;

        /// <summary>
        /// Compared with the state's local time; with a delay of 1, a click at 0.5 s is ignored and
        /// a click at 1.2 s skips.
        /// </summary>
        [PlaceProperty(30, -18, labelWidth = 40, fieldWidth = 40, boolPropertyName = "AllowSkipping", label = "Delay", tooltip = "Clicks on screen mask will be ignored during specified time in seconds")]
        public float SkippingDelay;

        /// <summary>
        /// Applied by TutorStep.SetPhase when this state becomes active.
        /// </summary>
        [Tooltip("Put game on pause. The same option in the INIT section overrides this one.")]
        public bool PauseGame;

        /// <summary>
        /// Applied on the state's first Tick, right after the tween starts.
        /// </summary>
        [Space(8)]
        public ScreenMaskParams MaskParams;

        [Header("Actions:")]
        [Tooltip("Tween to play when conditions met. ")]
        public DOTweenWrapper DOTween;
        /// <summary>
        /// BeforeAnimation runs on the first Tick before the tween plays; AfterAnimation runs in
        /// Finish.
        /// </summary>
        public UnityEvent BeforeAnimation;
        public UnityEvent AfterAnimation;

        /// <summary>
        /// Init sets Initialized, the first Tick sets Playing, and Finish sets Finished.
        /// </summary>
        private enum Phases { Initialized, Playing, Finished }

        /// <summary>
        /// Zero marks the next Tick as the first; after that Tick it is always above zero.
        /// </summary>
        private float _localTime;
        /// <summary>
        /// A value of -1 means completion is judged by the tween; a value of zero or more is the
        /// seconds to wait before that.
        /// </summary>
        private float _exactDuration;        
        private Phases _phase;       


        public bool isFinished { get { return _phase == Phases.Finished; } }


        public void Init()
        {
            _localTime = 0;
            _phase = Phases.Initialized;
        }


        public bool CheckConditions(EventRecord e, bool firstCall)
        {
            // A playing state refuses to match, while an initialised or finished one can be
            // entered again.
            if (_phase != Phases.Initialized && _phase != Phases.Finished) return false;
            if (firstCall)
            {
                // no conditions - allow
                if (EventType == TutorEventTypes.Auto) return true;
                if (TutorMarkedObject.VerifyState(MarkerState, MarkerName)) return true;
            }
            if (TutorEventManager.VerifyEvent(e, EventType, EventName)) return true;
            return false;
        }


        // this method called after first Tick() call, takes precedence over the Tick()
        private bool CanSkip(EventRecord e, bool firstCall)
        {
            // A null record never causes a skip.
            if (e == null) return false;
            if (AllowSkipping && e.EventType == TutorEventTypes.TutorMaskClicked && _localTime >= SkippingDelay) return true;
            return false;
        }


        /// <summary>
        /// The override wins over the tween estimate, and with neither the duration is 0;
        /// includeLoops is passed on to the tween wrapper.
        /// </summary>
        public float GetDuration(bool includeLoops)
        {
            // dotween can't calc approximate duration for events
            if (OverrideDuration > 0) return OverrideDuration;
            if (DOTween != null) return DOTween.GetApproximateDuration(includeLoops);
            return 0;
        }


        /// <summary>
        /// The state's own alpha and transition time are used only when their override flags are
        /// set; otherwise the global mask values apply.
        /// </summary>
        private void ApplyScreenMask()
        {
            var state = MaskParams.MaskState;
            var alpha = MaskParams.OverrideAlpha ? MaskParams.MaskAlpha : TutorScreenMask.instance.MaskAlpha;
            var transitTime = MaskParams.OverrideTime ? MaskParams.TransitionTime : TutorScreenMask.instance.TransitionTime;
            Tutor.instance.TransitMaskState(state, alpha, transitTime);
        }



        /// <summary>
        /// Returns true while the state keeps playing, and false on the call that finishes it and
        /// on every call after that.
        /// </summary>
        public bool Tick()
        {
            if (_phase == Phases.Finished) return false;
            _phase = Phases.Playing;
            // Set by a mask click skip or when the duration and tween checks below report the end.
            bool stopIt = false;


            // must be called once at first tick
            if (_localTime == 0)
            {
                // events must be detected after tick, so we raise flag.
                if (BeforeAnimation != null) BeforeAnimation.Invoke();
                // On the first Tick the tween starts before the mask transition is applied.
                if (DOTween != null) DOTween.Play();
                
                // prepared animation started - show/hide screen mask now.
                ApplyScreenMask();
                // animation controlled by DOTween, not by calculated OverrideDuration
                _exactDuration = (OverrideDuration <= 0) ? -1 : OverrideDuration;
            }
            else if (TutorEventManager.VerifyEvents(CanSkip, false))
            {
                // Skipping is checked only from the second Tick on, with CanSkip as the predicate
                // for each event record.
                stopIt = true;
            }


            // check to stop
            if (_exactDuration >= 0 && _localTime >= _exactDuration) _exactDuration = -1;
            // if not, check dotween state if that is still active
            if (_exactDuration == -1)
            {
                // With no override this runs on the first Tick too, so a state without a tween
                // finishes on its first Tick. With OverrideDuration 2, the tween is ignored until
                // local time reaches 2, and then the state ends on the first Tick where the tween
                // is complete. True is passed for ignoreInfiniteLoops.
                if (DOTween == null || DOTween.IsComplete(true)) stopIt = true;
            }


            // Finish runs before the time advances, so AfterAnimation fires within this Tick.
            if (stopIt) Finish();
            // The first Tick adds a tiny constant rather than the delta, so local time becomes
            // non-zero even when the delta is zero and the first-Tick block never runs twice.
            _localTime += (_localTime != 0) ? Tutor.tutorDeltaTime : 0.000001f;
            return !stopIt;
        }


        public void Finish()
        {
            // Does nothing unless the state is playing, so SetPhase or Rewind can call it on idle
            // states safely. Otherwise it finalises the mask transition, stops the tween with
            // completion, runs AfterAnimation and marks the state finished.
            if (_phase != Phases.Playing) return;
            Tutor.instance.FinalizeMaskTransition(false);
            if (DOTween != null) DOTween.Stop(true);
            if (AfterAnimation != null) AfterAnimation.Invoke();
            _phase = Phases.Finished;
        }
    }
}

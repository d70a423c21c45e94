/*
 * Drives a step-by-step tutorial on a singleton prefab that also carries the camera and the
 * full-screen Image used as a dimming mask. Progress is a step index kept in PlayerPrefs. On
 * start, the saved index is advanced by one and rolled back to the nearest checkpoint-tagged step
 * prefab; that step is instantiated as the active step and the following one is preloaded
 * inactive. Each LateUpdate ticks the active step inside an event-checking window. While steps
 * complete, it saves progress, applies any pending skip and swaps in the preloaded step or a
 * freshly loaded one. The mask fades its alpha over real time, and IsRaycastAllowed splits clicks
 * between mask holes and the mask itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Tutor
{
    public sealed class Tutor : AbstractPrefabSingleton<Tutor>, IPointerClickHandler
    {
        /// <summary>
        /// Tag a step prefab must carry to be a resume point; GetNearestCheckpoint scans back to
        /// the closest prefab that has it.
        /// </summary>
        const string _checkpointTag = "TutorCheckpoint";

        /// <summary>
        /// Fills the base class's static config; Initialize calls it before CreateSingleton, and
        /// InstanceConfig calls it again on the instance.
        /// </summary>
        static void StaticConfig()
        {
            _staticConfig_prefabPath = "Assets/Resources/Prefabs/Tutor/Tutor.prefab";
            _staticConfig_logClassName = "Tutor";
        }

        protected override void InstanceConfig()
        {
            StaticConfig();
        }
        // --------------------------------------------------------------------
        /// Steps
        #region Steps
        [SerializeField]
        List<GameObject> StepPrefabs;
        #endregion
        // --------------------------------------------------------------------
        /// Markers
        #region Markers
        
        [Tooltip("List of UI objects which are used by Tutor as raycast targets and excluded from the screen mask. Editing this list has no effect.")]
        [SerializeField]
        List<Assets.Scripts.TweenWrap.Marker> RegisteredMarkers;
        
        /// <summary>
        /// Tag of the root canvases that get a TutorRaycastFilter added after each single-mode
        /// scene load.
        /// </summary>
        [SerializeField] [Space(8)]
        string RootCanvasTag = "CanvasRoot";

        #endregion
        // --------------------------------------------------------------------
        /// Events
        #region Events
        public static Tutor instance
        {
            // Uses UnityEngine.Object's bool test, so a destroyed instance also reads as null.
            get { return !_instance ? null : (Tutor) _instance; }
        }

        public UnityEvent OnTutorEnable;
        
        [Tooltip("Actions to be performed before loading new step.")]
        public UnityEvent BeforeStepLoading;
        
        public UnityEvent OnTutorDisable;

        #endregion
        // --------------------------------------------------------------------
        /// Tutor
        #region Tutor
        public static bool isTutorActive
        {
            // True while an active step is held; it goes false briefly inside TickTutorStep,
            // between unloading one step and loading the next.
            get { return _activeStep != null; }
        }

        public static bool isGamePaused { get; private set; }
        
        /// <summary>
        /// Sentinels are ordered so that Completed (-2) is below NotStarted (-1):
        /// IncrementActiveStepNumberAndCheckpoint only moves values at or above NotStarted, so a
        /// completed tutorial stays completed. StepNotLoaded marks an unread cache or an empty
        /// preload slot.
        /// </summary>
        public const int const_TutorialNotStarted = -1;
        public const int const_TutorialCompleted  = -2;
        public const int const_TutorialStepNotLoaded = -999;

        /// <summary>
        /// Cache of the persisted progress; StepNotLoaded means PlayerPrefs has not been read yet.
        /// </summary>
        static int _savedStepNumber = const_TutorialStepNotLoaded;
        /// <summary>
        /// Time.timeScale captured by PauseGame and written back by UnpauseGame.
        /// </summary>
        static float _timescaleBeforePause;
        
        public static int checkpointNumber     { get; private set; }
        public static int activeStepNumber     { get; private set; }
        /// <summary>
        /// Dereferences the active step without a check, so read it only while isTutorActive is
        /// true.
        /// </summary>
        public static TutorStep.Phases activeStepPhase
        {
            get { return _activeStep.phase; }
        }
        
        static TutorStep _activeStep;
        static int _preloadedStepNumber;
        static TutorStep _preloadedStep;
        /// <summary>
        /// Pending skip set by SkipNumberOfSteps; TickTutorStep applies it and clears it when the
        /// active step reports completion.
        /// </summary>
        static int _stepsToSkip;
        
        /// <summary>
        /// Real-time clock used by the steps and the mask fade; TryToStart zeroes it and the next
        /// LateUpdate reseeds it.
        /// </summary>
        public static float tutorTime      { get; private set; }
        public static float tutorDeltaTime { get; private set; }
        public static string activeSceneName { get; private set; }
        
        
        public static event Action OnManualStepUnload;

        public static int loadedStepsCounter
        {
            get { return _loadedStepCounter; }
            private set { _loadedStepCounter = value; }
        }

        /// <summary>
        /// Incremented on each step activation in LoadStep and SwitchToPreloadedStep; Stop and
        /// Restart do not reset it.
        /// </summary>
        static int _loadedStepCounter;
        
        const string _keyName_StepNumber = "tutor";

        /// <summary>
        /// An existing singleton answers with its availability; otherwise nothing is created once
        /// the saved progress says the tutorial is complete.
        /// </summary>
        public static bool Initialize()
        {
            if (_instance != null)
            {
                return isAvailable;
            }
            
            if (!IsTutorialNeeded())
            {
                return false;
            }

            StaticConfig();
            return CreateSingleton();
        }

        /// <summary>
        /// Needed unless the persisted progress equals TutorialCompleted; a missing key reads as
        /// NotStarted and so counts as needed.
        /// </summary>
        public static bool IsTutorialNeeded(bool emulateRuntimeBehaviour = false)
        {
            int savedStepNumber = GetLastCompletedStepNumber();
            if (savedStepNumber == const_TutorialCompleted)
            {
                Debug.Log("Tutorial is completed.");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Tears down both steps with the mask forced off. OnTutorDisable fires only while the
        /// component is enabled, so repeated Stop calls raise it once.
        /// </summary>
        public static void Stop()
        {
            if (!isAvailable)
            {
                return;
            }
            
            instance.UnloadActiveStep(true);
            instance.UnloadPreloadedStep();
            if (instance.enabled && instance.OnTutorDisable != null)
            {
                instance.OnTutorDisable.Invoke();
            }
            
            instance.enabled = false;
        }
            
        public static void Restart()
        {
            if (!isAvailable)
            {
                return;
            }

            Stop();
            instance.TryToStart();
        }

        /// <summary>
        /// Starts only when no step is active, unlike Restart, which tears everything down first.
        /// </summary>
        public static void SoftStart()
        {
            if (isTutorActive)
            {
                return;
            }
            
            if (!isAvailable)
            {
                return;
            }

            instance.TryToStart();
        }


        public static void StopActiveStep()
        {
            if (isTutorActive && _activeStep != null)
            {
                _activeStep.Stop();
            }
        }

        /// <summary>
        /// Saves the active step as completed and stops it. TickTutorStep consumes the skip count
        /// once the step reports completion, shifting both the saved progress and the next step
        /// number; negative counts move backwards.
        /// </summary>
        public static void SkipNumberOfSteps(int number)
        {
            if (!isTutorActive)
            {
                return;
            }
            MarkActiveStepAsCompleted();
            StopActiveStep();
            _stepsToSkip = number;
        }

        /// <summary>
        /// Reads PlayerPrefs once and caches the result; a missing key yields NotStarted.
        /// </summary>
        public static int GetLastCompletedStepNumber()
        {
            if (_savedStepNumber == const_TutorialStepNotLoaded)
            {
                _savedStepNumber = PlayerPrefs.GetInt(_keyName_StepNumber, const_TutorialNotStarted);
            }

            return _savedStepNumber;
        }

        public static void SaveLastCompletedStepNumber(int stepNumber)
        {
            // NotStarted is stored by deleting the key, which GetLastCompletedStepNumber reads
            // back as the same default.
            if (stepNumber == const_TutorialNotStarted)
            {
                PlayerPrefs.DeleteKey(_keyName_StepNumber);
            }
            else
            {
                PlayerPrefs.SetInt(_keyName_StepNumber, stepNumber);
            }

            _savedStepNumber = stepNumber;
        }

        /// <summary>
        /// Persists activeStepNumber only when a step is loaded; TickTutorStep saves again when
        /// that step completes.
        /// </summary>
        public static void MarkActiveStepAsCompleted()
        {
            if (_activeStep != null)
            {
                SaveLastCompletedStepNumber(activeStepNumber);
            }
        }
        #endregion
        // --------------------------------------------------------------------
        /// Mask hole management
        #region Hole
        void ForgetMaskHoles()
        {
            _maskHoles.Clear();
        }

        /// <summary>
        /// Holes registered for the active step's UI. They are cleared whenever the active step is
        /// unloaded, so each step must register its own.
        /// </summary>
        static readonly List<TutorMaskHole> _maskHoles = new List<TutorMaskHole>(16);
        
        public static void RegisterMaskHole(TutorMaskHole hole)
        {
            // Duplicates are ignored, so a hole registered twice is tested once.
            if (!_maskHoles.Contains(hole))
            {
                _maskHoles.Add(hole);
            }
        }

        /// <summary>
        /// Called per raycast with the camera doing it; without a camera the raycast is allowed.
        /// </summary>
        public static bool IsRaycastAllowed(Vector2 screenPos, Camera camera)
        {
            if (camera == null)
            {
                return true;
            }

            bool result = false;
            if (!isMaskEnabled)
            {
                result = true;
            }
            else
            {
                Vector3 worldPos = camera.ScreenToWorldPoint(screenPos);
                // The first usable hole whose world rect contains the point allows the raycast.
                // Holes that are missing, inactive, flagged ForbidClickThroughHole or without a
                // live marker are passed over.
                foreach (var hole in _maskHoles)
                {
                    if (hole == null || hole.ForbidClickThroughHole || 
                        !hole.gameObject.activeInHierarchy || !hole.isHoleActive ||
                        hole.marker == null  || hole.marker.GameObject == null)
                    {
                        continue;
                    }
                    
                    if (hole.resultingWorldRect.Contains(worldPos))
                    {
                        result = true;
                        break;
                    }
                }
            }
            // Equality binds tighter than ^, so the result is inverted for the tutor camera.
            // Example: with the mask on and the point inside a hole, scene cameras get true and
            // the tutor camera false, so the click reaches the game; outside every hole the tutor
            // camera gets true and the mask catches it. With the mask off, the tutor camera always
            // gets false.
            bool finalVerdict = result ^ camera == _tutorCamera;
            return finalVerdict;
        }

        #endregion
        // --------------------------------------------------------------------
        /// Unity Events
        #region Unity Events
        static void SceneManager_activeSceneChanged(Scene oldScene, Scene newScene)
        {

        }

        static void SceneManager_sceneLoaded(Scene newScene, LoadSceneMode mode)
        {
            // Additive loads are ignored; only a full scene switch updates the scene name and the
            // canvases.
            if (mode != LoadSceneMode.Single)
            {
                return;
            }
            
            activeSceneName = newScene.name;
            // Each root canvas in the new scene ends up with one TutorRaycastFilter, which is
            // added only where none exists.
            GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(instance.RootCanvasTag);
            if (gameObjects == null)
            {
                Error("Root canvas not found.");
                return;
            }

            foreach (GameObject go in gameObjects)
            {
                TutorRaycastFilter filter = go.GetComponent<TutorRaycastFilter>();
                if (filter == null)
                {
                    go.AddComponent<TutorRaycastFilter>();
                }
            }
            
            if (_activeStep != null)
            {
                // Lets the running step react to the new scene.
                _activeStep.OnSceneChange();
            }
        }

        public void SendTutorCustomMessage(string msg)
        {
            TutorEventManager.Dispatch(TutorEventTypes.TutorCustomMessage, msg);
        }

        public void SendTutorMaskClicked()
        {
            TutorEventManager.Dispatch(TutorEventTypes.TutorMaskClicked);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The mask Image is a raycast target, so clicks that land on the mask rather than
            // passing through a hole arrive here and are dispatched as TutorMaskClicked.
            SendTutorMaskClicked();
        }

        /// <summary>
        /// Sets the external global pause flag and records the current time scale without changing
        /// it. A second call while paused is ignored, so the first recorded scale survives.
        /// </summary>
        public static void PauseGame()
        {
            if (isGamePaused)
            {
                return;
            }

            LorbeRen.AASettings.globalPause = true;
            _timescaleBeforePause = Time.timeScale;
            isGamePaused = true;
        }

        /// <summary>
        /// Clears the flag and restores the time scale saved by PauseGame; does nothing unless
        /// paused.
        /// </summary>
        public static void UnpauseGame()
        {
            if (!isGamePaused)
            {
                return;
            }
            LorbeRen.AASettings.globalPause = false;
            Time.timeScale = _timescaleBeforePause;
            isGamePaused = false;
        }

        #endregion
        // --------------------------------------------------------------------
        /// Callbacks
        #region Callbacks

        static Camera _tutorCamera;
        /// <summary>
        /// The Camera and Image must sit on this same object. Scene hooks are added only after the
        /// mask is ready, and OnDestroy removes them.
        /// </summary>
        protected override bool OnInstanceInit()
        {
            _tutorCamera = GetComponent<Camera>();
            if (_tutorCamera == null)
            {
                return Error("Tutor camera not found.");
            }
            if (!InitMask())
            {
                return false;
            }

            activeSceneName = SceneManager.GetActiveScene().name;
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
            
            // Places the tutor root at the world origin before any steps are instantiated under
            // it.
            transform.position = Vector3.zero;
            return TryToStart();
        }

        /// <summary>
        /// Resets the clock and picks the start step. It then raises OnTutorEnable, loads that step
        /// as active and the next one as preloaded, and logs entry to analytics. A failed load
        /// disables the whole tutor.
        /// </summary>
        bool TryToStart()
        {
            tutorTime      = 0f;
            tutorDeltaTime = 0f;
            
            if (!GetStepNumberToBeginTutorial())
            {
                return false;
            }
            
            if (OnTutorEnable != null)
            {
                OnTutorEnable.Invoke();
            }

            if (!LoadStep(activeStepNumber))
            {
                DisableTutor();
                return false;
            }

            // Only an index of 1 or more means a next step exists to preload.
            int stepToPreload = GetStepNumberForPreaload();
            if (stepToPreload > 0)
            {
                LoadStep(stepToPreload, true);
            }
            GameCore.Instance.Analytics.LogTutorialEnterStep(activeStepNumber);
            enabled = true;
            return true;
        }

        /// <summary>
        /// Stop tears down the steps and the mask; DisableInstance is the base singleton's
        /// shutdown.
        /// </summary>
        void DisableTutor()
        {
            Stop();
            DisableInstance();
        }

        protected override void OnDestroy()
        {
            // SceneManager holds these static handlers, so they must be removed here or they would
            // still be called after this instance is gone.
            SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            
            base.OnDestroy();
        }
        #endregion
        // --------------------------------------------------------------------
        /// Steps
        #region Steps
        
        bool GetStepNumberToBeginTutorial()
        {
            // Resumes at the checkpoint at or before the step after the last completed one.
            // Example: saved 3 gives 4; if step 2 is the nearest checkpoint-tagged prefab at or
            // below 4, the tutorial restarts at 2. Saved NotStarted (-1) gives 0.
            activeStepNumber = GetLastCompletedStepNumber();
            IncrementActiveStepNumberAndCheckpoint(1);
            
            // Saved progress of Completed, or advancing past the last prefab, persists Completed
            // and shuts the tutor down.
            if (activeStepNumber <= const_TutorialCompleted)
            {
                SaveLastCompletedStepNumber(activeStepNumber);
                DisableTutor();
                return false;
            }

            activeStepNumber = checkpointNumber;
            // Nothing is preloaded yet.
            _preloadedStepNumber = const_TutorialStepNotLoaded;
            return true;
        }
        
        /// <summary>
        /// Moves activeStepNumber by increment while it is at or above NotStarted, clamping past
        /// the end to Completed and below the start to NotStarted, then recomputes the checkpoint.
        /// Example with 10 prefabs: 9 plus 1 becomes Completed, and 0 minus 3 becomes NotStarted.
        /// </summary>
        void IncrementActiveStepNumberAndCheckpoint(int increment)
        {
            if (activeStepNumber >= const_TutorialNotStarted)
            {
                activeStepNumber += increment;
                if (activeStepNumber >= StepPrefabs.Count)
                {
                    activeStepNumber = const_TutorialCompleted;
                }
                else if (activeStepNumber < const_TutorialNotStarted)
                {
                    activeStepNumber = const_TutorialNotStarted;
                }
            }
            
            checkpointNumber = GetNearestCheckpoint(activeStepNumber);
        }

        /// <summary>
        /// Maps the special values first: Completed or beyond the list gives Completed, and
        /// NotStarted gives 0. Otherwise it scans down from stepNumber for the first
        /// checkpoint-tagged prefab and falls back to step 0 when none is tagged. A null slot at
        /// stepNumber yields Completed.
        /// </summary>
        int GetNearestCheckpoint(int stepNumber)
        {
            if (stepNumber <= const_TutorialCompleted)
            {
                return const_TutorialCompleted;
            }
            if (stepNumber == const_TutorialNotStarted)
            {
                return 0;
            }
            if (stepNumber >= StepPrefabs.Count)
            {
                return const_TutorialCompleted;
            }

            if (StepPrefabs[stepNumber] == null)
            {
                Error($"Can't GetNearestCheckpoint for step {stepNumber}");
                return const_TutorialCompleted;
            }

            for (int i = stepNumber; i >= 0; --i)
            {
                if (StepPrefabs[i] != null && StepPrefabs[i].tag == _checkpointTag)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the next index when the active step is valid and not the last one, otherwise
        /// StepNotLoaded. Example with 5 prefabs: active 3 gives 4, and active 4 gives
        /// StepNotLoaded.
        /// </summary>
        int GetStepNumberForPreaload()
        {
            if (StepPrefabs == null ||
                activeStepNumber < 0 ||
                activeStepNumber >= (StepPrefabs.Count - 1))
            {
                return const_TutorialStepNotLoaded;
            }
            
            return activeStepNumber + 1;
        }
        
        /// <summary>
        /// A preload instantiates the step inactive and parks it in the preload slot. A normal load
        /// needs the active slot to be empty; it raises BeforeStepLoading, counts the load and sets
        /// the active step, its number and the checkpoint.
        /// </summary>
        bool LoadStep(int stepNumber, bool preload = false)
        {
            if (stepNumber < 0 || StepPrefabs == null  || StepPrefabs.Count <= stepNumber  
                || StepPrefabs[stepNumber] == null)
            {
                return Error($"Can't LoadStep #{stepNumber}: Step not found.");
            }

            if (!preload)
            {
                if (_activeStep != null)
                {
                    return Error($"Can't LoadStep #{stepNumber}: Previous step not unloaded: {_activeStep.gameObject.name}");
                }
                if (BeforeStepLoading != null)
                {
                    BeforeStepLoading.Invoke();
                }
                ++loadedStepsCounter;
            }

            GameObject prefab = StepPrefabs[stepNumber];
            // Captured so the instance under the tutor transform keeps the prefab's own scale.
            Vector3 initialPrefabScale = prefab.transform.localScale;

            GameObject stepInstance = Instantiate(prefab, transform);
            if (stepInstance == null)
            {
                return Error($"Can't LoadStep #{stepNumber}: Instantiate failed.");
            }
            // Preloaded steps stay inactive until SwitchToPreloadedStep activates them.
            stepInstance.SetActive(!preload);
            stepInstance.transform.localPosition = Vector3.zero;
            stepInstance.transform.localScale = initialPrefabScale;


            TutorStep tutorStep = stepInstance.GetComponent<TutorStep>();
            if (tutorStep == null)
            {
                Destroy(stepInstance);
                return Error($"Can't LoadStep #{stepNumber}: TutorStep component not found.");
            }

            string configurationData = null;

            if (!tutorStep.InstanceInit(configurationData,false, false))
            {
                return Error($"Can't LoadStep #{stepNumber}: TutorStep InstanceInit failed.");
            }

            if (preload)
            {
                _preloadedStep = tutorStep;
                _preloadedStepNumber = stepNumber;
            }
            else
            {
                _activeStep = tutorStep;
                activeStepNumber = stepNumber;
                checkpointNumber = GetNearestCheckpoint(stepNumber);
            }

            return true;
        }

        /// <summary>
        /// The forced mask-off runs even when no step is loaded. Deactivating first hides the step
        /// at once, since Destroy takes effect at the end of the frame. The mask holes are then
        /// dropped and the mask is marked for rebuild.
        /// </summary>
        void UnloadActiveStep(bool forceDisableMask = false)
        {
            if (forceDisableMask)
            {
                TransitMaskState(ScreenMaskStates.Off, 0, 0);
            }
            if (_activeStep == null)
            {
                return;
            }

            _activeStep.gameObject.SetActive(false);
            Destroy(_activeStep.gameObject);
            _activeStep = null;
            ForgetMaskHoles();
            TutorScreenMask.SetDirty();
        }

        void UnloadPreloadedStep()
        {
            if (_preloadedStep != null)
            {
                Destroy(_preloadedStep.gameObject);
                _preloadedStep = null;
                _preloadedStepNumber = const_TutorialStepNotLoaded;
            }
        }

        /// <summary>
        /// Stops and destroys the active step, then promotes the preloaded one, raising
        /// BeforeStepLoading and counting the load as a normal LoadStep does.
        /// </summary>
        bool SwitchToPreloadedStep()
        {
            if (_activeStep != null)
            {
                _activeStep.Stop();
                UnloadActiveStep();
            }

            if (_preloadedStep == null)
            {
                return Error($"Can't SwitchToPreloadedStep.");
            }
            
            if (BeforeStepLoading != null)
            {
                BeforeStepLoading.Invoke();
            }

            _activeStep = _preloadedStep;
            activeStepNumber = _preloadedStepNumber;
            _activeStep.gameObject.SetActive(true);
            _preloadedStep = null;
            _preloadedStepNumber = const_TutorialStepNotLoaded;

            ++loadedStepsCounter;
            
            return true;
        }
        #endregion
        // --------------------------------------------------------------------
        /// Mask
        #region Mask

        public static bool isMaskEnabled
        {
            // Any state other than Off counts as enabled, including during a fade-out, which makes
            // IsRaycastAllowed test the holes.
            get { return _currentMaskState != ScreenMaskStates.Off; }
        }

        void SetMaskStateInternal(ScreenMaskStates state)
        {
            _currentMaskState = state;
            // The Image, which is a raycast target, is switched off together with the mask, so
            // OnPointerClick cannot fire while the mask is off.
            _maskImage.enabled = _currentMaskState != ScreenMaskStates.Off;
        }
        
        bool InitMask()
        {
            if (!TutorScreenMask.Initialize())
            {
                return false;
            }
            
            if (_maskImage == null)
            {
                _maskImage = GetComponent<Image>();
            }
            if (_maskImage == null)
            {
                return Error("Image component missed.");
            }
            _maskImage.raycastTarget = true;
            _currentMaskColor = _maskImage.color;
            // The forced finalize also sets _maskEndTime to the -1 no-transition sentinel, which
            // AnimateMaskTransition relies on.
            TransitMaskState(ScreenMaskStates.Off, 0, 0);

            return true;
        }
        
        /// <summary>
        /// Off always targets alpha 0, and KeepCurrent applies the current alpha at once. A zero or
        /// negative time finishes immediately; otherwise the fade runs from the current alpha over
        /// tutorTime.
        /// </summary>
        public void TransitMaskState(ScreenMaskStates newMaskState, float newMaskAlpha, float transitionTime)
        {
            if (newMaskState == ScreenMaskStates.Off)
            {
                newMaskAlpha = 0;
            }
            if (newMaskState == ScreenMaskStates.KeepCurrent)
            {
                newMaskAlpha = GetMaskAlpha();
                transitionTime = 0;
            }
            _requiredMaskState = newMaskState;
            _maskEndAlpha = newMaskAlpha;
            if (transitionTime <= 0)
            {
                FinalizeMaskTransition(true);
            }
            else
            {
                _maskStartTime  = tutorTime;
                _maskEndTime    = _maskStartTime + transitionTime;
                _maskStartAlpha = GetMaskAlpha();
                // Non-Off states are applied now so the Image is visible during a fade-in. Off is
                // applied only by FinalizeMaskTransition, so the mask stays visible while it fades
                // out.
                if (newMaskState != ScreenMaskStates.Off)
                {
                    SetMaskStateInternal(_requiredMaskState);
                }
            }
        }
        
        /// <summary>
        /// Mask state shared through statics; a _maskEndTime of -1 means no transition is running.
        /// </summary>
        static Image _maskImage;
        static Color _currentMaskColor;
        static float _maskStartTime;
        static float _maskEndTime;
        static float _maskStartAlpha;
        static float _maskEndAlpha;
        static ScreenMaskStates _currentMaskState;
        static ScreenMaskStates _requiredMaskState;
        
        float GetMaskAlpha()
        {
            // Refreshes the cached color so that SetMaskAlpha keeps the Image's current RGB.
            _currentMaskColor = _maskImage.color;
            return _currentMaskColor.a;
        }
        
        void SetMaskAlpha(float alpha)
        {
            _currentMaskColor.a = alpha;
            _maskImage.color = _currentMaskColor;
        }
        
        /// <summary>
        /// Linear fade on tutorTime. Example: start at 10.0 s, end at 10.2 s, alpha 0 to 0.5; at
        /// 10.1 s the ratio is 0.5 and alpha becomes 0.25. Once the end time is reached, the
        /// transition is finalized.
        /// </summary>
        void AnimateMaskTransition()
        {
            if (_maskEndTime == -1)
            {
                return;
            }
            if (_maskEndTime <= tutorTime)
            {
                FinalizeMaskTransition();
                return;
            }
            
            float range = _maskEndTime - _maskStartTime;
            if (range < 0)
            {
                return;
            }
            float local = tutorTime - _maskStartTime;
            float lerp  = Mathf.Clamp01(local / range);
            SetMaskAlpha(Mathf.Lerp(_maskStartAlpha, _maskEndAlpha, lerp));
        }

        /// <summary>
        /// Applies the required state and end alpha and clears the sentinel; without force, it does
        /// nothing when no transition is running.
        /// </summary>
        public void FinalizeMaskTransition(bool force = false)
        {
            if (!force && _maskEndTime == -1)
            {
                return;
            }
            _maskEndTime = -1;
            SetMaskStateInternal(_requiredMaskState);
            SetMaskAlpha(_maskEndAlpha);
        } 

        #endregion
        // --------------------------------------------------------------------
        /// Update
        #region Update
        void LateUpdate()
        {
            // After TryToStart zeroes the clock, the first frame seeds it so tutorDeltaTime starts
            // at 0. Real time is used, so the clock keeps advancing whatever Time.timeScale is.
            if (tutorTime == 0)
            {
                tutorTime = Time.realtimeSinceStartup;
            }
            float newTutorTime      = Time.realtimeSinceStartup;
            tutorDeltaTime = newTutorTime - tutorTime;
            tutorTime      = newTutorTime;
            
            // Keeps the tutor root at z = 0 every frame.
            Vector3 position = transform.localPosition;
            position.z = 0;
            transform.localPosition = position;

            TutorEventManager.BeginEventChecking();
            // TickTutorStep returns true after a step completes and the next one is due, so
            // several steps can advance within one frame inside the same event-checking window.
            while (TickTutorStep())
            {
                
            }
            TutorEventManager.EndEventChecking();
            
            AnimateMaskTransition();
        }

        bool TickTutorStep()
        {
            int stepToPreload;
            // With no active step, the preloaded one is promoted if present; otherwise
            // activeStepNumber is loaded directly, and a failed load disables the tutor. The
            // following step is then preloaded.
            if (_activeStep == null)
            {
                if (_preloadedStep != null)
                {
                    SwitchToPreloadedStep();
                }
                else
                {
                    if (!LoadStep(activeStepNumber))
                    {
                        DisableTutor();
                        return false;
                    }
                }
                
                stepToPreload = GetStepNumberForPreaload();
                if (stepToPreload > 0)
                {
                    LoadStep(stepToPreload, true);
                }
            }

            _activeStep.Tick();
            // A step in the Complete phase is stopped early when no skip is pending and the
            // preloaded step reports its conditions as already met.
            if (_activeStep.phase == TutorStep.Phases.Complete)
            {
                if (_stepsToSkip == 0 && _preloadedStep != null && _preloadedStep.VerifyConditionsWhenPreloaded())
                {
                    _activeStep.Stop();
                }
            }
            
            bool loadingNextStep = false;
            if (_activeStep.isCompleted)
            {
                UnloadActiveStep();
                
                // Any skip makes the preloaded neighbour the wrong step, so it is destroyed and
                // the next tick loads the target step fresh.
                if (_stepsToSkip != 0)
                {
                    UnloadPreloadedStep();
                }

                // Negative skips are shifted one step further to offset the +1 added below.
                if (_stepsToSkip < 0)
                {
                    --_stepsToSkip;
                }
                
                // Example: active 5 with skip 2 saves 7 and moves to 8. Skip -1 becomes -2, which
                // saves 3 and moves to 4. Skip 0 saves 5 and moves to 6.
                SaveLastCompletedStepNumber(activeStepNumber + _stepsToSkip);
                IncrementActiveStepNumberAndCheckpoint(1 + _stepsToSkip);
                _stepsToSkip = 0;
                loadingNextStep = true;
            }
            // Reaching Completed through the clamp in IncrementActiveStepNumberAndCheckpoint
            // persists completion, disables the tutor and ends the tick loop.
            if (activeStepNumber == const_TutorialCompleted)
            {
                SaveLastCompletedStepNumber(const_TutorialCompleted);
                DisableTutor();
                loadingNextStep = false;
            }

            return loadingNextStep;
        }
        #endregion
    }
}

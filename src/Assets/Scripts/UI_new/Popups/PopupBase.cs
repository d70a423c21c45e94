/*
 * Base for every popup, driving a fixed lifecycle: Init once, then Open and Close, with the
 * subclass hooks OnInit, SelfShow and SelfClose. On Init it can give the popup its own Canvas and
 * raycaster, and on Open it sets the sorting order from a static counter shared by all popups.
 * Popups preloaded as singletons are parked off-screen instead of destroyed when closed, and
 * others are destroyed. Optional open/close animations use DOTween tweens tagged with the popup
 * instance, so starting one animation kills any that are still running.
 */
using System;
using Eppy;
using UnityEngine;
using GeneratedModel;
using ZergRush;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

namespace Assets.Scripts.UI_new.Popups
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class PopupBase : ConnectableObject
    {
        /// <summary>
        /// Sent by Close before SelfClose and before the object is destroyed or parked.
        /// </summary>
        public ZergRush.EventStream prepareForClose = new ZergRush.EventStream();

        [Header("Params")]
        [SerializeField]
        private bool _needToHideMenuRoot;
        [SerializeField]
        private bool _needToHideOtherPopups;
        [EnumFlags]
        public PopupFlags flags;
		public bool IsClosed;
        public bool IgnoredInPopupStack;
        public bool HideEverithingOnTopOnClose;
        public bool OpenCloseAnimation;

        [Tooltip("Create popup as root object. Note that it in this case prefab should have its own Camera, Canvas, " +
                 "CanvasScaler, etc.")]
        public bool CreateAsRootObject;

        public bool CanBeClosed = true;

        protected RectTransform RectTransform;
        private Vector2 _lastPos;
        /// <summary>
        /// Set from Init's preloadAsSingleton and decides whether Close parks or destroys the
        /// popup.
        /// </summary>
        private bool _isSingleton;

        public event EventHandler Opened;

        public GameObject GameObject => gameObject;

        public bool NeedToHideOtherPopups
        {
            get
            {
                return _needToHideOtherPopups;
            }
        }

        public bool NeedToHideMenuRoot
        {
            get
            {
                return _needToHideMenuRoot;
            }
        }

        public bool IsHidden { get; protected set; }

        #region Auto Sorting Order

        [Header("Auto Sorting Order")]
        [Helpbox("Each popup automatically adds Canvas and GraphicRaycasterExtended to its root game object on init. " +
                 "It requests sorting layer, order and blocking mask from PopupManager and configures these" +
                 " components. So every popup has its own sorting order with reserved range (+100).\n\n" +
                 "You can disable this behaviour to use PopupsRoot's canvas.\n" +
                 "NOTE: Auto Sorting is forcibly disabled in following cases:\n" +
                 "             1) Popup is Created As Root Object.\n" +
                 "             2) Popup already has its own canvas or raycaster.")]
        [Tooltip("Use PopupsRoot's canvas. Don't add canvas and raycaster.")]
        public bool DisableAutoSorting;

        [Tooltip("If prefab contains game objects having Canvases, SpriteRenderers or ParticleSystems, " +
                 "specify here the base value of sorting order that was used to create them. " +
                 "This value will be subtracted from saved value and then sorting order of PopupManager will be added " +
                 "to give the final value of sorting order for these objects.")]
        [AlterIf("DisableAutoSorting", true)]
        public int SavedSortingOrder;

        [Tooltip("Blocking mask of popup's raycaster will be automatically set to the same layers as " +
                 "PopupsRoot's raycaster has. You can set additional layers here.")]
        [AlterIf("DisableAutoSorting", true)]
        public LayerMask AddBlockingMask;

        [Tooltip("This mask will be set for local raycaster if any layer is selected. " +
                 "Blocking mask of PopupsRoot's raycaster will not be used.")]
        [AlterIf("DisableAutoSorting", true)]
        public LayerMask OverrideBlockingMask;

        public int sortingOrder { get; private set; }

        private Canvas _canvas;
        /// <summary>
        /// Shared by all popups. It stays false until the first Close, and until then Open does not
        /// raise the counter. After that, each Open adds one and each Close removes one. Example: A
        /// and B open at counter 0; B closes, which sets the flag and leaves the counter at 0; C
        /// then opens at 1, and closing C brings it back to 0.
        /// </summary>
        private static bool _orderCounterDirt;
        private static int _orderCounter;

        /// <summary>
        /// Adds a Canvas with overrideSorting on the sorting layer that PopupManager supplies, plus
        /// a GraphicRaycasterExtended. If the object already has a Canvas or raycaster it sets
        /// DisableAutoSorting instead, so ApplySortingOrder also skips it later.
        /// </summary>
        private void InitSortingOrder()
        {
            if (DisableAutoSorting || CreateAsRootObject)
            {
                Debug.Log("Auto Sorting disabled for popup: " + gameObject.name);
                return;
            }

            var c0 = gameObject.GetComponent<Canvas>();
            var c1 = gameObject.GetComponent<GraphicRaycaster>();
            var c2 = gameObject.GetComponent<GraphicRaycasterExtended>();
            if (c0 != null || c1 != null || c2 != null)
            {
                DisableAutoSorting = true;
                Debug.Log("Auto Sorting disabled for popup: " + gameObject.name + " -- it already has canvas or raycaster");
                return;
            }

            var t = GameCore.Instance.PopupManager.Get_layerID_blockingMask();
            var layerID = t.Item1;
            var blockingMask = t.Item2;

            _canvas = gameObject.AddComponent<Canvas>();
            _canvas.overrideSorting = true;
            _canvas.sortingLayerID = layerID;

            c2 = gameObject.AddComponent<GraphicRaycasterExtended>();
            // An OverrideBlockingMask with no layers (value 0) means the manager's mask is used,
            // combined with AddBlockingMask. Any selected layer replaces both.
            c2.blockingMask = OverrideBlockingMask == 0 ? (LayerMask)(blockingMask | AddBlockingMask) : OverrideBlockingMask;
        }

        protected void ApplySortingOrder()
        {
            if (DisableAutoSorting || CreateAsRootObject)
            {
                return;
            }

            // The final order is SavedSortingOrder plus the shared counter.
            sortingOrder = SavedSortingOrder + _orderCounter;
            _canvas.sortingOrder = sortingOrder;
            // Includes inactive children. Only canvases still at order 0 are moved: to 2 below the
            // popup when their parent or grandparent name contains "back" (any case), otherwise to
            // 2 above.
            var canvases = GetComponentsInChildren<Canvas>(true);
            foreach (var canvas in canvases)
            {
                if (canvas.sortingOrder == 0)
                {
                    try
                    {
                        if (canvas.transform.parent.name.ToLower().Contains("back")
                            ||
                            canvas.transform.parent.parent.name.ToLower().Contains("back"))
                        {
                            canvas.sortingOrder = sortingOrder - 2;
                        }
                        else
                        {
                            canvas.sortingOrder = sortingOrder + 2;
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when the parent or grandparent is missing, for example a canvas
                        // near the hierarchy root. Such canvases go above the popup.
                        canvas.sortingOrder = sortingOrder + 2;
                    }
                }
            }
        }

        #endregion

        #region Init & Show & Close

        /// <summary>
        /// InitSortingOrder runs before OnInit, so a subclass already sees the added Canvas.
        /// IsClosed starts true so that the first Open passes its guard. A singleton is parked only
        /// after OnInit, which saves its visible position for later.
        /// </summary>
        public void Init(PopupInitArgs args, bool preloadAsSingleton)
        {
            _isSingleton = preloadAsSingleton;
            RectTransform = GetComponent<RectTransform>();
            IsClosed = true;

            InitSortingOrder();

            OnInit(args);

            if (_isSingleton)
            {
                SingletonSetActive(false);
            }
        }

        protected abstract void OnInit(PopupInitArgs args);

        /// <summary>
        /// Opening an already open popup does nothing. The steps run in order: show the singleton,
        /// update the counter, apply the sorting order, call SelfShow, play the animation, then
        /// raise Opened.
        /// </summary>
        public void Open()
        {
            if (!IsClosed)
            {
                return;
            }

            IsClosed = false;
            if (_isSingleton)
            {
                SingletonSetActive(true);
            }

            if (_orderCounterDirt)
            {
                _orderCounter++;
            }

            ApplySortingOrder();
            SelfShow();

            PlayOpenAnimationIfNeeded();

            OnOpened();
        }

        public event EventHandler Closed;

        public void CloseWithDelay(float time)
        {
            // Invoke calls Close by method name after the given number of seconds.
            Invoke("Close", time);
        }

        public void Close()
        {
            // Also returns when the RectTransform is gone, using Unity's destroyed-object check,
            // so a popup closed after destruction does nothing.
            if (IsClosed || 
                !CanBeClosed || 
                !RectTransform)
            {
                return;
            }
            
            if (_orderCounterDirt)
            {
                _orderCounter--;
            }
            else
            {
                _orderCounterDirt = true;
            }
            prepareForClose.Send();
            
            SelfClose();
            StopAllCoroutines();
            // With animation, a non-singleton is destroyed after 0.2 s, which matches the close
            // tween's length, and a singleton is parked by the tween's completion callback.
            // IsClosed and the Closed event still update immediately, before the animation ends.
            if (OpenCloseAnimation)
            {
                float time = 0.2f;
                PlayCloseAnimationIfNeeded(time);
                if (!_isSingleton)
                {
                    Destroy(GameObject, time);
                }
            }
            else if (_isSingleton)
            {
                SingletonSetActive(false);
            }
            else
            {
                Destroy(GameObject);
            }

            IsClosed = true;

            OnClosed();
        }

        public virtual Transform OpenAnimationTransform()
        {
            return transform;
        }

        public void Hide()
        {
            if (RectTransform == null)
            {
                return;
            }
            IsHidden = true;
            _lastPos = RectTransform.anchoredPosition;
            // Moves the popup far off-screen instead of deactivating it. Show restores the
            // position saved by the latest Hide and calls SelfShow again.
            RectTransform.anchoredPosition = new Vector2(10000, 10000);
        }

        public void Show()
        {
            if (RectTransform == null)
            {
                return;
            }
            RectTransform.anchoredPosition = _lastPos;
            IsHidden = false;
            SelfShow();
        }

        protected virtual void SelfShow()
        {
        }

        protected virtual void SelfClose()
        {
        }

        private Vector2 _visiblePosition;
        /// <summary>
        /// Parks a singleton far below view instead of deactivating it, and saves its visible local
        /// position for the next activation. The parked y includes the sorting order so parked
        /// popups don't coincide: order 3 gives y = 20030.
        /// </summary>
        protected virtual void SingletonSetActive(bool active)
        {
            if (active)
            {
                RectTransform.localPosition = _visiblePosition;
            }
            else
            {
                _visiblePosition = RectTransform.localPosition;
                RectTransform.localPosition = new Vector2(0, 20000 + sortingOrder * 10);
            }
        }

        protected void OnOpened()
        {
            if (Opened != null)
                Opened(this, null);
        }

        protected void OnClosed()
        {
            if (Closed != null)
                Closed(this, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RectTransform = null;
			IsClosed = true;
        }

        #endregion

        #region Open & Close Animations

        // time = 0 -> use default time (0,35f)
        public void PlayOpenAnimationIfNeeded(float time = 0, bool enableGameObject = false)
        {
            // Scales the animation target from 0.3 up to 1 while the whole popup fades in. With
            // time 0 the fade takes 0.2 s; otherwise it takes 0.15 s less than the scale, so time
            // 0.5 gives a 0.35 s fade.
            if (!OpenCloseAnimation)
            {
                return;
            }

            StopOpenCloseAnimations();

            if (enableGameObject)
            {
                gameObject.SetActive(true);
            }

            var t = OpenAnimationTransform();
            t.localScale = Vector3.one*0.3f;
            t.DOScale(1, time != 0 ? time : 0.35f).SetEase(PersistentRefs.instance.popupOpen.curve).SetId(this);
            
            var canvasGroup = Utils.GetOrAddComponent<CanvasGroup>(gameObject);
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, time != 0 ? time - 0.15f : 0.2f).SetId(this);
        }

        public void PlayCloseAnimationIfNeeded(float time = 0.2f, bool disableGameObject = false)
        {
            if (!OpenCloseAnimation)
            {
                return;
            }

            // Kills any tweens tagged with this popup, so an open animation still running cannot
            // fight the close.
            StopOpenCloseAnimations();

            var t = OpenAnimationTransform();
            t.DOScale(0.3f, time).SetEase(Ease.InCubic).SetId(this);
            var cg = Utils.GetOrAddComponent<CanvasGroup>(gameObject);
            // Input is blocked for the rest of the fade. When the fade completes, a singleton is
            // parked, or a non-singleton is deactivated if requested.
            cg.interactable = false;
            var tweener = cg.DOFade(0, time).SetEase(Ease.InCubic).SetId(this);

            if (_isSingleton)
            {
                tweener.OnComplete(() => SingletonSetActive(false));
            }
            else if (disableGameObject)
            {
                tweener.OnComplete(() => gameObject.SetActive(false));
            }
        }

        private void StopOpenCloseAnimations()
        {
            DOTween.Kill(this);
        }

        #endregion
    }

    public abstract class PopupInitArgs : EventArgs
    {
    }
}

/*
 * Drives one card in the battle hand: it shows cost and icon, tracks whether oil allows playing
 * it, and turns a click followed by a drag into a drop on a map cell. A click locks the card's oil
 * cost and selects the card. Later drags shrink the card as it leaves the hand. Once it passes the
 * hide distance, a map cell is searched and preview objects are placed there. On release the card
 * either reports the cell through Changed and parks itself hidden, or unlocks the oil and returns
 * to the hand, while the progress bar pauses during the hold and signals when it empties so the
 * ready animation plays. Init must run before clicks, since it sets the battle manager and the
 * animator.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.BattleSystem.Map;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new.InBattle.Cards.ProgressBar;
using LorbeRen;
using DG.Tweening;
using Mathfp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Groups;
using UnityEngine.Serialization;

namespace Assets.Scripts.UI_new.InBattle.Cards
{
    /// <summary>
    /// The Animator receives the pick and ready triggers; Init fetches it, so a Filled event from
    /// the bar before Init has no animator to trigger.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CardController : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        #region VARIABLES
        [Header("Card UI"), SerializeField]
        private Image _imageCardIcon;
        [SerializeField]
        private Text _txtCardCost;
        [SerializeField]
        private GameObject _goCardCost;
        [SerializeField]
        private ProgressBarController _progressBar;

        [Header("Behaviour"), SerializeField]
        private Button _button;
        [SerializeField, Tooltip("Specify EmptyGraphics component to allow disabling of its Raycast Target. Card won't react on touches in that case.")]
        private EmptyGraphics _emptyGraphics;
        /// <summary>
        /// Converts drag screen positions to world positions when the card follows the pointer.
        /// </summary>
        [SerializeField]
        protected Camera _touchingCamera;

        /// <summary>
        /// Moved to last sibling on selection so the held card is drawn above the other cards.
        /// </summary>
        [Header("Parent"), SerializeField]
        private Transform _anchor;

        [Header("Sounds"), SerializeField]
        private AudioClip _audioClipCardClicked;

        // global CD
        private bool _globalCoolDown = false;
        /// <summary>
        /// Counts Tick calls while the cooldown flag is set: starting from 0, five ticks increment
        /// it and the sixth clears the flag and marks the card charged.
        /// </summary>
        private byte _globalCdCurrentTime = 0;
        private byte _globalCdTime = 5;
      
        /// <summary>
        /// Raised with Clicked on every click and with Released on every release; a released event
        /// carries a cell only for a successful drop.
        /// </summary>
        public event EventHandler<CardControllerEventArgs> Changed;

        /// <summary>
        /// First child of the card, shaken by SetShake so the card's own anchored position, which
        /// the drag math reads, is left alone.
        /// </summary>
        private RectTransform innerObj;

        private BattleManager _battleManager;
        private IProgressBarController _progressBarController;
        private Animator _animator;

        /// <summary>
        /// True only while the dragged card is past the hide distance; it gates both preview
        /// display and a successful release.
        /// </summary>
        private bool _canShowPreview = false;
        private const string AnimatorCardReadyKey = "CardReady";
        private const string AnimatorCardPickedKey = "CardPicked";
        private const string AnimatorCardAddedToHandKey = "CardAddedToHand";

        private bool _selected = false;

        /// <summary>
        /// Last cell passed to UpdateObjectPreview; passing the same cell again returns early.
        /// </summary>
        private MapCell _currentMapCell;
        
        /// <summary>
        /// Latest drag event, kept so release can locate the cell; a click clears it so a stale
        /// drag from an earlier hold is not reused.
        /// </summary>
        private PointerEventData _dragEventData;
        /// <summary>
        /// Unity gives mouse pointers negative ids, so an id of zero or more is taken as touch
        /// input.
        /// </summary>
        private bool _isMobileTouch;

        private bool _enabled;

        private TutorFingerCreator _finger;
        #endregion


        #region PROPERTIES
        /// <summary>
        /// Whether oil covers the cost, refreshed by UpdateCardUi and Tick; a click does not pick
        /// the card while this is false.
        /// </summary>
        public bool Charged { get; private set; }
        public CardData CardData { get; private set; }
        public byte DropId { get; set; }

        /// <summary>
        /// Filled lazily on the first preview of a drag and emptied in Reset.
        /// </summary>
        private List<GameObjectBase> _previewObjects;
        public List<GameObjectBase> PreviewObjects
        {
            get { return _previewObjects; }
        }
        
        private RectTransform _rectTransform;
        public RectTransform RectTransform { get { return _rectTransform; } }
        #endregion


        #region MONOBEHAVIOUR
        void Awake()
        {
            // Subscribing here, not in Init, lets Filled events reach the card from the start.
            _progressBarController = _progressBar;
            _progressBarController.Changed += OnProgressBarChanged;
            _rectTransform = GetComponent<RectTransform>();
            // Assumes the card has at least one child; that child is the visual that shakes.
            innerObj = _rectTransform.GetChild(0) as RectTransform;
            _previewObjects = new List<GameObjectBase>();
            Charged = false;
            // A card without data starts hidden; UpdateCardUi activates it once data is set.
            if (CardData == null)
            {
                gameObject.SetActive(false);
            }
        }

        void OnDestroy() {

            // The oil event is static, so without removal it would keep calling this destroyed
            // card.
            BattleOiler.OilChanged_subscription -= UpdateCurrResource;
        }
        #endregion


        #region PUBLIC METHODS
        public void Init(BattleManager battleManager)
        {
            _battleManager = battleManager;
            _animator = GetComponent<Animator>();
            _progressBarController.Init();

            // Removing before adding keeps a repeated Init from subscribing twice.
            BattleOiler.OilChanged_subscription -= UpdateCurrResource;
            BattleOiler.OilChanged_subscription += UpdateCurrResource;
        }

        public void SetCardData(CardData cardData, bool onlySetNewCardData=false)
        {
            // A null argument is ignored, leaving the previous data and UI in place.
            if (cardData != null)
            {
                CardData=cardData;
                // With onlySetNewCardData the data is swapped without touching the UI or the
                // progress bar.
                if (!onlySetNewCardData) UpdateCardUi();
            }
        }

        Vector3 startPos;
        bool currShake = false;
        public void SetShake(bool shake){

            // Returning on an unchanged state keeps repeated calls from stacking more endless
            // shake tweens.
            if (currShake == shake)
                return;

            currShake = shake;

            if (shake){
                // Stored so stopping can put the child back where the shake began.
                startPos = innerObj.localPosition;

                bool fadeOut = true;

                // Both tweens loop forever (-1) and end only through the DOKill in the stop
                // branch.
                innerObj.DOShakePosition(1, 6, 10, 90, false, fadeOut).SetLoops(-1).SetDelay(0.1f);

                innerObj.DOShakeRotation(1, 3, 8, 90, fadeOut).SetLoops(-1).SetDelay(0.1f);

            } else {

                // Position and rotation are restored because killing the shake leaves the child
                // wherever it was mid-shake.
                innerObj.localPosition = startPos;
                innerObj.localRotation = Quaternion.identity;
                innerObj.DOKill();

            }
        }

        /// <summary>
        /// Requires CardData to be set; it also gives the progress bar a new target through
        /// SetCardCost and shows the card.
        /// </summary>
        public void UpdateCardUi(bool moveToDefaultPos = true)
        {
            _txtCardCost.text = CardData.Cost.ToString();
            _imageCardIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(CardData.Id);
            Charged = BattleOiler.CanUseCard(CardData.Cost);
            _progressBar.SetCardCost(CardData.Cost);
            gameObject.SetActive(true);
            if (moveToDefaultPos)
            {
                MoveCardToHand();
            }
        }

        /// <summary>
        /// Does nothing until CardData is set. With the cooldown flag set, it spends _globalCdTime
        /// ticks counting and then marks the card charged regardless of oil; otherwise Charged
        /// follows BattleOiler.CanUseCard on every tick.
        /// </summary>
        public void Tick()
        {
            if (CardData != null)
            {
            
            if (_globalCoolDown){
              if (_globalCdCurrentTime < _globalCdTime){
                    _globalCdCurrentTime++;
                    return;
                }  
                
                else {
                    _globalCoolDown = false;
                    Charged = true;
                }

            } 

            else Charged = BattleOiler.CanUseCard(CardData.Cost);

            }
        }
        #endregion

        /// <summary>
        /// Passing null turns previews off, but any cell equal to the last one returns early, so
        /// animations start or stop only when the cell changes.
        /// </summary>
        public void UpdateObjectPreview(MapCell mapCell)
        {
            if (mapCell == null) _canShowPreview = false;

            
            if (mapCell == _currentMapCell) return;

            _currentMapCell = mapCell;

            if (_canShowPreview)
            {
                // Fetched once per drag; Reset empties the list so the next drag fetches again.
                if (_previewObjects.Count == 0)
                {
                    _previewObjects = GameCore.Instance.BattleManager.ObjectStorage
                        .GetPreviewObjects(CardData.Id, GameCore.Instance.BattleManager.PlayerType);
                }

                FixedPointVector2 touchedMapPosition = new FixedPointVector2(_currentMapCell.X, _currentMapCell.Y);
                // Places the preview objects around the touched cell for this player's side.
                GroupsCreator.SetAvailablePositions(touchedMapPosition, 
                    GameCore.Instance.BattleManager.PlayerType, _previewObjects, true);

                foreach (GameObjectBase gameObject in _previewObjects)
                {

                    // Preview playback is started only once; later moves just sync the logical
                    // position and facing.
                    if (!gameObject.Animator.isPlaying)
                    {

                        gameObject.Animator.logicalPosition = gameObject.LogicalObject.GetPosition();
                        LogicGameObjectListener.LookAtOpponentMainBuilding(gameObject);
                        gameObject.Animator.PlayPreview();
                        
                    } 
                    
                    else {

                        gameObject.Animator.logicalPosition = gameObject.LogicalObject.GetPosition();
                        LogicGameObjectListener.LookAtOpponentMainBuilding(gameObject);

                    }  

                }  
                              
            }
            else
            {
                // The objects stay in the list, so moving back over the map can restart them
                // without fetching again.
                foreach (GameObjectBase gameObject in _previewObjects)
                {
                    if (gameObject.Animator.isPlaying)
                    {
                        gameObject.Animator.Stop();
                    }
                }
            }
        }

        public void StartGlobalCoolDown(){


        }

        /// <summary>
        /// Enable and Disable both toggle touch reception and then Reset, dropping any selection or
        /// preview in progress.
        /// </summary>
        public void Enable()
        {
            _enabled = true;
            _button.interactable = _enabled;
            _emptyGraphics.raycastTarget = _enabled;
            Reset();
        }

        public void Disable()
        {
            _enabled = false;
            _button.interactable = _enabled;
            _emptyGraphics.raycastTarget = _enabled;
            Reset();
        }

        public void Reset()
        {
            // Kills only tweens whose id is this card (the return-to-hand and replay tweens), not
            // the shake tweens on the child.
            DOTween.Kill(this);
            _rectTransform.anchoredPosition = Vector2.zero;
            _rectTransform.localScale = Vector3.one;
            _selected = false;
            _goCardCost.SetActive(true);
            _canShowPreview = false;

            foreach (var gameObject in _previewObjects)
            {
                // Playing preview animators are reset before the list is cleared, so none keeps
                // running without a reference here.
                if (gameObject.Animator.isPlaying) gameObject.Animator.ResetComponent();
            }
            _previewObjects.Clear();
        }

        private void PlayAnimationPick()
        {
            _animator.SetTrigger(AnimatorCardPickedKey);
        }

        private void PlayAnimationReady()
        {
            _animator.SetTrigger(AnimatorCardReadyKey);
        }

        /// <summary>
        /// Filled is sent when the bar drains to zero, and it plays the ready animation.
        /// </summary>
        private void OnProgressBarChanged(object sender, ProgressBarControllerEventArgs e)
        {
            if (e.EventType == ProgressBarControllerEventTypeEnum.Filled)
            {
                PlayAnimationReady();
            }
        }

     
        /// <summary>
        /// Anchored heights above the hand at which a dragged card counts as outside; the y shift
        /// is added to the touched logical y, on mobile only.
        /// </summary>
        const float _hideCardDistanceForPC = 140;
        const float _hideCardDistanceForMobile = 100;
        const float _yShiftPreviewForMobile = 1;
        const float _yShiftPreviewForPC = 0;

        /// <summary>
        /// Изменяет размер и располжение карточки в зависимости от того как далеко её оттащил игрок
        /// </summary>
        /// <returns>True - если карта снаружи поля</returns>
        protected bool ResizeAndHideCard()
        {
            // Scale shrinks linearly with height: on PC an anchored y of 70 gives (140 - 70) / 140
            // = 0.5, a y of 140 or more gives 0 and reports outside, and the clamp keeps the scale
            // between 0.1 and 1.
            float hideFromOrigin = _isMobileTouch ? _hideCardDistanceForMobile : _hideCardDistanceForPC;

            float hideOpacityOrigin = hideFromOrigin;
            float hideOpacity = hideOpacityOrigin - _rectTransform.anchoredPosition.y;
            float currentOpacity = Mathf.Clamp(hideOpacity / hideOpacityOrigin, 0.1f, 1f);
            _rectTransform.localScale = new Vector3(currentOpacity, currentOpacity, 1f);

            bool inOrOut = hideOpacity <= 0;

            // The anchored y read above comes from the previous drag step, because the card is
            // moved only after it.
            Vector3 touchPos = _touchingCamera.ScreenToWorldPoint(_dragEventData.position);
            if (inOrOut)
            {
                // Outside, the card jumps far to the side but keeps the touch y, so the next step
                // still measures its height and can bring it back when dragged down.
                gameObject.transform.position = new Vector3(10000, touchPos.y, 0f);
            }
            else
            {
                gameObject.transform.position = touchPos;
            }

            return inOrOut;
        }

        /// <summary>
        /// Returns null before any drag. Example on PC with normal coordinates and a building of
        /// size 2: logical (3.7, 10.2) gets 0.5 on both axes, giving (4.2, 10.7), which is
        /// truncated to (4, 10) before the free-cell search.
        /// </summary>
        private MapCell GetTouchedMapCell()
        {
            if (_dragEventData == null) return null;

            Vector2 point = _dragEventData.position;
            Vector2 logicalPosition = Helper.ScreenPointToLogicalPosition(point);

            float cardSizeCorrectionOnCardSize = _isMobileTouch ? _yShiftPreviewForMobile : _yShiftPreviewForPC;
            float cardSizeCorrectionOnCardType = 0;
            if (CardData.GameObjectType == GameObjectTypeEnum.Building)
            {
                // Even sizes shift half a cell on both axes; odd sizes shift a full cell on y
                // only.
                if (CardData.DeploySize % 2 == 0)
                {
                    cardSizeCorrectionOnCardType += 0.5f;
                    cardSizeCorrectionOnCardSize += 0.5f;
                }
                else
                {
                    cardSizeCorrectionOnCardSize += 1;
                }
            }
            
            // The y shift changes sign with inverted coordinates; the x shift does not.
            if (GameCore.Instance.BattleManager.InvertedLogicCoordinates)
            {
                logicalPosition.x += cardSizeCorrectionOnCardType;
                logicalPosition.y -= cardSizeCorrectionOnCardSize;
            }
            else
            {
                logicalPosition.x += cardSizeCorrectionOnCardType;
                logicalPosition.y += cardSizeCorrectionOnCardSize;
            }
            MapCell mapCell = GetCellForDrop((int)logicalPosition.x, (int)logicalPosition.y, CardData.DeploySize, CardData.GameObjectType);
            return mapCell;
        }

        /// <summary>
        /// Search offsets: the centre, then the two x neighbours, then the two y neighbours; the
        /// inverted table mirrors the signs.
        /// </summary>
        static readonly int[,] _searchNormal = new int[,] {
            { 0, 0 },
            { -1, 0 }, { +1, 0 },
            { 0, +1 }, { 0, -1 },
        };
        static readonly int[,] _searchInverted = new int[,] {
            { 0, 0 },
            { +1, 0 }, { -1, 0 },
            { 0, -1 }, { 0, +1 },
        };

        /// <summary>
        /// Shared by all cards and overwritten on every building check.
        /// </summary>
        static MapCell[] _corners = new MapCell[4];

        /// <summary>
        /// Returns the first free cell found by widening axis-aligned steps from (x, y), or null if
        /// none is found; spells skip the search and take the nearest cell.
        /// </summary>
        private MapCell GetCellForDrop(int x, int y, int size, GameObjectTypeEnum type)
        {
            BattleMapHandler map = GameCore.Instance.BattleManager.BattleMapHandler;
            CollisionHandler collisionHandler = GameCore.Instance.BattleManager.CollisionHandler;

            if (type != GameObjectTypeEnum.Spell)
            {
                // Non-spells are first pulled back inside the allowed spawn rows.
                y = GetNearestNotRestrictedY(y);
            }

            if (type == GameObjectTypeEnum.Building)
            {
                // Footprint offsets: size 3 gives -1 and +1, so x is clamped to [1, Width - 2];
                // size 2 gives -1 and 0, so x is clamped to [1, Width - 1].
                int corner = -(size >> 1), corner2 = corner + (size - 1);
                x = Mathf.Clamp(x, -corner, map.Width - 1 - corner2);
                if (GameCore.Instance.BattleManager.InvertedLogicCoordinates)
                {
                    y = Mathf.Clamp(y, y - corner, map.Height - 1 - corner2);
                }
                else
                {
                    y = Mathf.Clamp(y, -corner, y - corner2);
                }
            }

            MapCell mapCell = map.Cells.GetNearestCell(x, y);
            if (type == GameObjectTypeEnum.Spell)
            {
                return mapCell;
            }

            const int searchCount = 5;

            bool result = true;
            int[,] search = GameCore.Instance.BattleManager.InvertedLogicCoordinates ? _searchInverted : _searchNormal;
            // result true means the current cell is blocked, and both loops stop at the first free
            // one. Ring p tests the cells p steps away along each axis; with the normal table, p =
            // 2 tries (x-2, y), (x+2, y), (x, y+2) and (x, y-2).
            for (int p = 1; result && p < map.Width; p++)
            {

                for (int i = 0; result && i < searchCount; i++)
                {
                    // The centre is tested only on the first ring.
                    if (p > 1 && i == 0) continue;

                    mapCell = map.Cells.GetNearestCell(x + (search[i, 0] * p), y + (search[i, 1] * p));

                    switch (type)
                    {
                        case GameObjectTypeEnum.Troop:
                            // A troop needs a ground cell that lies inside the spawn rows and is
                            // passable.
                            result = mapCell.CellType != MapCellType.Ground || !IsCellNotRestricted(mapCell) ||
                                !collisionHandler.IsCanPass(mapCell.X, mapCell.Y);
                            break;
                        case GameObjectTypeEnum.Spell:
                            break;
                        case GameObjectTypeEnum.Building:
                            int startPoint = -(size >> 1), endPoint = startPoint + (size - 1);

                            // Only the four corner cells of the footprint are tested; a null
                            // corner means the footprint leaves the map, and it blocks the cell.
                            _corners[0] = map.Cells.GetCell(mapCell.X + startPoint, mapCell.Y + startPoint);
                            _corners[1] = map.Cells.GetCell(mapCell.X + endPoint, mapCell.Y + startPoint);
                            _corners[2] = map.Cells.GetCell(mapCell.X + endPoint, mapCell.Y + endPoint);
                            _corners[3] = map.Cells.GetCell(mapCell.X + startPoint, mapCell.Y + endPoint);

                            result = false;
                            for (int j = 0; !result && j < _corners.Length; j++)
                            {
                                result = _corners[j] == null ||
                                    _corners[j].CellType != MapCellType.Ground || !IsCellNotRestricted(_corners[j]) ||
                                    !collisionHandler.IsCanPass(_corners[j].X, _corners[j].Y);
                            }
                            break;
                    }
                }
            }

            // Every ring was exhausted without finding a free cell.
            if (result)
            {
                mapCell = null;
            }

            return mapCell;
        }

        protected bool IsCellNotRestricted(MapCell cell)
        {
            // True when clamping leaves the row unchanged.
            return cell.Y == GetNearestNotRestrictedY(cell.Y);
        }

        /// <summary>
        /// Normal coordinates cap y at 15 plus AdditionalSpawningLines, and inverted ones floor it
        /// at 16 minus that value. With 2 extra lines, y 20 becomes 17 in normal coordinates, and y
        /// 5 becomes 14 in inverted ones.
        /// </summary>
        protected int GetNearestNotRestrictedY(int y)
        {
            BattleManager battleManager = GameCore.Instance.BattleManager;
            if (battleManager.InvertedLogicCoordinates)
            {
                int restrictedY = 16 - battleManager.AdditionalSpawningLines;
                return Mathf.Max(restrictedY, y);
            }
            int maxAllowedY = 15 + battleManager.AdditionalSpawningLines;
            return Mathf.Min(maxAllowedY, y);
        }

        /// <summary>
        /// The tween is tagged with this card as its id, so Reset and later calls can cancel the
        /// 0.5 s return.
        /// </summary>
        protected void MoveCardToHand()
        {
            DOTween.Kill(this);
            DOTween.To(() => _rectTransform.anchoredPosition, 
                x => _rectTransform.anchoredPosition = x,
                Vector2.zero, 0.5f).SetId(this);
        }

        private void OnChanged(CardControllerEventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }   

        #region UI Events
        public void OnCardClick()
        {
            // All four conditions must hold to pick the card; the Clicked event below is raised
            // either way.
            if (_battleManager.CombatActive
                && Charged
                && !_selected 
                && BattleOiler.CanUseCard(CardData.Cost))
            {
                DOTween.Kill(this);
                _progressBarController.Deactivate();
                // The cost stays locked while the card is held; a failed release unlocks it.
                BattleOiler.LockOil(CardData.Cost);
                _dragEventData = null;
                _goCardCost.SetActive(false);
                _selected = true;
                _anchor.SetAsLastSibling();
            }
            OnChanged(new CardControllerEventArgs(CardControllerEventType.Clicked));
        }

        public void OnCardReleased()
        {
            if (!_battleManager.CombatActive)
            {
                OnChanged(new CardControllerEventArgs(CardControllerEventType.Released));
                return;
            }

            _battleManager.EnemyRestrictedZone.Hide();

            MapCell mapCell = GetTouchedMapCell();
            
            // Success needs both a free cell and a card dragged past the hide distance; the event
            // then carries the cell and has IsDropped set.
            if (mapCell != null && _canShowPreview)
            {
                OnChanged(new CardControllerEventArgs(CardControllerEventType.Released, (byte)mapCell.X, (byte)mapCell.Y));
                Reset();
                // Parked below the hand and hidden; a later UpdateCardUi shows it again and slides
                // it up from here.
                _rectTransform.anchoredPosition = new Vector2(0, -330);
                gameObject.SetActive(false);
                _progressBarController.Activate();
            }
            else
            {
                OnChanged(new CardControllerEventArgs(CardControllerEventType.Released));
                if (_selected)
                {
                    // The cost is unlocked only if the click actually picked the card.
                    BattleOiler.UnlockOil(CardData.Cost);
                }
                if (TutorCombatTrainer.IsTrainingBattleRunning)
                {
                    Tutor.Tutor.instance.SendTutorCustomMessage("battle_card_returned_to_hand");
                }
                // Resumes the bar paused by the click.
                _progressBarController.Activate();
                Reset();
                _progressBarController.UpdateProgressBar();
            }
        }

        /// <summary>
        /// Shows a replayed drop: a finger appears on the card, then card and finger travel to the
        /// cell over 0.9 s after a 0.4 s delay while the card shrinks to a quarter.
        /// </summary>
        public void AnimateCardDropOnReplay(int posX, int posY)
        {
            Reset();
            if (_finger == null)
            {
                // The object is deactivated while the component is added, so the component's Awake
                // waits until FingerPrefab is assigned; the earlier active state is then restored.
                bool active = gameObject.activeSelf;
                gameObject.SetActive(false);
                _finger = gameObject.AddComponent<TutorFingerCreator>();
                _finger.FingerPrefab = _battleManager.UiRoot.FingerPrefab;
                gameObject.SetActive(active);
                _finger.SetLayer(gameObject.layer);
                _finger.ClearDontDestroyOnLoadFlag();
                _finger.LookUp();
                _finger.EnableFingerGameobject();
            }

            if (_finger != null)
            {
                _finger.SetPosition(transform.position);
                _finger.SetState(TutorFingerCreator.FingerStates.ShowWithFadeIn);
                _finger.SetWiggleState(false);
            }

            // Odd deploy sizes add 0.5 on both axes before the logical position is converted to
            // the world.
            float cardOffsetCorrection = CardData.DeploySize % 2 == 1 ? 0.5f : 0f;
            Vector3 position = AATools.LogicalToWorldPosition(new Vector3(posX + cardOffsetCorrection, posY + cardOffsetCorrection, 1f));
            float animationTime = 0.9f;
            float startDelay = 0.4f;
            DOTween.Kill(this);
            // Completion fades the finger out; killing the tween, for example through Reset, hides
            // the finger and stops its movement tween.
            transform.DOScale(new Vector3(0.25f, 0.25f, 1f), animationTime).SetDelay(startDelay).SetId(this)
                .OnComplete(()=> { SetFingerState(TutorFingerCreator.FingerStates.HideWithFadeOut); })
                .OnKill(()=>{ SetFingerState(TutorFingerCreator.FingerStates.HideImmediately, true); });
            transform.DOMove(position, animationTime).SetDelay(startDelay).SetId(this);
            if (_finger != null)
            {
                DOTween.Kill(_finger);
                DOTween.To(() => _finger.GetPosition(), x => _finger.SetPosition(x), position, animationTime)
                    .SetDelay(startDelay).SetId(_finger);
            }
        }

        /// <summary>
        /// Hides the finger with a fade-out when one exists; with killTween, its movement tween is
        /// stopped first.
        /// </summary>
        void SetFingerState(TutorFingerCreator.FingerStates state, bool killTween = false)
        {
            if (_finger != null)
            {
                if (killTween)
                {
                    DOTween.Kill(_finger);
                }
                _finger.SetState(TutorFingerCreator.FingerStates.HideWithFadeOut);
            }
        }

        public void RemoveCardFromHandOnReplay()
        {
            // Acts only during an active replayed combat, and parks and hides the card as a
            // successful drop does.
            if (!_battleManager.IsReplayingBattle || !_battleManager.CombatActive) return;
            
            Reset();
            _rectTransform.anchoredPosition = new Vector2(0, -330);
            gameObject.SetActive(false);
            _progressBarController.Activate();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Drags are ignored unless a click selected the card first.
            if(_selected)
            {
                print("OnDrag");
                _dragEventData = eventData;
                if (CardData.GameObjectType != GameObjectTypeEnum.Spell)
                {
                    GameCore.Instance.BattleManager.EnemyRestrictedZone.Show();
                }

                _isMobileTouch = _dragEventData.pointerId >= 0;
                // Preview and map search run only once the card counts as outside.
                _canShowPreview = ResizeAndHideCard();

                MapCell mapCell = _canShowPreview ? GetTouchedMapCell() : null;
                UpdateObjectPreview(mapCell);
            }
        }

        /// <summary>
        /// Shaking starts when the oil value reaches 100 and stops below it; SetShake ignores
        /// repeats of the same state.
        /// </summary>
        public void UpdateCurrResource(int value){

             bool shake = (value >= 100) ? true : false;
             SetShake(shake);
        }

        
        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        bool isDragged;

        public void OnEndDrag(PointerEventData eventData)
        {
        }
        #endregion
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{
    [RequireComponent(typeof(SpriteRenderer))]
    [ExecuteInEditMode]
    public class AAHealthBar : AABase, IReusable
    {
        [Header("Элементы Health Bar")]
        [Tooltip("Геймобжект, содержащий все элементы хелсбара. Необходим для сдвига хэлсбара влево/вправо для центрирования цифр уровня (Level) в случае отсутствия спрайта-маркера (Marker).")]
        public GameObject Elements;
        [Tooltip("Геймобжект, содержащий компонент для отображения уровня юнита/здания.")]
        public SpriteTextComponent.SpriteText Level;                // Level sprite object
        [Tooltip("Необязательный геймобжект, содержащий компонент для отображения цифр здоровья.")]
        public SpriteTextComponent.SpriteText HealthDigits;         // Health Digits sprite object
        [Tooltip("Необязательный геймобжект, содержащий компонент для отображения цифр щита. Положение этого геймобжекта принимается как крайнее правое. Крайнее левое положение соответствует положению HealthDigits. Таким образом, цифры щита могут перемещаться между двумя этими положениями в зависимости от положения слайдера щита.")]
        public SpriteTextComponent.SpriteText ShieldDigits;         // Shield Digits sprite object
        [Tooltip("Геймобжект, содержащий элементы прогресс бара (рамка, ползунки, подложка, цифры здоровья и щита). Этот элемент будет масштабироваться и обеспечивать развёртывание всего хэлсбара.")]
        public GameObject Panel;                                    // Sprite containing health & shield sliders
        [Tooltip("Геймобжект, содержащий спрайт ползунка для здоровья. Размер слайдера здоровья изменяется путем масштабирования данного геймобжекта от 1 до 0.")]
        public Transform HealthSliderPivot;                         // Health slider sriteobject
        public SpriteRenderer HealthSliderSprite;                   // Health slider spriteobject
        [Tooltip("Необязательный геймобжект, содержащий спрайт ползунка для щита. Размер слайдера щита изменяется путем масштабирования данного геймобжекта от 1 до 0. Начальная позиция слайдера щита может перемещаться по горизонтали между позициями HealthSliderPivot и ShieldSliderPivot.")]
        public Transform ShieldSliderPivot;                         // Shield slider sriteobject
        public SpriteRenderer ShieldSliderSprite;                   // Shield slider spriteobject
        [Tooltip("Необязательный геймобжект, содержащий спрайт для окантовки хэлсбара. По нему определяется размер хэлсбара. Если этот геймобжект не задан, то для определения размера используется Health Slider.")]
        public SpriteRenderer Border;                               // Border sprite object

        [Header("Опции")]
        [Tooltip("Скрыть Health Bar при высадке и не показывать до получения урона в первый раз.")]
        public bool HideUntilDamage;
        bool _hasDamage = false;
        [Tooltip("Показывать Health Bar всегда развернутым.")]
        public bool AlwaysExpanded;
        [Tooltip("Подсвечивать цифры уровня юнита/здания при нанесении урона.")]
        public bool HighlightLevel;

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set
            {
                _sortingOrder = value;
                UpdateSortingOrder();
            }
        }

        public Vector3 basePosition
        {
            get { return _basePosition; }
            set
            {
                _basePosition = value;
                // The new position is applied on the next AnimationUpdate, not immediately.
                _isUpdatePositionNeeded = true;
            }
        }

        public bool showHealthInsteadOfShield { get; set; }


        Vector3 _basePosition = Vector3.zero;
        int _deferredStateUpdateTime;
        int _highlightEndTime_Health;
        int _highlightEndTime_Shield;
        Color _colorMarker;
        Color _colorLevel;
        Color _colorHealthDigits;
        Color _colorShieldDigits;
        Color _colorHealthSprite;
        Color _colorShieldSprite;
        List<SpriteRenderer> _sortingRenderers;
        List<SpriteTextComponent.SpriteText> _sortingSpriteTexts;
        SpriteRenderer _markerSprite;
        Transform _trans_Elements;
        Transform _trans_Panel;
        int _sortingOrder;
        bool _isUpdatePositionNeeded;

        Vector3 _origElementsPos;               // Used by Elements gameobject
        Vector3 _origPanelScale;                // Used by Panel gameobject
        Vector3 _origHealthDigitsPos;           // Used by HealthDigits gameobject
        Vector3 _origShieldDigitsPos;           // Used by ShieldDigits gameobject
        Vector3 _origHealthDigitsScale;         // Used by HealthDigits gameobject
        Vector3 _origShieldDigitsScale;         // Used by ShieldDigits gameobject
        Vector3 _origHealthPos;                 // Used by HealthSliderPivot gameobject
        Vector3 _origHealthScale;               // Used by HealthSliderPivot gameobject
        Vector3 _origShieldPos;                 // Used by ShieldSliderPivot gameobject
        Vector3 _origShieldScale;               // Used by ShieldSliderPivot gameobject
        float _widthOfMarkerState;
        float _widthOfFullState;                // Used by HBStates.FULL, gets initialized in Initialize() method which finds necessary gameobjects and calculates sizes
        float _widthOfPanel;                    // Used for Shrinking/Expanding animation, _widthOfFullState - _widthOfMarkerState
        float _widthOfPanelExpanded;            // Used for Expanding animation, _widthOfPanel + _hba.ExpandSize
        float _sliderPositionRange;             // Range of possible values for slider pivot positions: Abs(ShieldSliderPivot.localPosition.x - HealthSliderPivot.localPosition.x)
        float _digitsPositionRange;             // Range of possible values for digits positions: Abs(ShieldDigits.localPosition.x - HealthDigits.localPosition.x)
        bool _showHealthDigits;
        bool _showShieldDigits;
        float _actualPanelWidth;                // Used by animation
        HBAnimParams _hba;
        float _quaterTime;
        float _piWaves;
        int _hbState_startTime;
        HBStates _hbState;
        HBStates _hbState_previous;
        bool _isOriginalTransformsSaved;
        bool _isOriginalColorsSaved;

        void SaveOriginalTransforms()
        {
            // The flag lets RestoreOriginalTransforms skip restoring before anything has been
            // captured, which is the case when ResetComponent runs during the first Initialize.
            _isOriginalTransformsSaved = true;

            _origElementsPos = !_trans_Elements ? Vector3.zero : _trans_Elements.localPosition;
            _origPanelScale = !_trans_Panel ? Vector3.zero : _trans_Panel.localScale;
            _origHealthPos = !HealthSliderPivot ? Vector3.zero : HealthSliderPivot.localPosition;
            _origShieldPos = !ShieldSliderPivot ? Vector3.zero : ShieldSliderPivot.localPosition;
            // Missing objects default to unit scale and zero position, so the restore code never
            // applies a zero scale.
            _origHealthScale = !HealthSliderPivot ? Vector3.one : HealthSliderPivot.localScale;
            _origShieldScale = !ShieldSliderPivot ? Vector3.one : ShieldSliderPivot.localScale;
            _origHealthDigitsPos = !HealthDigits ? Vector3.zero : HealthDigits.transform.localPosition;
            _origShieldDigitsPos = !ShieldDigits ? Vector3.zero : ShieldDigits.transform.localPosition;
            _origHealthDigitsScale = !HealthDigits ? Vector3.one : HealthDigits.transform.localScale;
            _origShieldDigitsScale = !ShieldDigits ? Vector3.one : ShieldDigits.transform.localScale;
        }

        void RestoreOriginalTransforms()
        {
            if (!_isOriginalTransformsSaved)
            {
                return;
            }

            transform.localPosition = _basePosition;

            if (_trans_Elements)
            {
                _trans_Elements.localPosition = _origElementsPos;
            }
            if (_trans_Panel)
            {
                _trans_Panel.localScale = _origPanelScale;
            }
            if (HealthSliderPivot)
            {
                HealthSliderPivot.localPosition = _origHealthPos;
                HealthSliderPivot.localScale = _origHealthScale;
            }
            if (ShieldSliderPivot)
            {
                ShieldSliderPivot.localPosition = _origShieldPos;
                ShieldSliderPivot.localScale = _origShieldScale;
            }
            if (HealthDigits)
            {
                HealthDigits.transform.localPosition = _origHealthDigitsPos;
                HealthDigits.transform.localScale = _origHealthDigitsScale;
            }
            if (ShieldDigits)
            {
                ShieldDigits.transform.localPosition = _origShieldDigitsPos;
                ShieldDigits.transform.localScale = _origShieldDigitsScale;
            }
        }

        void SaveOriginalColors()
        {
            _isOriginalColorsSaved = true;

            if (_markerSprite)
            {
                _colorMarker = _markerSprite.color;
            }
            // The level color is only captured when HighlightLevel is on, because only then does
            // highlighting overwrite it.
            if (Level && HighlightLevel)
            {
                _colorLevel = Level.color;
            }
            if (HealthSliderSprite)
            {
                _colorHealthSprite = HealthSliderSprite.color;
            }
            if (ShieldSliderSprite)
            {
                _colorShieldSprite = ShieldSliderSprite.color;
            }
            if (HealthDigits)
            {
                _colorHealthDigits = HealthDigits.color;
            }
            if (ShieldDigits)
            {
                _colorShieldDigits = ShieldDigits.color;
            }
        }

        void RestoreOriginalColors()
        {
            if (!_isOriginalColorsSaved)
            {
                return;
            }

            if (_markerSprite)
            {
                // Every element gets 0.5 base alpha. Highlighting adds up to another 0.5 on top,
                // giving full opacity at the start of a hit.
                _colorMarker.a = 0.5f;
                _markerSprite.color = _colorMarker;
            }
            if (Level && HighlightLevel)
            {
                _colorLevel.a = 0.5f;
                Level.color = _colorLevel;
            }
            if (HealthSliderSprite)
            {
                _colorHealthSprite.a = 0.5f;
                HealthSliderSprite.color = _colorHealthSprite;
            }
            if (ShieldSliderSprite)
            {
                _colorShieldSprite.a = 0.5f;
                ShieldSliderSprite.color = _colorShieldSprite;
            }
            if (HealthDigits)
            {
                _colorHealthDigits.a = 0.5f;
                HealthDigits.color = _colorHealthDigits;
            }
            if (ShieldDigits)
            {
                _colorShieldDigits.a = 0.5f;
                ShieldDigits.color = _colorShieldDigits;
            }
        }

        // Устанавливает значение на Level из связанного Animator.
        void SetLevelText()
        {
            // Without an Animator the level shows "1".
            Level.text = !Animator ? "1" : Animator.HealthBar.Level.ToString();
        }

        // Залезает в аниматор для получения анимационных параметров и сохраняет текущие размеры индикаторов. Размеры отныне не могут быть изменены.
        public override bool Initialize(AtlasAnimator rootAnimator)
        {
            base.Initialize(rootAnimator);

            // Some cleanup first
            if (!ResetComponent())
            {
                // All cleanup must work without errors, if ResetComponent returns false, we should stop the initialization process while in erroneous state.
                return false;
            }

            // Check required elements
            if (!Elements)
            {
                return RaiseError("Elements not specified.");
            }
            if (!Level)
            {
                return RaiseError("Level not specified.");
            }
            if (!Panel)
            {
                return RaiseError("Panel not specified.");
            }
            if (!HealthSliderPivot)
            {
                return RaiseError("Health Slider Pivot not specified.");
            }
            if (!HealthSliderSprite)
            {
                return RaiseError("Health Slider Sprite not specified.");
            }
            _markerSprite = GetComponent<SpriteRenderer>();
            if (_markerSprite == null)
            {
                return RaiseError("SpriteRenderer component not found on main gameobject.");
            }

            // Find objects with sprite renderers, we need to modify their sorting via UpdateSortingOrder() method
            _sortingRenderers = new List<SpriteRenderer>();
            _sortingSpriteTexts = new List<SpriteTextComponent.SpriteText>();
            FindComponentsWithSortingOrder(gameObject);

            _trans_Elements = Elements.transform;
            _trans_Panel = Panel.transform;

            // Save current transform values
            SaveOriginalTransforms();
            // Save current color values
            SaveOriginalColors();

            // Get animation parameters
            GetAnimationParams();

            ResetDamageState();

            SetLevelText();

            // Sizes
            if (_markerSprite.sprite != null)
            {
                _widthOfMarkerState = _markerSprite.sprite.bounds.size.x;
            }
            else
            {
                _widthOfMarkerState = Level.totalWidth * Level.transform.localScale.x;
            }
            float levelX1;
            if (_markerSprite.sprite != null)
            {
                levelX1 = _markerSprite.sprite.bounds.min.x;
            }
            else
            {
                levelX1 = Level.minX * Level.transform.localScale.x;
                float levelX2 = Level.maxX * Level.transform.localScale.x;
                Vector3 levelPos = _origElementsPos;
                // Without a marker sprite, Elements is shifted so the level text's horizontal
                // center sits at the origin.
                levelPos.x -= (levelX1 + levelX2) / 2f;
                _trans_Elements.localPosition = levelPos;
            }
            float panelX2;
            if (Border)
            {
                // The right edge of the panel is converted into the root's space: the sprite's
                // local bound is scaled by its own transform, offset by its position, then scaled
                // and offset by the Panel transform.
                panelX2 = Border.sprite.bounds.max.x * Border.transform.localScale.x;
                panelX2 = (Border.transform.localPosition.x + panelX2) * _trans_Panel.localScale.x + _trans_Panel.localPosition.x;
            }
            else
            {
                panelX2 = HealthSliderSprite.sprite.bounds.max.x * HealthSliderPivot.localScale.x;
                panelX2 = (HealthSliderPivot.localPosition.x + panelX2) * _trans_Panel.localScale.x + _trans_Panel.localPosition.x;
            }
            // The full width runs from the left edge of the marker or level to the right edge of
            // the panel. The panel's animated width is what remains after the marker.
            _widthOfFullState = panelX2 - levelX1;
            _widthOfPanel = _widthOfFullState - _widthOfMarkerState;
            // This is the peak width reached during the wave overshoot.
            _widthOfPanelExpanded = _widthOfPanel + _hba.ExpandSize;

            // Positions
            if (ShieldSliderPivot)
            {
                // The slider and digits ranges stay 0 when the optional pivots are missing, so
                // shield elements then start at the health origin.
                _sliderPositionRange = Mathf.Abs(ShieldSliderPivot.localPosition.x - HealthSliderPivot.localPosition.x);
            }
            if (HealthDigits && ShieldDigits)
            {
                _digitsPositionRange = Mathf.Abs(ShieldDigits.transform.localPosition.x - HealthDigits.transform.localPosition.x);
            }

            // Hide digits until first update
            if (HealthDigits)
            {
                // Digits stay hidden until UpdateSlidersAndDigits decides which of them to show.
                HealthDigits.gameObject.SetActive(false);
            }
            if (ShieldDigits)
            {
                ShieldDigits.gameObject.SetActive(false);
            }

            showHealthInsteadOfShield = false;

            return true;
        }

        // Finds all objects with SpriteRenderer component, we need to modify their sorting order via UpdateSortingOrder() method
        void FindComponentsWithSortingOrder(GameObject go)
        {
            // Check SpriteRenderer on current object
            SpriteRenderer spr = go.GetComponent<SpriteRenderer>();
            if (spr)
            {
                _sortingRenderers.Add(spr);
            }

            // Check SpriteText on current object
            SpriteTextComponent.SpriteText stxt = go.GetComponent<SpriteTextComponent.SpriteText>();
            if (stxt)
            {
                _sortingSpriteTexts.Add(stxt);
            }

            // Iterate child objects
            foreach (Transform child in go.transform)
            {
                // Children hidden in the hierarchy are skipped together with their whole subtree.
                // Their sorting order is not managed here.
                if ((child.hideFlags & HideFlags.HideInHierarchy) != 0)
                {
                    continue;
                }
                FindComponentsWithSortingOrder(child.gameObject);
            }
        }

        // Iterates all known objects with SpriteRenderer components and sets their sorting order to _sortingOrder
        void UpdateSortingOrder()
        {
            // The sorting order is only pushed out when an Animator is present. Otherwise only
            // _sortingOrder is stored.
            if (!Animator)
            {
                return;
            }

            for (int i = 0; i < _sortingRenderers.Count; i++)
            {
                _sortingRenderers[i].sortingOrder = _sortingOrder;
            }
            for (int i = 0; i < _sortingSpriteTexts.Count; i++)
            {
                _sortingSpriteTexts[i].sortingOrder = _sortingOrder;
            }
        }

        // Gets the animation parameters from AASettings and converts the times for use in AnimationUpdate()
        void GetAnimationParams()
        {
            _hba = AASettings.hbAnimationParams;
            // The float settings times are converted to the integer Time units used by all timers
            // in this class.
            _hba.intExpandTime = AATime.ToInt(_hba.ExpandTime);
            _hba.intHighlightTime = AATime.ToInt(_hba.HighlightTime);
            _hba.intShrinkDelay = AATime.ToInt(_hba.ShrinkDelay);
            _hba.intShrinkTime = AATime.ToInt(_hba.ShrinkTime);
            // _quaterTime is the normalized time at which sin(t * π * ExpandWaves) first reaches
            // 1. Example: 1 wave gives 0.5, 2 waves give 0.25.
            _quaterTime = 0.5f / _hba.ExpandWaves;
            _piWaves = Mathf.PI * _hba.ExpandWaves;
        }

        // Resets all parameters responsible for current damage state
        void ResetDamageState()
        {
            _highlightEndTime_Health = 0;
            _highlightEndTime_Shield = 0;
            _hasDamage = false;
        }

        // Устанавливает, нужно ли анимировать ползунки здоровья и щита и подсветку уровня.
        public void Animate(bool highlightHealth = false, bool highlightShield = false, bool damage = false)
        {
            if (highlightHealth)
            {
                _highlightEndTime_Health = Time + _hba.intHighlightTime;
            }
            // A shield highlight is ignored when there is no shield slider.
            if (highlightShield && ShieldSliderPivot)
            {
                _highlightEndTime_Shield = Time + _hba.intHighlightTime;
            }

            UpdateSlidersAndDigits();

            if (damage)
            {
                // _hasDamage stays set until ResetDamageState, and it lets Play skip the
                // HideUntilDamage hiding.
                _hasDamage = true;
                UpdateHBStateAfterDamage();
            }
        }

        // Основано на исходном здоровье и щите связанного юнита/здания, управляет локальным положением ползунков здоровья и щита внутри рамки.
        void UpdateSlidersAndDigits()
        {
            float health = 0;
            float shield = 0;
            float shHealth = 0;
            float shShield = 0;
            float shStateHealth = 1;
            float shStateShield = 0;

            if (Animator && Animator.HealthBar.MaxHealth > 0)
            {
                health = Animator.HealthBar.ActualHealth / Animator.HealthBar.MaxHealth;
                // Max keeps an actual value above the maximum counted in the share. The fill
                // fraction itself is not capped for health.
                shHealth = Mathf.Max(Animator.HealthBar.ActualHealth, Animator.HealthBar.MaxHealth);
            }
            if (ShieldSliderPivot)
            {
                if (Animator && Animator.HealthBar.MaxShield > 0)
                {
                    shield = Animator.HealthBar.ActualShield / Animator.HealthBar.MaxShield;
                    shShield = Mathf.Max(Animator.HealthBar.ActualShield, Animator.HealthBar.MaxShield);
                }
                // Shield fill is capped at 1, so overshield never draws past its share.
                if (shield > 1)
                {
                    shield = 1;
                }
            }
            // Health and shield split the bar in proportion to their sizes. Example: MaxHealth 100
            // and MaxShield 50 give shares of 2/3 and 1/3. With no health or shield at all, the
            // whole bar stays health.
            float shFull = shHealth + shShield;
            if (shFull > 0)
            {
                shStateHealth = shHealth / shFull;
                shStateShield = shShield / shFull;
            }

            // Health
            if (shStateHealth > 0)
            {
                HealthSliderPivot.gameObject.SetActive(true);
                HealthSliderPivot.localScale = new Vector3(_origHealthScale.x * shStateHealth * health, _origHealthScale.y, 1);
            }
            else
            {
                HealthSliderPivot.gameObject.SetActive(false);
            }

            // Shield
            if (ShieldSliderPivot)
            {
                if (shStateShield > 0)
                {
                    ShieldSliderPivot.gameObject.SetActive(true);
                    // The shield slider starts where the filled part of the health slider ends.
                    // Example: range 1, health 0.5 and a health share of 2/3 put it at 1/3.
                    float position = _sliderPositionRange * health * shStateHealth;
                    ShieldSliderPivot.localPosition = _origHealthPos + new Vector3(position, 0, 0);
                    ShieldSliderPivot.localScale = new Vector3(Mathf.Abs(_origShieldScale.x) * shStateShield * shield, _origShieldScale.y, 1);
                }
                else
                {
                    ShieldSliderPivot.gameObject.SetActive(false);
                }
            }

            // Digits
            float shieldOrHealth = 0;
            if (Animator)
            {
                // Digits show the shield while any shield remains, unless
                // showHealthInsteadOfShield forces health.
                shieldOrHealth = Animator.HealthBar.ActualShield > 0 && !showHealthInsteadOfShield ? Animator.HealthBar.ActualShield : Animator.HealthBar.ActualHealth;
            }
            // A fractional remainder between 0 and 1 shows as 1, so a living target never reads 0.
            if (shieldOrHealth > 0 && shieldOrHealth < 1)
            {
                shieldOrHealth = 1;
            }
            bool wantShowHealthDigits = false;
            bool wantShowShieldDigits = false;
            if (shield > 0 && ShieldDigits && !showHealthInsteadOfShield)
            {
                ShieldDigits.text = ((int)shieldOrHealth).ToString();
                {
                    float dp = _digitsPositionRange * health * shStateHealth;
                    ShieldDigits.transform.localPosition = _origHealthDigitsPos + new Vector3(dp, 0, 0);
                }
                wantShowShieldDigits = true;
            }
            else if (HealthDigits)
            {
                HealthDigits.text = ((int)shieldOrHealth).ToString();
                wantShowHealthDigits = true;
            }
            // HealthDigits and ShieldDigits are dereferenced here without a null check, so a flip
            // needs that object assigned.
            if (_showHealthDigits != wantShowHealthDigits)
            {
                _showHealthDigits = wantShowHealthDigits;
                // Scale and alpha are reset whenever visibility flips, so digits that were hidden
                // mid-animation do not come back shrunk or faded.
                HealthDigits.transform.localScale = _origHealthDigitsScale;
                _colorHealthDigits.a = 0.5f;
                HealthDigits.color = _colorHealthDigits;
                // Digits are only switched on in states where the panel is shown. Otherwise
                // ShowPanelAndDigits applies _showHealthDigits and _showShieldDigits when the
                // panel next opens.
                if (_hbState == HBStates.EXPANDING || _hbState == HBStates.FULL || _hbState == HBStates.SHRINKING)
                {
                    HealthDigits.gameObject.SetActive(_showHealthDigits);
                }
            }
            if (_showShieldDigits != wantShowShieldDigits)
            {
                _showShieldDigits = wantShowShieldDigits;
                ShieldDigits.transform.localScale = _origShieldDigitsScale;
                _colorShieldDigits.a = 0.5f;
                ShieldDigits.color = _colorShieldDigits;
                if (_hbState == HBStates.EXPANDING || _hbState == HBStates.FULL || _hbState == HBStates.SHRINKING)
                {
                    ShieldDigits.gameObject.SetActive(_showShieldDigits);
                }
            }
        }

        // Обновляет состояние этого маркера после повреждения.
        void UpdateHBStateAfterDamage()
        {
            switch (_hbState)
            {
                case HBStates.OFF:
                    return; // Пока отключен, ничего не делаем вообще

                // From a hidden or marker state, damage starts the expand animation. SetHBState
                // also reactivates the object.
                case HBStates.HIDDEN:
                case HBStates.MARKER:
                    SetHBState(HBStates.EXPANDING);
                    break;  // Мы маркер, так что запускаем анимацию Expanding сейчас же (не разворачиваемся полностью)

                case HBStates.EXPANDING:
                    break;  // Мы уже развернулись, так что ничего делать не надо

                // A hit while fully expanded restarts the shrink delay, so the bar stays open for
                // intShrinkDelay after the last hit.
                case HBStates.FULL:
                    if (!AlwaysExpanded)
                    {
                        _hbState_startTime = Time;
                        _deferredStateUpdateTime = Time + _hba.intShrinkDelay;
                    }
                    // Мы сразу переходим в этот статус после анимации Expanding без упоминания Time, так что HBState_StartTime сохраняет предыдущее значение. Это значит, задержку обратного сглаживания действует только внутри прошлой итерации разворачивания.
                    // Даже если всегда развернут, нахождение в этом сатусне означает, что другие процессы запустили Expanding анимацию. Так что будем действовать так же в этом случае.
                    break;  // Вообще действий не требуется в этом состоянии после персчета таймера обратного сглаживания, так что просто выходим.

                case HBStates.SHRINKING:
                    // Read before SetHBState, because SetHBState overwrites _hbState_startTime
                    // with the current Time.
                    int expandingTime = Time - _hbState_startTime;
                    SetHBState(HBStates.EXPANDING);
                    // Shrinking reverses into expanding from the matching point rather than from
                    // zero. The time already spent shrinking is turned into remaining width.
                    // Example: intShrinkTime 400 and 100 spent shrinking gives a start time of
                    // Time - 300. If intExpandTime is also 400, expanding resumes at 0.75, the
                    // width the panel still had.
                    _hbState_startTime = Time - (_hba.intShrinkTime - expandingTime);
                    break;  // На полпути обратного сглаживания, принуждаем к разворачиванию, начиная с состояния, соответствующего найденной позиции в цикле обратного сглаживания в данный момент.

                    // Обратите внимание, _deferredStateUpdateTime не обновляется здесь, так как его значение будет обновлено и перепросчитано в следующем тике анимации.
            }
        }

        // Устанавливает состояние хэлсбара, которое из которого анимационный скрипт будет описывать маркер.
        void SetHBState(HBStates state)
        {
            _hbState_previous = _hbState;
            _hbState = state;
            _hbState_startTime = Time;
            bool isActive = _hbState != HBStates.OFF && _hbState != HBStates.HIDDEN;
            // OFF and HIDDEN deactivate the whole game object. Every other state reactivates it.
            gameObject.SetActive(isActive);
            // 0 makes the next AnimationUpdate run at once. int.MaxValue parks the bar so no timed
            // update ever fires while it is OFF or HIDDEN.
            _deferredStateUpdateTime = isActive ? 0 : int.MaxValue;
        }

        // Возвращает, сменилось ли состояние хэлсбара с последнего прогона данного метода.
        bool IsHBStateChanged()
        {
            if (_hbState_previous != _hbState)
            {
                _hbState_previous = _hbState;
                return true;
            }
            else
            {
                return false;
            }
        }

        // Включает Health Bar
        public override bool Play()
        {
            if (isError)
            {
                return RaiseError("Can't Play while error.");
            }
            // Play only changes state from OFF or HIDDEN. A bar that is already visible returns
            // true without touching its state.
            if (_hbState == HBStates.OFF || _hbState == HBStates.HIDDEN)
            {
                if (HideUntilDamage && !_hasDamage)
                {
                    SetHBState(HBStates.HIDDEN);
                }
                else
                {
                    SetHBState(AlwaysExpanded ? HBStates.EXPANDING : HBStates.MARKER);
                }
            }
            else
            {
                return true;
            }
            UpdateSlidersAndDigits();
            RestoreOriginalColors();
            // A visible state is applied in the same call instead of waiting for the next tick.
            // HIDDEN leaves the time at int.MaxValue and skips this.
            if (_deferredStateUpdateTime == 0)
            {
                AnimationUpdate();
            }
            return base.Play();
        }

        /// <summary>
        /// Главным образом для внутреннего использования. Скрывает хэлсбар, пока не произойдёт что-либо.
        /// </summary>
        public void Hide()
        {
            SetHBState(HBStates.HIDDEN);
        }

        /// <summary>
        /// Отключает хэлсбар.
        /// </summary>
        public override bool Stop()
        {
            SetHBState(HBStates.OFF);
            return base.Stop();
        }

        public override bool ResetComponent()
        {
            Stop();
            ResetDamageState();
            RestoreOriginalTransforms();
            RestoreOriginalColors();
            SetLevelText();
            return base.ResetComponent();
        }

        /// <summary>Index of this object in AAHealthBarsCanvas' array of healthbar GameObject pools. Used by AAHealthBarsCanvas and AATransform.</summary>
        public int ObjectPoolIndex { get; set; }



        void ShowPanelAndDigits(bool show)
        {
            if (show)
            {
                _trans_Panel.gameObject.SetActive(true);
                if (HealthDigits)
                {
                    HealthDigits.gameObject.SetActive(_showHealthDigits);
                }
                if (ShieldDigits)
                {
                    ShieldDigits.gameObject.SetActive(_showShieldDigits);
                }
            }
            else
            {
                _trans_Panel.gameObject.SetActive(false);
                if (HealthDigits)
                {
                    HealthDigits.gameObject.SetActive(false);
                }
                if (ShieldDigits)
                {
                    ShieldDigits.gameObject.SetActive(false);
                }
            }
        }

        // Вызывается в Update(), отвечает за анимацию хэлсбара, основываясь на его состоянии и таймаутах
        internal override void AnimationUpdate()
        {
            // Если хэлсбар ждёт состояния нежидания, обновим позицию и/или состояние if if was waiting for Deferred State Update
            if (Time >= _deferredStateUpdateTime)
            {
                switch (_hbState)
                {
                    // Если состояние хэлсбара обозначает его как нежидающий маркер, заставляем его ждать (цикл анимации будет перезапущен при первом получении урона)
                    case HBStates.MARKER:
                        // The marker waits indefinitely. Only damage or Play moves it to another
                        // state.
                        _deferredStateUpdateTime = int.MaxValue;
                        // IsHBStateChanged is true only on the first tick after a state change, so
                        // the one-time setup below runs once per entry.
                        if (IsHBStateChanged())
                        {
                            ShowPanelAndDigits(false);
                            _actualPanelWidth = 0;
                            _isUpdatePositionNeeded = true;
                        }
                        break;

                    // Если хэлсбар ждёт полного разворачивания, обновляем размер панели, с каждым проходом рассчитывая оставшееся время
                    case HBStates.EXPANDING:
                        // The bar stays on the per-tick path until expanding completes.
                        _deferredStateUpdateTime = 0;   // Направляет аниматор на обновление размеров панели в следующем прогоне AnimationUpdate()
                        if (IsHBStateChanged())
                        {
                            ShowPanelAndDigits(true);
                        }
                        // This is normalized progress from 0 to 1. At 1 or beyond, the width snaps
                        // to _widthOfPanel and the state moves on.
                        float statePosition = (float)(Time - _hbState_startTime) / _hba.intExpandTime;
                        if (statePosition >= 1f)
                        {
                            _actualPanelWidth = _widthOfPanel;
                            SetHBState(HBStates.FULL);
                        }
                        else if (_hba.ExpandWaves > 0)
                        {
                            float s = Mathf.Sin(statePosition * _piWaves);
                            // Up to _quaterTime the width follows the rising sine and peaks at
                            // _widthOfPanelExpanded, because sin(_quaterTime * _piWaves) =
                            // sin(π/2) = 1. After that the ExpandSize overshoot oscillates and is
                            // damped linearly to zero at statePosition 1. Example: ExpandWaves 2
                            // gives _quaterTime 0.25, so the peak is a quarter of the way through.
                            _actualPanelWidth = statePosition <= _quaterTime ? s * _widthOfPanelExpanded : _widthOfPanel + s * _hba.ExpandSize * (1f - statePosition) / (1f - _quaterTime);
                        }
                        else
                        {
                            _actualPanelWidth = _widthOfPanel * statePosition;
                        }
                        _isUpdatePositionNeeded = true;
                        break;

                    // Если хэлсбар развёрнут, начинаем обратное сглаживание, если включён соответствующий параметр (иначе заставляем его опять ждать)
                    case HBStates.FULL:
                        if (AlwaysExpanded)
                        {
                            _deferredStateUpdateTime = int.MaxValue;
                        }
                        else
                        {
                            // The bar sleeps until the shrink delay ends, measured from the last
                            // entry to FULL or the last hit.
                            _deferredStateUpdateTime = _hbState_startTime + _hba.intShrinkDelay;
                            if (_hbState_startTime + _hba.intShrinkDelay <= Time)
                            {
                                // This break skips the FULL setup, because the bar is leaving FULL
                                // on this tick.
                                SetHBState(HBStates.SHRINKING);
                                break;
                            }
                        }
                        if (IsHBStateChanged())
                        {
                            ShowPanelAndDigits(true);
                            _actualPanelWidth = _widthOfPanel;
                            _isUpdatePositionNeeded = true;
                        }
                        break;

                    // Если хэлсбар ждёт быстрого возвращения к маркеру, обновляем размер панели, с каждым проходом рассчитывая оставшееся время
                    case HBStates.SHRINKING:
                        // The bar keeps updating every tick until it has fully shrunk to a marker.
                        _deferredStateUpdateTime = 0;   // Направляет аниматор на обновление размеров панели в следующем прогоне AnimationUpdate()
                        if (IsHBStateChanged())
                        {
                            ShowPanelAndDigits(true);
                        }
                        statePosition = (float)(Time - _hbState_startTime) / _hba.intShrinkTime;
                        if (statePosition >= 1f)
                        {
                            _actualPanelWidth = 0;
                            SetHBState(HBStates.MARKER);
                        }
                        else
                        {
                            _actualPanelWidth = _widthOfPanel * (1f - statePosition);
                        }
                        _isUpdatePositionNeeded = true;
                        break;
                }
            }

            // Следим за новыми значениями положения, размера и цвета на этом кадре
            if (_isUpdatePositionNeeded)
            {
                _isUpdatePositionNeeded = false;
                Vector3 pos = _basePosition;
                // The object is shifted left by half the panel width so the bar stays centered on
                // _basePosition while it grows or shrinks.
                pos.x -= _actualPanelWidth / 2f;
                transform.localPosition = pos;
                // panelScale goes from 0 (marker only) to 1 (full). During the wave overshoot it
                // can exceed 1.
                float panelScale = _actualPanelWidth / _widthOfPanel;
                Vector3 panelScaleVector = new Vector3(_origPanelScale.x * panelScale, _origPanelScale.y, 1);
                _trans_Panel.localScale = panelScaleVector;
                if (_showHealthDigits)
                {
                    HealthDigits.transform.localScale = _origHealthDigitsScale * panelScale;
                    // Digit alpha follows the panel scale and reaches 0.5 at full width, matching
                    // the base alpha used elsewhere.
                    _colorHealthDigits.a = panelScale / 2f;
                    HealthDigits.color = _colorHealthDigits;
                }
                if (_showShieldDigits)
                {
                    ShieldDigits.transform.localScale = _origShieldDigitsScale * panelScale;
                    _colorShieldDigits.a = panelScale / 2f;
                    ShieldDigits.color = _colorShieldDigits;
                }
            }
            if (_highlightEndTime_Health > 0 || _highlightEndTime_Shield > 0)
            {
                float shColorH = 0;
                float shColorA = 0;
                if (_highlightEndTime_Health > 0)
                {
                    if (_highlightEndTime_Health > Time)
                    {
                        // The highlight fades from +0.5 to 0 over intHighlightTime. Example: 300
                        // left of 600 gives +0.25, so alpha is 0.75.
                        shColorH = (float)(_highlightEndTime_Health - Time) / _hba.intHighlightTime;
                        shColorH /= 2f;
                    }
                    else
                    {
                        // Zero marks the highlight as finished. It also stops this block once both
                        // highlights end, because alpha is then back at 0.5.
                        _highlightEndTime_Health = 0;
                    }
                    _colorHealthSprite.a = 0.5f + shColorH;
                    HealthSliderSprite.color = _colorHealthSprite;
                }
                if (_highlightEndTime_Shield > 0)
                {
                    if (_highlightEndTime_Shield > Time)
                    {
                        shColorA = (float)(_highlightEndTime_Shield - Time) / _hba.intHighlightTime;
                        shColorA /= 2f;
                    }
                    else
                    {
                        _highlightEndTime_Shield = 0;
                    }
                    _colorShieldSprite.a = 0.5f + shColorA;
                    ShieldSliderSprite.color = _colorShieldSprite;
                }
                // The marker flashes with whichever slider highlight is stronger.
                _colorMarker.a = 0.5f + Mathf.Max(shColorH, shColorA);
                _markerSprite.color = _colorMarker;
                if (Level && HighlightLevel)
                {
                    // The level digits take the marker's whole color, not just its alpha, while
                    // HighlightLevel is on.
                    _colorLevel = _colorMarker;
                    Level.color = _colorLevel;
                }
            }
        }

        // Маркер состояния хэлсбара
        enum HBStates : byte
        {
            OFF = 0,            // Хэлсбар выключен и не обновляется
            HIDDEN = 1,         // Хэлсбар невиден, но обновляется
            MARKER = 2,         // Маркер видим
            EXPANDING = 3,      // Маркер разворачивается для показа полной информации (цифр здоровья и щита и ползунков)
            FULL = 4,           // Маркер развёрнут и выводит полную информацию
            SHRINKING = 5,      // Маркер сворачивается обратно к первоначальному состоянию
        }
    }
}

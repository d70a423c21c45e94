/*
 * Shows an expedition's localized name and a description panel that toggles between a compact
 * layout and a fixed expanded layout. The compact size and position come from the UI data. Init
 * must run first: it stores the data, derives the two background colours, lays out the closed
 * state without animation and shows the arrow. Opening or closing hides the arrow, kills every
 * tween tagged with this gameObject, then starts four tweens of equal duration for panel size,
 * position, background colour and maximum font size. When the size tween completes, the arrow
 * coroutine places the arrow just past the last character of the description.
 */
using System.Collections;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.Visualization
{
    public class ExpeditionTv : MonoBehaviour, IExpeditionTv
    {
        [Header("Background")]
        [SerializeField] private Image _tvbackground;
        
        [Header("Description")]
        [SerializeField] private RectTransform _panel;
        [SerializeField] private Image _descriptionBackground;
        [SerializeField] private TextMeshProUGUI _textExpeditionName;
        [SerializeField] private TextMeshProUGUI _textDescription;
        
        [Header("Arrow")]
        [SerializeField] private RectTransform _arrowRectTransform;
        [SerializeField] private Image _arrowImage;
        [SerializeField] private Sprite _arrowRight;
        [SerializeField] private Sprite _arrowLeft;
        
        /// <summary>
        /// Set only by Init. Every other method dereferences it, so calling them before Init
        /// throws.
        /// </summary>
        private IExpeditionUiData _uiData;
        /// <summary>
        /// Flipped as soon as open or close is called, not when the tweens end. Toggling
        /// mid-animation therefore reverses direction at once.
        /// </summary>
        private bool _descriptionOpened;
        
        /// <summary>
        /// The expanded layout is the same for every expedition. Only the closed size and position
        /// come from the UI data.
        /// </summary>
        private readonly Vector2 _panelOpenedSize = new Vector2(1074, 550);
        private readonly  Vector2 _panelOpenedPos = new Vector2(0, -80);
        
        /// <summary>
        /// Tween duration in seconds, shared by all four tweens so that they finish together.
        /// </summary>
        private const float _resizingSpeed = 0.3f;
        private const float _backAlphaClosed = 0.3f;
        private const float _backAalphaOpened = 1f;
        private Color _backColorClosed;
        private Color _backColorOpened;
        
        private const float _fontSizeClosed = 30;
        private const float _fontSizeOpened = 36;
        
        public void Init(IExpeditionUiData uiData)
        {
            _uiData = uiData;
            
            // Keeps the RGB of the TV background image as it is at Init and replaces only alpha.
            // For example, colour (1, 0.5, 0.5, 1) gives closed (1, 0.5, 0.5, 0.3) and opened (1,
            // 0.5, 0.5, 1). Both colours are applied to the description background.
            _backColorClosed = new Color(_tvbackground.color.r, _tvbackground.color.g, _tvbackground.color.b, _backAlphaClosed);
            _backColorOpened = new Color(_tvbackground.color.r, _tvbackground.color.g, _tvbackground.color.b, _backAalphaOpened);
            
            // Must follow the colour setup above, because InitDescription assigns
            // _backColorClosed.
            InitDescription();
            StartCoroutine(EnableArrow());
        }
        
        public void ChangeDescriptionState()
        {
            if (_descriptionOpened)
                CloseDescription();
            else
                OpenDescription();
        }
        
        public void OpenDescription()
        {
            if (_descriptionOpened)
                return;
            
            DisableArrow();
            
            // Stops any half-finished open or close so that two tween sets never drive the same
            // properties. Killed tweens do not complete, so their OnComplete callbacks never fire
            // and the arrow stays hidden until the new size tween ends.
            DOTween.Kill(gameObject);
            
            // Only the size tween carries a completion callback. The other three have the same
            // duration, so they finish at the same time.
            DOTween.To(() => _panel.sizeDelta, x => _panel.sizeDelta = x, 
                    _panelOpenedSize, _resizingSpeed).SetEase(Ease.InOutSine).OnComplete(OnDescriptionOpened)
                .SetId(gameObject);
            
            DOTween.To(() => _panel.anchoredPosition, x => _panel.anchoredPosition = x, 
                    _panelOpenedPos, _resizingSpeed).SetEase(Ease.InOutSine)
                .SetId(gameObject);
            
            DOTween.To(() => _descriptionBackground.color, x => _descriptionBackground.color = x, 
                    _backColorOpened, _resizingSpeed).SetEase(Ease.Linear)
                .SetId(gameObject);
            
            DOTween.To(() => _textDescription.fontSizeMax, x => _textDescription.fontSizeMax = x, 
                    _fontSizeOpened, _resizingSpeed).SetEase(Ease.Linear)
                .SetId(gameObject);
            
            // The opened text is set immediately, so it reflows while the panel grows.
            _textDescription.text = GameCore.Instance.LanguageManager.GetTextValue($"Menu_Expeditions_Expedition_Text_Description_Opened_{_uiData.Id}");
            _descriptionOpened = true;
        }
        
        public void CloseDescription()
        {
            if (!_descriptionOpened)
                return;
            
            DisableArrow();
            
            DOTween.Kill(gameObject);
            
            DOTween.To(() => _panel.sizeDelta, x => _panel.sizeDelta = x, 
                    _uiData.DescriptionSize, _resizingSpeed).SetEase(Ease.InOutSine).OnComplete(OnDescriptionClosed)
                .SetId(gameObject);
            
            DOTween.To(() => _panel.anchoredPosition, x => _panel.anchoredPosition = x, 
                    _uiData.DescriptionPos, _resizingSpeed).SetEase(Ease.InOutSine)
                .SetId(gameObject);
            
            DOTween.To(() => _descriptionBackground.color, x => _descriptionBackground.color = x, 
                    _backColorClosed, _resizingSpeed).SetEase(Ease.Linear)
                .SetId(gameObject);
            
            DOTween.To(() => _textDescription.fontSizeMax, x => _textDescription.fontSizeMax = x, 
                    _fontSizeClosed, _resizingSpeed).SetEase(Ease.Linear)
                .SetId(gameObject);
            
            _descriptionOpened = false;
        }

        /// <summary>
        /// Swaps to the closed text only after shrinking ends, then re-enables the arrow so it is
        /// positioned against that new text.
        /// </summary>
        private void OnDescriptionClosed()
        {
            _textDescription.text =
                GameCore.Instance.LanguageManager.GetTextValue(
                    $"Menu_Expeditions_Expedition_Text_Description_Closed_{_uiData.Id}");
            
            StartCoroutine(EnableArrow());
        }

        private void OnDescriptionOpened()
        {
            StartCoroutine(EnableArrow());
        }

        /// <summary>
        /// Applies the closed state instantly, with no tweens.
        /// </summary>
        private void InitDescription()
        {
            _descriptionOpened = false;
            _textDescription.fontSizeMax = _fontSizeClosed;
            _descriptionBackground.color = _backColorClosed;
            _panel.sizeDelta = _uiData.DescriptionSize;
            _panel.anchoredPosition = _uiData.DescriptionPos;
            
            // Without a sprite, the image is disabled rather than shown with no sprite.
            if(_uiData.TvBackground != null)
            {
                _tvbackground.enabled = true;
                _tvbackground.sprite = _uiData.TvBackground;
            }
            else
            {
                _tvbackground.enabled = false;
            }
            
            _textExpeditionName.text = GameCore.Instance.LanguageManager.GetTextValue($"Menu_Expeditions_Expedition_Text_Name_{_uiData.Id}");
            _textDescription.text =
                GameCore.Instance.LanguageManager.GetTextValue(
                    $"Menu_Expeditions_Expedition_Text_Description_Closed_{_uiData.Id}");
        }

        private void DisableArrow()
        {
            _arrowRectTransform.gameObject.SetActive(false);
        }
        
        private IEnumerator EnableArrow()
        {
            // Returns early on empty text. Otherwise characterCount - 1 below could be -1.
            if(_textDescription.text.Length == 0)
                yield break;

            // Waits briefly before reading textInfo, which TextMeshPro refills when it regenerates
            // the text after a change.
            yield return new WaitForSeconds(0.05f);
            
            _arrowRectTransform.gameObject.SetActive(true);
            
            // The arrow points left while opened and right while closed.
            if(_descriptionOpened)
                _arrowImage.sprite = _arrowLeft;
            else
                _arrowImage.sprite = _arrowRight;

            // Offsets from the bottom-right corner of the last character. For example, a corner at
            // (300, -40) puts the arrow at (320, -33).
            Vector3 charPos = _textDescription.textInfo.characterInfo[_textDescription.textInfo.characterCount - 1].bottomRight;
            var arrowPos = new Vector2(charPos.x + 20, charPos.y + 7);
            _arrowRectTransform.anchoredPosition = arrowPos;
        }
    }
}

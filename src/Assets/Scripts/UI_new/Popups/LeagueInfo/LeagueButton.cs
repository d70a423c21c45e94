/*
 * Fades, shrinks and disables a league button as it slides away from the horizontal centre of its
 * parent, so only buttons near the selected slot can be seen and tapped.
 */
using UnityEngine;
using UnityEngine.UI;
 
namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(RectTransform))]
    public class LeagueButton : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _leagueIcon;
 
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;
 
        private Vector2 _previousAnchoredPosition;
        private Button _button;
 
        private const float VisibilityDistance = 300f;
 
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _button = GetComponent<Button>();
 
            UpdateVisibility();
        }
 
        private void Update()
        {
            // The button is recomputed only when its anchored position has moved, which keeps
            // per-frame work low while a tween is driving it.
            if (_previousAnchoredPosition != _rectTransform.anchoredPosition)
            {
                UpdateVisibility();
                _previousAnchoredPosition = _rectTransform.anchoredPosition;
            }
        }
 
        private void UpdateVisibility()
        {
            float positionX = Mathf.Abs(_rectTransform.anchoredPosition.x);
            if (positionX < VisibilityDistance)
            {
                if (!_button.interactable)
                {
                    _button.interactable = true;
                }
 
                // Alpha falls linearly with distance: at x = 150 it is 1 - 150/300 = 0.5, so the
                // button is half transparent and its icon is half size; at 300 or beyond, the else
                // branch hides it and makes it non-interactable.
                float alpha = (1f - positionX / VisibilityDistance);
                _canvasGroup.alpha = alpha;
                _leagueIcon.localScale = new Vector3(alpha, alpha, alpha);
            }
            else
            {
                if (_button.interactable)
                {
                    _button.interactable = false;
                }

                _canvasGroup.alpha = 0f;
                _leagueIcon.localScale = Vector3.zero;
            }
        }
    }
}

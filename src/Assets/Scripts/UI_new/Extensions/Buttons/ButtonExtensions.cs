/*
 * Sets up a button's optional behaviours at Start: a sound component only when at least one clip
 * is assigned, and a click animator and a drag handler when their flags are on. The order matters
 * because the drag handler receives the other two so it can cancel their pressed state when a drag
 * begins, and either may be passed as null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI_new.Extensions.Buttons
{
    /// <summary>
    /// ButtonPlaySoundOnClick reads this EventTrigger with GetComponent, so it must already exist.
    /// </summary>
    [RequireComponent(typeof(EventTrigger))]
    public class ButtonExtensions : MonoBehaviour
    {
        [Header("Audio")]
        [SerializeField] private AudioClip _onPointerDownAudioClip;
        [SerializeField] private AudioClip _onPointerClickAudioClip;
        
        [SerializeField] private bool _clickAnimatorEnabled = true;
        [SerializeField] private bool _dragHandlerEnabled = true;
        
        private ButtonClickAnimator _buttonClickAnimator;
        private ButtonDragHandler _buttonDragHandler;
        private ButtonPlaySoundOnClick _buttonPlaySoundOnClick;

        void Start()
        {
            if (_onPointerDownAudioClip != null || _onPointerClickAudioClip != null)
            {
                _buttonPlaySoundOnClick = gameObject.GetOrAddComponent<ButtonPlaySoundOnClick>();
                _buttonPlaySoundOnClick.Init(gameObject, _onPointerDownAudioClip, _onPointerClickAudioClip);
            }
            
            if (_clickAnimatorEnabled)
            {
                _buttonClickAnimator = gameObject.GetOrAddComponent<ButtonClickAnimator>();
                _buttonClickAnimator.Init(gameObject);
            }

            if (_dragHandlerEnabled)
            {
                _buttonDragHandler = gameObject.GetOrAddComponent<ButtonDragHandler>();
                _buttonDragHandler.Init(_buttonClickAnimator, _buttonPlaySoundOnClick);
            }
        }
    }
}

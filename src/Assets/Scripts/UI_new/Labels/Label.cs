/*
 * Shows one localized message that fades in, stays visible and fades out. Show fades the text
 * alpha to 1 over 1 s. It then calls CloseWithDelay, which waits _delay seconds and fades to 0
 * over 1 s. Close then raises Closed and destroys the object.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Labels
{
    public class Label : MonoBehaviour
    {
        public delegate void Action();

        public event Action Closed;

        [Header("Text")]
        [SerializeField]
        private TextMeshProUGUI _textMessage;

        private const string _prefix = "DisposableLabel_";

        private uint _delay;

        public void Init(MessageConsts message, uint delay = 1)
        {
            // The lookup key is the prefix followed by the enum member name.
            _textMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue(_prefix + message.ToString());
            _delay = delay;
        }

        public void Show()
        {
            DOTween.ToAlpha(() => _textMessage.color,x => _textMessage.color = x, 1,1).SetTarget(gameObject).SetEase(Ease.OutExpo).OnComplete(CloseWithDelay);
        }

        private void CloseWithDelay()
        {
            DOTween.ToAlpha(() => _textMessage.color,x => _textMessage.color = x, 0,1).SetTarget(gameObject)
                .SetEase(Ease.InExpo)
                .SetDelay(_delay)
                .OnComplete(Close);
        }

        private void Close()
        {
            if (Closed != null)
            {
                // Closed is raised before Destroy, so a listener such as LabelController can move
                // on to its next label.
                Closed();
            }

            Destroy(gameObject);
        }
    }
}

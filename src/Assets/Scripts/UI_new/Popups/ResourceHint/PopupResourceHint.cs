/*
 * Shows a small hint popup for one resource type. The layout, pointer placement, title colour and
 * localization keys for each type are set in the inspector as a list. On init that list is copied
 * into a dictionary and looked up by the type passed in the init args. The popup starts at zero
 * scale and grows in with a short scale tween followed by a punch, and AnimatedClose shrinks it
 * back before closing. Showing and closing are both reported to analytics with the resource type.
 */
using System.Collections.Generic;
using DG.Tweening;
using Assets.Scripts.Shared;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.UI_new.Popups.ResourceHint
{
    /// <summary>
    /// Carries the resource type the hint is about.
    /// </summary>
    public class PopupResourceHintInitArgs : PopupInitArgs
    {
        public readonly ResourceTypeEnum ResourceType;

        public PopupResourceHintInitArgs(ResourceTypeEnum resourceType)
        {
            ResourceType = resourceType;
        }
    }

    /// <summary>
    /// Inspector record that describes where and how the hint appears for one resource type,
    /// exposed through read-only properties.
    /// </summary>
    [global::System.Serializable]
    public class ResourceHintData
    {
        [SerializeField]
        private ResourceTypeEnum _resourceType;
        [SerializeField]
        private Quaternion _pointerRotation;
        [SerializeField]
        private Vector2 _anchoredPosition;
        [SerializeField]
        private Vector2 _size;
        [SerializeField]
        private Vector2 _pointerPosition;
        [SerializeField]
        private Color _titleColor;
        [SerializeField]
        private string _titleLocalizationKey;
        [SerializeField]
        private string _hintLocalizationKey;

        public ResourceTypeEnum ResourceType { get { return _resourceType; } }
        public Quaternion PointerRotation { get { return _pointerRotation; } }
        public Vector2 AnchoredPosition { get { return _anchoredPosition; } }
        public Vector2 Size { get { return _size; } }
        public Vector2 PointerPosition { get { return _pointerPosition; } }
        public Color TitleColor { get { return _titleColor; } }
        public string TitleLocalizationKey { get { return _titleLocalizationKey; } }
        public string HintLocalizationKey { get { return _hintLocalizationKey; } }
    }

    public class PopupResourceHint : PopupBase
    {
        /// <summary>
        /// Set from the init args and reported to analytics when the popup is shown and when it
        /// closes.
        /// </summary>
        public ResourceTypeEnum resourceType;

        [Header("UI")]
        [SerializeField]
        private RectTransform _pointer;
        [SerializeField]
        private TextMeshProUGUI _textTitle;
        [SerializeField]
        private TextMeshProUGUI _textHint;

        [Header("Data")]
        [SerializeField]
        private List<ResourceHintData> _resourcesDataList;
        private Dictionary<ResourceTypeEnum, ResourceHintData> _resourcesDataDict;

        private RectTransform _rectTransform;

        protected override void OnInit(PopupInitArgs args)
        {
            // With args of any other type nothing runs: no layout, no open animation and no
            // analytics.
            var initArgs = args as PopupResourceHintInitArgs;
            if(initArgs != null)
            {
                resourceType = initArgs.ResourceType;

                _rectTransform = GetComponent<RectTransform>();
                // Starting at zero scale lets Open grow the popup in from nothing.
                _rectTransform.localScale = Vector3.zero;

                // The dictionary must be built before SetUi, which reads it.
                InitResourcesDataDict();
                SetUi(initArgs.ResourceType);
                Open();
                GameCore.Instance.Analytics.LogResourceHintShow(resourceType.ToString());
            }
        }

        protected override void SelfClose()
        {
            GameCore.Instance.Analytics.LogResourceHintClose(resourceType.ToString());
        }

        public void AnimatedClose()
        {
            DOTween.Kill(this.gameObject);
            // Close runs only once the 0.2-second shrink finishes.
            _rectTransform.DOScale(0.0f, 0.2f).OnComplete(() =>
            {
                Close();
            });
        }

        private void InitResourcesDataDict()
        {
            // The capacity of 3 is only an initial size. Add throws if the list holds the same
            // resource type twice.
            _resourcesDataDict = new Dictionary<ResourceTypeEnum, ResourceHintData>(3);
            foreach (var data in _resourcesDataList)
            {
                _resourcesDataDict.Add(data.ResourceType, data);
            }
        }

        private void SetUi(ResourceTypeEnum resourceType)
        {
            ResourceHintData data = null;
            // A missing type leaves data null, so an error is logged and the layout is skipped,
            // while the popup still opens.
            _resourcesDataDict.TryGetValue(resourceType, out data);

            if (data != null)
            {
                _rectTransform.sizeDelta = data.Size;
                _rectTransform.anchoredPosition = data.AnchoredPosition;
                _pointer.anchoredPosition = data.PointerPosition;
                _pointer.rotation = data.PointerRotation;

                _textTitle.text = GameCore.Instance.LanguageManager.GetTextValue(data.TitleLocalizationKey);
                _textTitle.color = data.TitleColor;

                _textHint.text = GameCore.Instance.LanguageManager.GetTextValue(data.HintLocalizationKey);
            }
            else
            {
                Debug.LogError("[PopupResourceHint] Can not fimd resource data by resource type: " + resourceType);
            }
        }

        private void Open()
        {
            DOTween.Kill(this.gameObject);
            // Scales to full size over 0.2 seconds. After that same delay it adds a 0.3-second
            // punch of 0.1 on each axis with one vibration.
            _rectTransform.DOScale(1.0f, 0.2f);
            _rectTransform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 1, 0.1f).SetDelay(0.2f);
        }
    }
}

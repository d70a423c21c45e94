/*
 * Lets the player rename themselves. The input starts with the stored user name, or blank while
 * the tutorial runs, and the change button trims and checks the text before writing it to user
 * storage. A flag set only on a real change decides which name the close analytics event reports.
 * Selecting or leaving the field fires move-up and move-down animator triggers when the screen's
 * width-to-height quotient is in a fixed list.
 */
using System.Collections.Generic;
using Assets.Scripts.UI_new.Popups.Message;
using TMPro;
using Assets.Scripts.Tutor;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.ChangeName
{
    public class PopupChangeName : PopupBase
    {
        [SerializeField] private TMP_InputField _name;
        /// <summary>
        /// Width-to-height quotients on which the popup animates while the name is edited;
        /// OnStartEditName and OnFinishEditName test the current quotient against this list by
        /// exact equality.
        /// </summary>
        private List<float> _aspects = new List<float>() {0.0f};
        [SerializeField] private Animator _animator;
        [SerializeField] private Button _buttonClose;
        private string _defaultName;
        /// <summary>
        /// Set only by ButtonChangeClick after a name that differs from the stored one is saved;
        /// SelfClose reads it to choose what the close event logs.
        /// </summary>
        private bool isChanged;
        private const string AnimatorKeyMoveUp = "MoveUp";
        private const string AnimatorKeyMoveDown = "MoveDown";

        protected override void OnInit(PopupInitArgs args)
        {
            _defaultName = GameCore.Instance.UserStorage.UserName;
            if (Tutor.Tutor.isTutorActive)
            {
                _name.text = string.Empty;
            }

            else
            {
                _name.text = _defaultName;
            }

            GameCore.Instance.Analytics.LogSettingsNameShow();

            // Caps typing at 25 characters; ButtonChangeClick enforces the lower bound of 2.
            _name.characterLimit = 25;
            _name.onEndEdit.AddListener(OnFinishEditName);
            _name.onSelect.AddListener(OnStartEditName);
        }

        protected override void SelfShow()
        {
            if (_buttonClose)
            {
                // While the tutorial runs the close button is hidden, so the player has to confirm
                // a name instead of dismissing the popup with it.
                _buttonClose.gameObject.SetActive(!Tutor.Tutor.isTutorActive); 
            }
        }

        protected override void SelfClose()
        {
            if (isChanged)
            {
                GameCore.Instance.Analytics.LogSettingsNameClose(_name.text);
            }
            else
            {
                GameCore.Instance.Analytics.LogSettingsNameClose(string.Empty);
            }
        }

        public void ButtonChangeClick()
        {
            string newName = _name.text;
            // Only space characters are stripped, from both ends, and the trimmed text is written
            // back so the field shows what will be saved; for example "  Al " becomes "Al" and
            // passes, while " A " becomes "A" and gets the minimum-length message.
            newName = newName.TrimEnd(' ');
            newName = newName.TrimStart(' ');
            _name.text = newName;

            if (!string.IsNullOrEmpty(newName) && newName.Length >= 2)
            {
                // Submitting the unchanged name closes the popup without touching storage, leaving
                // isChanged false so the close event logs an empty name.
                if (_defaultName != newName)
                {
                    isChanged = true;
                    
                    GameCore.Instance.UserStorage.ChangeUserName(newName);

                    if (Tutor.Tutor.isTutorActive)
                    {
                        Tutor.Tutor.instance.SendTutorCustomMessage("PopupChangeName_name_changed");
                    }
                }
                Close();
            }
            else
            {
                // Invalid input keeps this popup open and opens a message popup over it.
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(MessageConsts.MinimalNameLength, MessageConsts.Button_Ok));
            }
        }

        public void OnStartEditName(string text)
        {
            if (_aspects.Contains(ScreenResolution.width / ScreenResolution.height))
            {
                _animator.SetTrigger(AnimatorKeyMoveUp);
            } 
        }

        public void OnFinishEditName(string text)
        {
            if (_aspects.Contains(ScreenResolution.width / ScreenResolution.height))
            {
                _animator.SetTrigger(AnimatorKeyMoveDown);
            }
        }
    }
}

/*
 * Shows a one-button message popup whose text comes from PopupMessageInitArgs: either a
 * MessageConsts key localized with the "PopupMessage_" prefix, or a raw debug string. While shown
 * it tells MessageManager to stop connection-status handling and notifies the active tutorial, and
 * it reverses both on close.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Network;
using Assets.Scripts.Tutor;

namespace Assets.Scripts.UI_new.Popups.Message
{
	public class PopupMessage : PopupBase
	{

		[UnityEngine.Header("Text")]
		[SerializeField]
		private TextMeshProUGUI _textMessage;
		[SerializeField]
		private TextMeshProUGUI _textButton;

		[UnityEngine.Header("Buttons")]
		[SerializeField]
		private Button _btnClose;
		[SerializeField]
		private Button _btnBackGround;

		private const string Prefix = "PopupMessage_";

		/// <summary>
		/// Runs at most once, from CloseWithCallback.
		/// </summary>
		private Action _callbackAction;

		/// <summary>
		/// Holds the enum name used for the localization key and analytics; stays null for debug
		/// messages, so SelfClose skips the close event.
		/// </summary>
		private string MessageText;

		protected override void OnInit(PopupInitArgs args)
		{
			PopupMessageInitArgs dataArgs = args as PopupMessageInitArgs;

			if (dataArgs != null)
			{
				// MessageText equal to MessageConsts.DebugMessageText selects the raw debug string
				// instead of a localized key.
				if (dataArgs.MessageText == MessageConsts.DebugMessageText)
				{
					Debug.Log($"popup message with debug text: {dataArgs.DebugMessageText}");
					_textMessage.text = dataArgs.DebugMessageText;
				}
				else
				{
					Debug.Log($"popup message with key: {dataArgs.MessageText}");

					MessageText = dataArgs.MessageText.ToString();
					// The key is the prefix plus the enum name, so a value named X reads
					// "PopupMessage_X".
					_textMessage.text = SmartLocalization.LanguageManager.Instance.GetTextValue(Prefix + MessageText);
                    GameCore.Instance.Analytics.LogShowCommonPopup(MessageText);
                }

				CanBeClosed = dataArgs.CanBeClosed;

				_textButton.text = SmartLocalization.LanguageManager.Instance.GetTextValue(Prefix + dataArgs.ButtonText);

				_callbackAction = dataArgs.CallbackAction;

				// The close button is optional in the prefab, so it is null-checked before it is
				// hidden.
				if (dataArgs.DisableButtonClose && _btnClose != null)
				{
					_btnClose.gameObject.SetActive(false);
				}

				if (dataArgs.DisableButtonBackground)
				{
					_btnBackGround.interactable = false;
				}
			}
			else
			{
				_textMessage.text = string.Empty;
				_textButton.text = string.Empty;
			}
		}

		protected override void SelfShow()
		{
			if (Tutor.Tutor.isTutorActive)
			{
				Tutor.Tutor.instance.SendTutorCustomMessage("PopupMessage_opened");
			}
			// Paired with SelfClose, which turns the handling back on.
			MessageManager.Instance.IsCurrentConnectionStatusHandling = false;
		}

		protected override void SelfClose()
		{
		    if (!string.IsNullOrEmpty(MessageText))
		    {
                GameCore.Instance.Analytics.LogCloseCommonPopup(MessageText.ToString());
            }

			if (Tutor.Tutor.isTutorActive)
			{
				Tutor.Tutor.instance.SendTutorCustomMessage("PopupMessage_closed");
			}
			MessageManager.Instance.IsCurrentConnectionStatusHandling = true;
		}

		public void CloseWithCallback()
		{
			if (_callbackAction != null)
			{
				_callbackAction.Invoke();
				// Cleared before Close so a second call cannot run the callback again.
				_callbackAction = null;
			}

			Close();
		}
	}

	public class PopupMessageInitArgs : PopupInitArgs
	{
		public PopupMessageInitArgs(MessageConsts messageText, MessageConsts buttonText = MessageConsts.Button_Ok, Action callbackAction = null, bool disableButtonCLose = false, bool disableButtonBackground = false, bool canBeClosed = true)
		{
			MessageText = messageText;
			ButtonText = buttonText;
			CallbackAction = callbackAction;
			DisableButtonClose = disableButtonCLose;
			DisableButtonBackground = disableButtonBackground;
			CanBeClosed = canBeClosed;
		}

		/// <summary>
		/// Takes a raw number and casts it to MessageConsts, so the number must be a defined value
		/// for the localization key to exist.
		/// </summary>
		public PopupMessageInitArgs(int messageText, MessageConsts buttonText = MessageConsts.Button_Ok, Action callbackAction = null, bool disableButtonCLose = false, bool disableButtonBackground = false, bool canBeClosed = true)
		{
			MessageText = (MessageConsts)messageText;
			ButtonText = buttonText;
			CallbackAction = callbackAction;
			DisableButtonClose = disableButtonCLose;
			DisableButtonBackground = disableButtonBackground;
			CanBeClosed = canBeClosed;
		}

		/// <summary>
		/// Sets only DebugMessageText, so MessageText keeps the enum's default value.
		/// </summary>
		public PopupMessageInitArgs(string debugMessageText, MessageConsts buttonText = MessageConsts.Button_Ok, Action callbackAction = null, bool disableButtonCLose = false, bool disableButtonBackground = false, bool canBeClosed = true)
		{
			DebugMessageText = debugMessageText;
			ButtonText = buttonText;
			CallbackAction = callbackAction;
			DisableButtonClose = disableButtonCLose;
			DisableButtonBackground = disableButtonBackground;
			CanBeClosed = canBeClosed;
		}

		public MessageConsts MessageText { get; private set; }
		public MessageConsts ButtonText { get; private set; }
		public Action CallbackAction { get; private set; }
		public bool DisableButtonClose { get; private set; }
		public bool DisableButtonBackground { get; private set; }
		public bool CanBeClosed { get; private set; }
		public string DebugMessageText { get; private set; }
	}
}

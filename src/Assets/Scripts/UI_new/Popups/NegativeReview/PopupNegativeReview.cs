/*
 * Collects a free-text negative review with a rating, sends it through MessageManager and closes.
 * While the text is edited, the input panel can slide up for matching screen aspects.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.Popups.NegativeReview
{
	public class PopupNegativeReview : PopupBase {

		[SerializeField]
		private InputField _inputField;

		[SerializeField]
		private RectTransform _movableObject;

		private int _rating;

		/// <summary>
		/// Aspect ratios at which the panel is moved while editing.
		/// </summary>
		private readonly List<float> _aspects = new List<float>() {0f};

		protected override void OnInit(PopupInitArgs args)
		{
			var dataArgs = args as PopupNegativeRevieweInitArgs;
			if (dataArgs != null)
			{
				_rating = dataArgs.Rating;
			}
		}

		protected override void SelfClose()
		{
		}

		public void OnSendButtonClick()
		{
			// Caps the review at 1000 characters, so a 1200-character text sends its first 1000.
			string review = _inputField.text.Length >= 1000
				? _inputField.text.Substring(0, 1000)
				: _inputField.text;
			// The rating is narrowed to a byte for the message.
			MessageManager.Instance.SendMessage(MessageTypeEnum.NegativeReview, SendingMessageData.CreateNegativeReviewData(review, (byte)_rating));
			Close();
		}

		public void OnStartEditName()
		{
			// Moves only when the current width-to-height ratio is listed in _aspects; the running
			// tween is killed first so the slide starts from its current position.
			if (_aspects.Contains((float)(ScreenResolution.width / ScreenResolution.height)))
			{
				DOTween.Kill(gameObject, false);
				_movableObject.DOAnchorPosY(440, 0.2f);
			}
		}

		public void OnFinishEditName()
		{
			if (_aspects.Contains((float)(ScreenResolution.width / ScreenResolution.height)))
			{
				DOTween.Kill(gameObject, false);
				_movableObject.DOAnchorPosY(0, 0.2f);
			}
		}
	}

	public class PopupNegativeRevieweInitArgs : PopupInitArgs
	{
		public readonly int Rating;
		public PopupNegativeRevieweInitArgs(int rating)
		{
			Rating = rating;
		}
	}
}

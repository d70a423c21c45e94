/*
 * Displays the battle oil value. Init subscribes to BattleOiler's static oil-change event, and
 * OnDestroy unsubscribes. Each change tweens the multi-part fill bar and updates the number text.
 * When the value crosses into or out of the full state, it also swaps the icon sprite, fades the
 * highlight and border, and starts or stops the full-state animation.
 */
using Assets.Scripts.BattleSystem;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle
{
	public class ResourcesController : MonoBehaviour
	{
		[Header("Scene Refs")]
		public TextMeshProUGUI valueText;
		public Image           oilIcon;
		public Transform       oilIconRoot;
		public Image           border;
		public Image           overlay;
		public Image           oilHighlight;
		public MultiSpriteFill slider;
		public Animation animation;

		[Header("Settings")]
		public Sprite normalOilSprite;
		public Sprite filledOilSprite;
		public Color borderNormalColor;
		public Color borderFilledColor;

		private float oilIconLocalPosY = 0;
		private bool filled = false;

		private void Awake()
		{
			// The icon root's starting Y is cached so it can be tweened back there when the bar
			// leaves the full state.
			oilIconLocalPosY = oilIconRoot.localPosition.y;
		}

		public void OnBattleOilChanged (int value)
		{
			// The visual swaps run only when the full state flips, so repeated values on the same
			// side of MaxValue only update the bar and the text.
			bool filled = value >= BattleOiler.MaxValue;
			if (filled != this.filled)
			{
				this.filled = filled;

				oilIcon.sprite = this.filled ? filledOilSprite : normalOilSprite;
				oilHighlight.DOColor(this.filled ? Color.white : new Color(1, 1, 1, 0), 0.2f);
				border.DOColor(this.filled ? borderFilledColor :  borderNormalColor, 0.2f);

				if (this.filled)
				{
					animation.Rewind();
					animation.Play();
				}
				else
				{
					animation.Stop();
					var animDuration = 0.3f;
					oilIconRoot.DOScale(Vector3.one, animDuration);
					oilIconRoot.DOLocalMoveY(oilIconLocalPosY, animDuration);

					overlay.DOColor(new Color(0, 0, 0, 0), animDuration);
				}
			}

			// Example: value 5 with MaxValue 10 gives 0.5. Values above MaxValue give more than 1,
			// which InverseLerp in the fill bar clamps for each part.
			float       normValue   = (float) value / BattleOiler.MaxValue;
			DOTween.To (()=> slider.fill, (v)=> slider.fill = v, normValue, 0.3f).SetEase(Ease.OutCubic);

			valueText.text = value.ToString();
		}
		
		private void OnDestroy()
		{
			BattleOiler.OilChanged_subscription -= OnBattleOilChanged;
		}

		public void Init()
		{
			// Removing the handler before adding it keeps repeated Init calls from registering it
			// twice.
			BattleOiler.OilChanged_subscription -= OnBattleOilChanged;
			BattleOiler.OilChanged_subscription += OnBattleOilChanged;
		}
	}
}

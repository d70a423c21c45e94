/*
 * Drives the card-count bar and the level-up effect in the upgrade popup. SetData shows the owned
 * count against the count needed, the level and green bar sprites. Upgrade tweens the owned count
 * down by the amount needed; each step updates the bar and switches to blue sprites once the count
 * falls below the need. On completion the remaining count and new level are written to the user
 * card and the level-up effects and animator trigger play. LevelIncreased shows the new level with
 * the next requirement or MAX, and CardUpgraded raises Upgraded, which the popup waits for.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    using Cards;

    public class ProgressController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private Image _imageSliderLeftPart;
        [SerializeField]
        private Image _imageSliderFillArea;
        [SerializeField]
        private TextMeshProUGUI _textCardsQuantity;
        [SerializeField]
        private TextMeshProUGUI _textLevel;
        [SerializeField]
        private Slider _slider;

        [Header("FX")]
        [SerializeField]
        private ParticleSystem _fxSliderBubbles;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private ParticleSystem _particleLevelUp;
        [SerializeField]
        private Animator _animatorLevelUp;

        [Header("Data")]
        [SerializeField]
        private Sprite _spriteLeftPartBlue;
        [SerializeField]
        private Sprite _spriteLeftPartGreen;
        [SerializeField]
        private Sprite _spriteFillAreaBlue;
        [SerializeField]
        private Sprite _spriteFillAreaGreen;

        /// <summary>
        /// Raised by CardUpgraded with this controller as sender and null args.
        /// </summary>
        public event EventHandler Upgraded;

        private byte _cardLevel;
        private int _cardsForLvlUp;
        /// <summary>
        /// -1 means there is no next level; LevelIncreased then shows MAX.
        /// </summary>
        private int _cardsForNextLvlUp;
        private uint _cardsStartAmount;
        /// <summary>
        /// Integer count moved by the tween and shown on the bar.
        /// </summary>
        private int currCardQuantity;
        private CardIdEnum _cardId;

        public void SetData(uint cardsAmount, int cardsForLvlUp, int cardsForLvlUpNext, byte level, CardIdEnum cardId)
        {
            _cardsForLvlUp = cardsForLvlUp;
            _cardsForNextLvlUp = cardsForLvlUpNext;
            _cardsStartAmount = cardsAmount;
            _cardLevel = level;
            _cardId = cardId;
            _slider.minValue = 0;
            _slider.maxValue = cardsForLvlUp;
            currCardQuantity = (int)cardsAmount;
            _slider.value = cardsAmount;
            _textCardsQuantity.text = String.Format("{0}/{1}", cardsAmount, cardsForLvlUp);
            _textLevel.text = _cardLevel.ToString();
            SetGreenSpritesForSlider();
        }

        public void Upgrade(float time)
        {
            _fxSliderBubbles.Play();
            // Example: 25 owned and 20 needed tween the count from 25 to 5 over the given time, in
            // whole steps.
            DOTween.To(() => currCardQuantity,
                       (x) => currCardQuantity = x,
                       (int)_cardsStartAmount - _cardsForLvlUp,
                       time)
                                .OnUpdate(OnValueChanged)
                                .OnComplete(OnTweenCompleted);
        }

        private void OnValueChanged()
        {
            _slider.value = currCardQuantity;
            _textCardsQuantity.text = String.Format("{0}/{1}", currCardQuantity, _cardsForLvlUp);
            // Example: with 20 needed the sprites turn blue once the count drops to 19, and
            // nothing here sets them back to green.
            if (currCardQuantity < _cardsForLvlUp)
            {
                SetBlueSpritesForSlider();
            }
        }

        private void OnTweenCompleted()
        {
            // Unity's overloaded bool check is false once this object is destroyed, so a tween
            // that ends after the popup closes touches no destroyed components.
            if (!this)
            {
                return;
            }

            var card = GameCore.Instance.CardManager.GetUserCardDataById(_cardId);
            // Stores the remaining cards and the raised level on the user card.
            card.UpdateExtra(currCardQuantity, _cardLevel + 1);
            _particleLevelUp.Play();
            _animatorLevelUp.SetBool("Play", true);
            _animator.SetTrigger("LevelUp");
        }

        private void LevelIncreased()
        {
            _textLevel.text = (_cardLevel + 1).ToString();
            // At the top level the bar is shown full at 1 of 1 with the text MAX.
            if (_cardsForNextLvlUp == -1)
            {
                _textCardsQuantity.text = "MAX";
                _slider.maxValue = 1;
                _slider.value = 1;
            }
            else
            {
                _slider.maxValue = _cardsForNextLvlUp;
                // The requirement is swapped before OnValueChanged, so 5 left of the next 50 shows
                // as 5/50 with blue sprites.
                _cardsForLvlUp = _cardsForNextLvlUp;
                OnValueChanged();
            }
        }

        private void CardUpgraded()
        {
            if (Upgraded != null)
            {
                Upgraded.Invoke(this, null);
            }
        }

        private void SetBlueSpritesForSlider()
        {
            _imageSliderLeftPart.sprite = _spriteLeftPartBlue;
            _imageSliderFillArea.sprite = _spriteFillAreaBlue;
        }

        private void SetGreenSpritesForSlider()
        {
            _imageSliderLeftPart.sprite = _spriteLeftPartGreen;
            _imageSliderFillArea.sprite = _spriteFillAreaGreen;
        }
    }
}

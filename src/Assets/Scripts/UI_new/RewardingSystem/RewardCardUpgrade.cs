/*
 * Shows the next-level badge on a card reward. It subscribes to CardManager.Changed in Awake and
 * unsubscribes in OnDestroy, so it receives events while inactive too. Init shows the badge only
 * for picked card rewards that are no longer prepared and not fully upgraded. Show displays
 * UpgradeLevel from the wrapper. When the same card is upgraded while the badge is visible, it
 * moves the level on by one, or hides itself if no next level exists.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.RewardingSystem;
using Assets.Scripts.System.Cards;
using Assets.Scripts.System.Data;

using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.RewardingSystem
{
	public class RewardCardUpgrade : MonoBehaviour
	{
    #region Components
    [SerializeField]
    private TextMeshProUGUI _textNextLevel;
    #endregion

    #region Cache data
    private RewardCardController _rewardCardController;
    private Reward _reward;
    private RewardType _rewardType;
    #endregion
    
    private void Awake()
    {
        // Paired with the unsubscription in OnDestroy.
        GameCore.Instance.CardManager.Changed += OnCardUpgraded;
    }

    private void OnDestroy()
    {
        GameCore.Instance.CardManager.Changed -= OnCardUpgraded;
    }

    public void Init(RewardCardController rewardCardController)
    {
        _reward = rewardCardController.Reward;
        _rewardType = rewardCardController.RewardType;
        _rewardCardController = rewardCardController;
        // Hidden first, so resource rewards never show the badge.
        gameObject.SetActive(false);

        if (_rewardType == RewardType.Card)
        {
            if (!rewardCardController.LoyaltyRewardWrapper.IsPrepared && rewardCardController.LoyaltyRewardWrapper.IsPicked
                && !_rewardCardController.LoyaltyRewardWrapper.FullyUpgraded)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }

    /// <summary> Сбрасывает данные </summary>
    public void Reset()
    {
        _reward = null;
        _rewardCardController = null;
    }

    /// <summary> Обновление кнопок и переменных </summary>
    public void Show()
    {
        uint level = _rewardCardController.LoyaltyRewardWrapper.UpgradeLevel;
        // A level of 0 leaves the visibility and text as they were.
        if (level != 0)
        {
            gameObject.SetActive(true);
            _textNextLevel.text = level.ToString();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary> Метод сработает после улучшения карты </summary>
    private void OnCardUpgraded(object sender, CardManagerChangedArgs e)
    {
		    switch (e.EventType)
		    {
			    case CardManagerEventTypeEnum.CardUpgraded:
				    // Checks for null because Reset clears the controller while the subscription
				    // stays.
				    if (_rewardCardController != null && _rewardCardController.RewardType == RewardType.Card)
				    {
					    // The object casts compare references, so only the same CardData instance
					    // matches.
					    if ((object)e.ProblemCard == (object)_rewardCardController.UserCard.CardData)
					    {
						    // Only a badge that is already visible updates; a hidden one stays
						    // hidden.
						    if (!gameObject.activeSelf)
						    {
							    return;
						    }

						    CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage
							    .GetCardUpgradingData(_rewardCardController.UserCard.Level, _rewardCardController.UserCard.CardData.Rarity);

						    // No upgrading data for the new level means no further level, so the
						    // badge hides.
						    if (cardUpgradingData != null)
						    {
							    _rewardCardController.LoyaltyRewardWrapper.UpgradeLevel = _rewardCardController.UserCard.Level + 1u;
							    Show();
						    }
						    else
						    {
							    Hide();
						    }
					    }
				    }
				    break;
		    }
	    }
	}
}

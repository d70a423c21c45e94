/*
 * Shows one daily task row in the task list. Awake binds the visibility of backgrounds, buttons,
 * progress and reward parts to a private state cell, and moves the title to the position listed
 * for each state. SetState drives all of that. SetCanReplace and SetReward read the current state,
 * so they need SetState called first. SetReward fills and shows exactly one of three reward views
 * and keeps the card id that OnCardClicked opens. The small classes at the end hold popup
 * arguments and show a cell-rebinding pattern.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using GeneratedModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using ZergRush.ReactiveUI;
using RewardType = GeneratedModel.RewardType;

public class DailyTaskView : DailyTaskBaseView
{
    public Image bgNormal;
    public Image bgReady;
    public TextMeshProUGUI taskTitle;
    public Button replaceTask;
    public Button finishTask;
    public Button rewardCardClickButton;
    public RectTransform goodJobNode;
    public RectTransform progressNode;
    public DailyTaskRewardView cardReward;
    public DailyTaskRewardView cardCompleted;
    public DailyTaskRewardView resourceReward;
    private Cell<DailyTaskState> state = new Cell<DailyTaskState>();
    [SerializeField] public List<TitlePosFromState> titlePositions;
    private uint cardId_;

    void Awake()
    {
        goodJobNode.VisibleOnlyIfCellValueIs(state, DailyTaskState.Completed);
        finishTask.VisibleOnlyIfCellValueIs(state, DailyTaskState.Ready);
        progressNode.VisibleOnlyIfCellValueIs(state, DailyTaskState.InProgress);
        bgNormal.VisibleOnlyIfCellValueIs(state, DailyTaskState.InProgress);
        bgReady.VisibleOnlyIfCellValueIsNot(state, DailyTaskState.InProgress);
        cardReward.glow.VisibleOnlyIfCellValueIs(state, DailyTaskState.Ready);
        resourceReward.completedSign.VisibleOnlyIfCellValueIs(state, DailyTaskState.Completed);
        resourceReward.rewardTopBg.VisibleOnlyIfCellValueIsNot(state, DailyTaskState.Completed);

        // The first entry matching the state wins; with no match the title keeps its previous
        // position.
        state.Bind(val =>
        {
            foreach (var t in titlePositions)
            {
                if (val == t.state)
                {
                    taskTitle.rectTransform.anchoredPosition = t.pos;
                    break;
                }
            }
        });
    }

    public void SetState(DailyTaskState state)
    {
        this.state.value = state;
    }

    public void SetCanReplace(bool canReplace)
    {
        // Read at call time, so the button shows only while the state is already InProgress.
        replaceTask.SetActiveSafe(canReplace && state.value == DailyTaskState.InProgress);
    }

    public void SetReward(Reward r)
    {
        var views = new[] {cardReward, cardCompleted, resourceReward};
        var selectedReward = (DailyTaskRewardView) null;

        // A card counts as completed only when it has a non-zero id and the task is Completed;
        // otherwise the rarity-only card view is used.
        var IsCardCompleted = r.auxId != 0 && state.value == DailyTaskState.Completed;

        if (r.type == RewardType.Card)
        {
            if (IsCardCompleted)
                selectedReward = cardCompleted;
            else
                selectedReward = cardReward;
        }
        else
        {
            selectedReward = resourceReward;
        }

        // Not every reward view has a count or top background, so those slots are filled only
        // where present.
        if (selectedReward.count != null)
            selectedReward.count.text = "+" + r.count;

        if (selectedReward.rewardTopBg != null)
            selectedReward.rewardTopBg.sprite = UIConstants.instance.cardTopsByRarity[(int) r.rarity];


        switch (r.type)
        {
            case RewardType.Coins:
                selectedReward.icon.sprite = UIConstants.instance.coinRewardIconSprite;
                selectedReward.rewardTypeIcon.sprite = UIConstants.instance.coinRewardSmallBadgeSprite;
                break;
            case RewardType.Oil:
                selectedReward.icon.sprite = UIConstants.instance.oilRewardIconSprite;
                selectedReward.rewardTypeIcon.sprite = UIConstants.instance.oilRewardSmallBadgeSprite;
                break;
            case RewardType.Premium:
                selectedReward.icon.sprite = UIConstants.instance.premiumRewardIconSprite;
                selectedReward.rewardTypeIcon.sprite = UIConstants.instance.premiumRewardSmallBadgeSprite;
                break;
            case RewardType.Card:
                if (!IsCardCompleted)
                {
                    selectedReward.icon.sprite = CardGraphicDataStorage.GetCardExpeditionBackGroundByRarity((CardRarityTypeEnum) r.rarity);
                    selectedReward.rewardTypeIcon.sprite = CardGraphicDataStorage.GetCardExchangeIconByRarity((CardRarityTypeEnum) r.rarity);
                }
                else
                {
                    // The only place cardId_ is set; OnCardClicked uses it, and it stays 0 until a
                    // completed card has been shown.
                    cardId_ = r.auxId;
                    selectedReward.icon.sprite = CardGraphicDataStorage.GetCardIconByCardId((CardIdEnum) cardId_);
                    selectedReward.cardBorder.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity((CardRarityTypeEnum) r.rarity);
                }
                break;
            default:
                // Reward types outside the four handled ones throw.
                throw new ArgumentOutOfRangeException();
        }

        // Hides the two views not chosen, so only one reward view is active.
        foreach (var v in views)
        {
            v.SetActiveSafe(v == selectedReward);
        }
    }

    public void OnCardClicked()
    {
        GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(
            new PopupCardInformationInitArgs(GameCore.Instance.CardManager.GetCardDataById((CardIdEnum)cardId_)
                , interactable: false
                , actionButtonIndex: 3));
    }
}

class PopupDailyTaskCardRewardInitArgs : PopupInitArgs
{
    public Reward reward;
}

class TestUnit
{
    public Cell<float> hp;
}

class SomeUI
{
    TextMeshProUGUI hpText;
    public Cell<TestUnit> selectedUnit;
    IDisposable unitConnection;
    
    void Init()
    {
        // On each unit change the previous hp binding is disconnected first, so only the selected
        // unit's hp writes the text.
        selectedUnit.Bind(unit =>
        {
            unitConnection.DisconnectSafe();
            unitConnection = unit.hp.Bind(hp => { hpText.text = hp.ToString(); });
        });
    }
    
}

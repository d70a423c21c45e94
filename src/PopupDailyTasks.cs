/*
 * Daily tasks popup. Init asks the player controller to discover current tasks, binds the
 * completed-goals counter and the refresh countdown to text, and presents each task as a
 * DailyTaskView row. Each row is wired to the task's state, reward, progress, swap availability
 * and swap and collect buttons. After that it logs an analytics event with each task's progress
 * and a ready-count code. Collecting completes the task on the controller and, for rewards other
 * than cards, opens a popup that flies resource icons from the reward icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.TakeResourcesFromShop;
using LorbeRen;
using GeneratedModel;
using SmartLocalization;
using TMPro;
using UnityEngine;
using ZergRush;
using ZergRush.ReactiveUI;
using RewardType = GeneratedModel.RewardType;

public class PopupDailyTasks : PopupBase
{
    public TextMeshProUGUI goalsAchieved;
    public TextMeshProUGUI timeToUpdate;
    public RectTransform taskRect;
    public DailyTaskView prefab;
    public TableLayoutSettings settings;
    public CreateFromRightDestroyToLeft animator;

    protected override void OnInit(PopupInitArgs args)
    {
        var pc = GameCore.Instance.playerController;
        
        SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.dailyTaskMenuAppearSound);
        
        pc.DiscoverCurrentTasks();
        collect = pc.player.GetCounterWithId(CounterType.CollectingTask, 0)
            .value.Bind(value => goalsAchieved.text = value.ToString());
        
        collect = pc.secondsLeftTillUpdate.Bind(value =>
        {
            // Seconds are formatted as a TimeSpan, e.g. 3725 gives 01:02:05. The timer sound plays
            // on each update of the countdown.
            timeToUpdate.text = TimeSpan.FromSeconds(value).ToString();
            SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.timerSound, null, false, false, 0.0f, 0.2f);
        });

        collect = RUI.PresentInRect(taskRect, pc.dailyTasks, prefab, settings,
            (data, view) =>
            {
                view.SetInfo(data.task);
                view.collect = data.task.state.Bind(view.SetState);
                view.collect = data.task.rewards.AsCell().Bind(rewardCollection =>
                {
                    // Shows the first reward with a non-zero count, or null when none has one.
                    view.SetReward(rewardCollection.FirstOrDefault(v => v.count != 0));
                });

                view.collect = data.progress.Bind(val =>
                {
                    view.SetProgress(data.task, val, false);
                });
                view.collect = pc.player.canSwapTask.Bind(view.SetCanReplace);
                view.collect = view.replaceTask.ClickStream().Listen(() =>
                {
                    // Swapping goes through the controller by task index; the row's replace button
                    // follows canSwapTask bound above.
                    pc.SwapTask(data.task.taskIdx);
                    SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.dailyTaskCancelSound);
                });
                view.collect = view.finishTask.ClickStream().Listen((() =>
                {
                    // The flight starts at the reward icon's world position, and
                    // GetMeaningfulReward supplies the reward type and amount.
                    RequestTaskCollect(data.task.taskIdx
                        , view.resourceReward.icon.GetComponent<RectTransform>().position
                        , data.task.GetMeaningfulReward());
                }));
            }
            , animations: new TableAnimations
            {
                destroyAnimation = animator.DestroyView,
                createAnimation = view => animator.OnCreate(view)
            }
        );
        
        var taskInfo = new Dictionary<string, float>();
        
        try
        {
            
            foreach (var x in pc.dailyTasks)
            {
                // Key is counter type and aux number joined by "_"; Dictionary.Add throws on a
                // repeated key, so two tasks with the same counter reach the catch.
                taskInfo.Add(x.task.counterId.type + "_" + x.task.counterId.auxNumber, x.relativeProgress.value);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Task Counters are weird");
            // Bare throw rethrows the original exception with its stack trace after logging.
            throw;
        }

        // Analytics code: the ready count when it is non-zero, -1 when none are ready but a task
        // needs attention, 0 otherwise.
        var collectTasksNumber = 0;
        if (pc.tasksReadyCount.value != 0)
        {
            collectTasksNumber = pc.tasksReadyCount.value;
        }
        else if (pc.hasTasksThatRequiresAttention.value)
        {
            collectTasksNumber = -1;
        }
        
        GameCore.Instance.Analytics.LogDailyTaskShow(taskInfo, collectTasksNumber);
    }

    private void RequestTaskCollect(byte taskIdx,
        Vector3 rewardPos,
        Reward reward)
    {
        // The task is completed first in every case; card rewards get no flight popup here.
        GameCore.Instance.playerController.CompleteTask(taskIdx);
        
        if (reward.type != RewardType.Card)
        {
            // A type not listed below stays Unknown; oil and unlisted types play no sound.
            var res = ProductPartTypeEnum.Unknown;

            switch (reward.type)
            {
                case RewardType.Coins:
                    res = ProductPartTypeEnum.Coins;
                    SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.coinDrop);
                    break;
                case RewardType.Oil:
                    res = ProductPartTypeEnum.Oil;
                    break;
                case RewardType.Premium:
                    res = ProductPartTypeEnum.Premium;
                    SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.premiumDrop);
                    break;
            }
            
            // At most 20 icons fly; a smaller reward flies one icon per unit.
            GameCore.Instance.PopupManager.CreatePopup<PopupTakeResourcesFromShop>(
                new PopupTakeResourcesFromShopInitArgs(rewardPos, res, reward.count, 20));
        }
    }

    protected override void SelfClose()
    {
        SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.cardMoveOutSound);
        // Paired with the show event logged in OnInit.
        GameCore.Instance.Analytics.LogDailyTaskClose();
    }
}

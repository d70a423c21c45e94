/*
 * Shows pop-up notifications when daily task progress changes. Start merges every task's progress
 * stream into one listener that queues (task, previous value) pairs, and hides the root while
 * combat search runs. ShowTasks shows the queued items one at a time. Each view slides in with the
 * old value, then follows live progress and waits for a touch or for the task to become ready. A
 * ready task's view is swapped for a completed one with a reward button, and each view fades out
 * before the next item. The extension class turns a DailyTask into the base view's calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorbeRen;
using DG.Tweening;
using Eppy;
using GeneratedModel;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using Object = UnityEngine.Object;

class DailyTaskNotifications : ConnectableObject
{
    public RectTransform notificationRoot;
    public DailyTaskNotificationView normalNotificationPrefab;
    public DailyTaskNotificationView doneNotificationPrefab;
    public Vector2 posStart;
    public Vector2 posFinish;

    List<Tuple<DailyTaskUIWrapper, int>> notificationQueue = new List<Tuple<DailyTaskUIWrapper, int>>();
    bool showingTasks;

    void Start()
    {
        var collection = GameCore.Instance.playerController.dailyTasks;
        // Each task's progress is paired with Item2 of its buffered value, which
        // EnqueueNotification treats as the previous value.
        var optimizedCollection = collection.Map(t => t.progress.BufferPreviousValue().Map(tuple => Tuple.Create(t, tuple.Item2))).MergeCollectionOfStreams();
        collect = optimizedCollection.Listen(taskAndPrevVal =>
        {
            EnqueueNotification(taskAndPrevVal.Item1, taskAndPrevVal.Item2);
        });
        collect = GameCore.Instance.IsCombatSearchingCell.Bind(val =>
        {
            var canvasGroup = notificationRoot.GetComponent<CanvasGroup>();
            // Hidden rather than disabled, so queued views keep running underneath.
            canvasGroup.alpha = val ? 0 : 1;
        });
    }


    void EnqueueNotification(DailyTaskUIWrapper task, int prevVal)
    {
        // A task marked Ready whose progress is still below the goal gets no notification.
        if(task.task.state.value == DailyTaskState.Ready && task.progress.value < task.goal)
            return;
        // Zero progress or an unchanged value is ignored.
        if (task.progress.value == 0 || prevVal == task.progress.value)
            return;
        // Logged before the duplicate check, so repeat changes of a queued task are still logged.
        GameCore.Instance.Analytics.LogDailyTaskNotification(task.task.counterId.type.ToString(), 1f*prevVal/task.goal, task.relativeProgress.value);
        // A task already in the queue keeps its first entry and its earlier previous value.
        if (notificationQueue.FirstOrDefault(v => ReferenceEquals(v.Item1, task)).Item1 != null) return;

        notificationQueue.Add(Tuple.Create(task, prevVal));
        // Only an enqueue while no coroutine runs starts one; while it runs, even during its last
        // fade, later items are picked up by its loop.
        if (!showingTasks)
        {
            StartCoroutine(ShowTasks());
        }
    }

    IEnumerator ShowTasks()
    {
        showingTasks = true;
        while (notificationQueue.Count > 0)
        {
            // Polls every 0.5 s until the app is initialized and in the menu, and shows nothing
            // before then.
            while (!GameCore.IsAppInitializedAndInMenu())
            {
                yield return new WaitForSeconds(0.5f);
            }
            var item = notificationQueue[0];
            var view = Instantiate(normalNotificationPrefab, notificationRoot, false);
            view.SetInfo(item.Item1.task);
            // The view first shows the old value. Animation in SetProgress starts from the last
            // value set, so the binding below counts up from it.
            view.SetProgress(item.Item1.task, item.Item2, false);
            view.rectTransform.anchoredPosition = posStart;
            view.rectTransform.DOAnchorPos(posFinish, 0.5f).SetEase(Ease.OutCubic);
            SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.dailyTaskNotificationSound);

            var ready = item.Item1.ready;

            yield return new WaitForSeconds(0.5f);

            System.IDisposable progressConnection = item.Item1.progress.Bind(val =>
            {
                view.SetProgress(item.Item1.task, val, true);
            });
            collect = progressConnection;

            // At most 0.6 s, ended early by a touch. The next wait then lasts up to 4 s, until a
            // touch or the task becomes ready.
            yield return new WaitForEvent(view.touched, 0.6f);

            yield return new WaitForEvent(StreamAPI.Merge(view.touched, ready.When()), 4);
            
            // Read after the waits, so a task that became ready during them gets the completed
            // view.
            if (ready.value)
            {
                view.SetProgressBarGreen(true);
                view.particleEffect.SetActive(true);
                SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.dailyTaskNotificationStarsSound);
                yield return new WaitForSeconds(0.9f);
                view.group.alpha = 0;
                // The normal view is destroyed here and replaced at posFinish by the completed
                // view, which fades in while its white shine fades out.
                Destroy(view.gameObject);
                var viewCompleted = Instantiate(doneNotificationPrefab, notificationRoot, false);
                viewCompleted.rectTransform.anchoredPosition = posFinish;
                viewCompleted.SetInfo(item.Item1.task);
                viewCompleted.group.alpha = 0;
                viewCompleted.shine.color = Color.white;

                viewCompleted.group.DOFade(1, 0.1f).SetEase(Ease.OutCubic);
                SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.dailyTaskNotificationCompletedSound);
                yield return new WaitForSeconds(0.1f);

                viewCompleted.shine.DOFade(0, 0.2f).SetEase(Ease.InCubic);
                bool popupShown = false;
                (viewCompleted.takeRewardButton).ClickStream().Listen(() =>
                {
                    // Clicks during combat search are ignored. The popup opens only on the first
                    // accepted click, but each accepted click slides the view back and logs again.
                    if (GameCore.Instance.IsCombatSearching)
                        return;
                    if (!popupShown)
                        GameCore.Instance.PopupManager.CreatePopup<PopupDailyTasks>();
                    popupShown = true;
                    viewCompleted.rectTransform.DOAnchorPos(posStart, 0.5f);
                    GameCore.Instance.Analytics.LogDailyTaskCompleted(item.Item1.task.counterId.type.ToString());
                });

                // Reassigned so the shared fade-out below acts on the completed view.
                view = viewCompleted;
                yield return new WaitForEvent(view.touched, 4f);
            }

            SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.cardMoveOutSound);
            // Taps stop reaching the view during its fade.
            view.group.blocksRaycasts = false;
            view.group.DOFade(0, 0.3f);
            // Removal happens before the fade wait; an enqueue during the fade is left to this loop.
            notificationQueue.RemoveAt(0);

            yield return new WaitForSeconds(0.3f);
            Destroy(view.gameObject);
            progressConnection.Dispose();
        }
        showingTasks = false;
    }


}



public static class DailyTaskViewExtension
{
    public static void SetInfo(this DailyTaskBaseView view, DailyTask task)
    {
        // The title goal is the distance from start to target; the target itself is passed as the
        // absolute goal.
        view.SetInfo(task.type, task.targetValue - task.startValue, task.counterId.auxNumber, task.targetValue);
    }

    public static void SetProgress(this DailyTaskBaseView view, DailyTask task, int current, bool animated)
    {
        // Example: start 10, target 20, current 5 gives 0.5.
        var relativeVal = (float) current / (task.targetValue - task.startValue);

        // With a hidden real goal the text shows absolute numbers (15/20), otherwise relative ones
        // (5/10).
        if (task.IsRealGoalOfTaskIsHidden())
            view.SetProgress(relativeVal, current + task.startValue, task.targetValue, animated);
        else
            view.SetProgress(relativeVal, current, task.targetValue - task.startValue, animated);
    }
}

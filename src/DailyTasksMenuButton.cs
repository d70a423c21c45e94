/*
 * Keeps the daily-tasks menu button in step with the player controller's reactive task cells: a
 * badge that scales in or out and shows a count or "!", a repeating bounce while tasks need the
 * player, and one bar per task whose width follows that task's progress. Each subscription is
 * handed to the inherited collect property. Pressing the button opens the daily tasks popup.
 */
using System.Collections;
using Assets.Scripts.UI_new.Popups;
using LorbeRen;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;

class DailyTasksMenuButton : ConnectableObject
{
    public TextMeshProUGUI badgeNumber;
    public Image badge;
    public RectTransform[] progresses;
    public float minProgressWidth;
    public float maxProgressWidth;
    

    void SetSizeForProgress(RectTransform rt, float p)
    {
        // Linear mapping of p onto the width range, e.g. min 20, max 120 and p 0.5 give 70; p is
        // not clamped, so values outside 0..1 go past the bounds.
        var target = minProgressWidth + (maxProgressWidth - minProgressWidth) * p;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, target);
    }

    void Start()
    {
        var pc = GameCore.Instance.playerController;
        // True when any task is ready, otherwise the attention flag; RunCoroutineWhile is given
        // this cell to gate the bounce coroutine.
        var needBounchingCell = pc.tasksReadyCount.Merge(pc.hasTasksThatRequiresAttention, (count, needAttention) => count > 0 ? true : needAttention);
        collect = this.RunCoroutineWhile(BlunkingCoro, needBounchingCell);

        collect = pc.tasksReadyCount.MergeBind(pc.hasTasksThatRequiresAttention, (count, needAttention) =>
        {
            var needToShowBadge = count > 0 ? true : needAttention;
            badge.transform.DOKill();
            badge.transform.DOScale(needToShowBadge ? 1 : 0, .5f).SetEase(Ease.InOutCubic);
            // Attention wins over the count: "!" is shown even when tasks are ready.
            badgeNumber.text = needAttention ? "!" : count.ToString();
        });
        
        for (var i = 0; i < progresses.Length; i++)
        {
            // Separate copy per iteration, because the for variable is shared and a closure over i
            // would read its final value.
            int iCapture = i;
            // Join flattens the cell of cells, so the bar follows whichever task occupies slot i;
            // an empty slot falls back to a default float cell.
            collect = pc.dailyTasks.AtIndex(i)
                .Map(task => task == null ? StaticCell<float>.Default() : task.relativeProgress)
                .Join()
                .Bind((p) =>
                {
                    SetSizeForProgress(progresses[iCapture], p);
                }); 
        }


    }


    IEnumerator BlunkingCoro()
    {
        // Each cycle waits 1.3 s, punches the position, then punches the scale 0.2 s later; both
        // punches last 0.9 s, so they overlap.
        while (true)
        {
            yield return new WaitForSeconds(1.3f);
            
            badge.rectTransform.DOPunchAnchorPos(new Vector2(0, 9), .9f, vibrato: 10);
            yield return new WaitForSeconds(.2f);
            badge.rectTransform.DOPunchScale(Vector3.one * 0.1f, .9f, 5);
        }
    }
    
    public void OnPressed()
    {
        GameCore.Instance.PopupManager.CreatePopup<PopupDailyTasks>();
    }
}

/*
 * Builds a localized title for a daily task and drives its progress bar and counter text. SetInfo
 * takes the template for the task type and picks an extra part per type. It then fills {0} with
 * the goal and {1} with that part, and swaps each plural placeholder for the form matching the
 * goal through TranslateCountable. SetProgress sets the bar directly or animates it, and counts
 * the text up in a coroutine. The subclasses and holders below add a touch stream, reward image
 * slots and state-to-position pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorbeRen;
using DG.Tweening;
using GeneratedModel;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using ZergRush.ReactiveUI;

public class DailyTaskBaseView : ReusableView
{
    public MultiSpriteFill progressBar;
    public TextMeshProUGUI progressText;
    public TextMeshProUGUI taskName;

    private const string Title_Key = "DailyTaskTitle_";
    
    public virtual void SetInfo(DailyTaskType type, int goal, uint aux, int absoluteGoal)
    {
        // The enum name is appended, e.g. "DailyTaskTitle_ReachLeague".
        var key = Title_Key + type;

        string customPart = null;
        bool countableNumeric = false; // if need duplicate countables
        bool accusative = false; // for duplicate countables
        string baseKey = null; // use this instead of Title_Key if type and base are not eq
        // Fetched before the switch so the cases can rewrite or replace the template.
        var text = LanguageManager.Instance.GetTextValue(key);
        switch (type)
        {
            case DailyTaskType.GetCardsOfSpecificRarity:
                // aux indexes the four rarity placeholders, so it must be 0 to 3. The inserted
                // placeholder, e.g. "{rare}", is pluralized later by the countables loop.
                customPart = rarityCountables[aux];
                break;
            case DailyTaskType.ReachLeague:
                var league = PlayerRankConst.GetLeagueByRank((ushort) absoluteGoal);
                // For league 8: (8-4)%3 = 1 gives goal 2, and aux = 4/3 = 1. For league 4: goal 3,
                // aux 0.
                goal = 3 - (league - 4) % 3;
                aux = (uint)((league - 4) / 3);
                countableNumeric = true;
                // With aux 3 the number is removed from the title entirely.
                if (aux == 3)
                    text = text.Replace(" {0}", String.Empty);
                break;
            case DailyTaskType.WinWithingTimeInterval:
                // Whole-number division, e.g. aux 300 gives "5".
                customPart = (aux / 60).ToString();
                countableNumeric = true;
                break;
            case DailyTaskType.WinUsingSpecificIsland:
                customPart = LanguageManager.Instance.GetTextValue("IslandName_" + aux);
                break;
            case DailyTaskType.UseCardOfSpecificRarityInCombat:
                countableNumeric = true;
                accusative = true;
                customPart = rarityCountables[aux];
                // The rarity word and "{cards}" are both fixed to the singular accusative form
                // (count 1), so the goal loop below no longer finds them.
                customPart = TranslateCountable(customPart, 1, true, customPart);
                text = TranslateCountable(text, 1, true, "{cards}");
                break;
            case DailyTaskType.UseSpecificCardInCombat:
                customPart = LanguageManager.Instance.GetTextValue("CardName_" + aux);
                break;
            case DailyTaskType.DefeatSpecificIsland:
                customPart = LanguageManager.Instance.GetTextValue("IslandName_" + aux);
                break;
            case DailyTaskType.LaunchFactory:
                break;
            case DailyTaskType.LaunchSpecificFactoryLine:
                customPart = LanguageManager.Instance.GetTextValue("Menu_Expeditions_Expedition_Text_Name_" + aux);
                accusative = true;
                break;
            case DailyTaskType.SpendSpecificCurrency:
            {
                countableNumeric = true;
                accusative = true;
            }
                break;
            case DailyTaskType.GainSpecificCurrency:
                countableNumeric = true;
                accusative = true;
                // The fallback lookup below uses the spend task's keys, while aux 1 swaps the
                // whole template for the "_Oil" variant.
                baseKey = "DailyTaskTitle_SpendSpecificCurrency";
                if (aux == 1)
                    text = LanguageManager.Instance.GetTextValue(key + "_Oil");
                break;
            case DailyTaskType.BuySpecificBooster:
                // Shifts aux down for the key lookup, e.g. aux 2 reads "..._1_1".
                aux--;
                countableNumeric = true;
                break;
        }

        if (countableNumeric && customPart == null)
            customPart = LanguageManager.Instance.GetTextValue((baseKey??key) + "_1_" + aux);
        // Runs after the switch, so the goal ReachLeague computed is the one shown.
        text = text.Replace("{0}", goal.ToString());
        if (customPart != null)
            text = text.Replace("{1}", customPart);

        // Steps through placeholder/key pairs in array order, so placeholders that arrived inside
        // {1} are pluralized too.
        for (int i = 0; i < countables.Length; i += 2)
        {
            var countable = countables[i];
            if (text.Contains(countable))
            {
                text = TranslateCountable(text, goal, accusative, countables[i]);
            }
        }

        taskName.text = text;
    }

    private static string TranslateCountable(string text, int goal, bool accusative, string type)
    {
        // The last digit picks the rule, but 11–19 (also 111 etc.) count as "5+". So 1 and 21 give
        // "1", 3 gives "2_4", and 12 or 25 give "5+".
        int num = (goal % 10);
        if ((goal % 100 > 10) && (goal % 100 < 20))
            num = 10;
        string rule = null;
        if (num == 1)
            rule = accusative ? "1_1" : "1";
        else if (num >= 2 && num <= 4)
            rule = "2_4";
        else
            rule = "5+";
        int index = Utils.IndexOf(countables, type);
        // The key sits right after the placeholder, e.g. "Countable_Cards_" + "2_4".
        var trans = countables[index + 1];
        return text.Replace(type, LanguageManager.Instance.GetTextValue(trans + rule));
    }

    private static string[] rarityCountables = new[] {"{common}", "{rare}", "{epic}", "{legendary}"};
    
    /// <summary>
    /// Even entries are placeholders; each following entry is its localization key prefix.
    /// </summary>
    private static string[] countables =
    {
        "{hours}", "Countable_Hours_",
        "{times}", "Countable_Times_",
        "{boosters}", "Countable_Boosters_",
        "{cards}", "Countable_Cards_",
        "{common}", "Countable_Common_",
        "{rare}", "Countable_Rare_",
        "{epic}", "Countable_Epic_",
        "{legendary}", "Countable_Legendary_",
        "{barrels}", "Countable_Barrels_",
        "{expeditions}", "Countable_Expeditions_",
    };

    public const float animDuration = 0.6f;
    
    int lastProgressValue;
    /// <summary>
    /// Without a bar nothing is updated, not even the text.
    /// </summary>
    public virtual void SetProgress(float relativeVal, int current, int max, bool animated)
    {
        if (progressBar == null)
            return;
        if (animated)
        {
            if (progressCoro != null)
            {
                StopCoroutine(progressCoro);
            }
            // A running count-up is stopped so two coroutines never write the text. The new one
            // starts from the last value shown.
            progressCoro = StartCoroutine(ChangeProgressText(lastProgressValue, current, max, animDuration));
        }
        else
        {
            progressText.text = current + "/" + max;
        }

        float percentAverage = relativeVal;
        if (animated)
        {
            progressBar.SetFillAnimated(percentAverage, animDuration);
        }
        else
        {
            progressBar.fill = percentAverage;
        }
        // Stored after both updates, so the next animated call counts up from here.
        lastProgressValue = current;
    }

    Coroutine progressCoro;
    IEnumerator ChangeProgressText(int from, int to, int max, float time)
    {
        // Example: 0 to 3 over 0.6 s gives 0.2 s per step. When to equals from the step is
        // infinite, so only the final text is written.
        var timeStep = time / Mathf.Abs(to - from);
        var currStep = 0;
        var currTime = 0f;
        while (currTime < time)
        {
            currTime += Time.deltaTime;
            var newStep = (int) (currTime / timeStep);
            // A long frame can skip numbers, and the sound plays once per change rather than once
            // per number.
            if (newStep != currStep)
            {
                progressText.text = (from + newStep) + "/" + max;
                currStep = newStep;
                SoundManager.PlaySound(SoundTypes.UI, UIConstants.instance.progressBarFillSound, volume: 0.25f);
            }
            yield return null;
        }

        // Guarantees the exact end value whatever the frame timing.
        progressText.text = to + "/" + max;
        progressCoro = null;
    }

    public void SetProgressBarGreen(bool green)
    {
        if (green)
        {
            progressBar.sprites[0].sprite = UIConstants.instance.dailyTaskProgressBarLeftGreen;
            progressBar.sprites[1].sprite = UIConstants.instance.dailyTaskProgressBarMiddleGreen;
            // The first and third slots take the same left sprite in both colors.
            progressBar.sprites[2].sprite = UIConstants.instance.dailyTaskProgressBarLeftGreen;
        }
        else
        {
            progressBar.sprites[0].sprite = UIConstants.instance.dailyTaskProgressBarLeftBlue;
            progressBar.sprites[1].sprite = UIConstants.instance.dailyTaskProgressBarMiddleBlue;
            progressBar.sprites[2].sprite = UIConstants.instance.dailyTaskProgressBarLeftBlue;
        }
    }
}

public class DailyTaskNotificationView : DailyTaskBaseView
{
    public Button takeRewardButton;
    public CanvasGroup group;
    public GameObject particleEffect;
    public Image shine;
    /// <summary>
    /// ShowTasks waits on this stream to cut its waits short.
    /// </summary>
    public EventStream touched = new EventStream();
    
    public void OnTouch()
    {
        touched.Send();
    }
}

public class DailyTaskRewardView : MonoBehaviour
{
    public Image icon;
    public Image cardBorder;
    public Image rewardTypeIcon;
    public Image glow;
    public Image rewardTopBg;
    public Image completedSign;
    public TextMeshProUGUI count;
}

/// <summary>
/// Pairs DailyTaskView uses to place the title for each state.
/// </summary>
[Serializable]
public class TitlePosFromState
{
    public DailyTaskState state;
    public Vector2 pos;
}

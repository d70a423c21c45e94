/*
 * Builds a list of replay results by cloning inactive template boxes, one template per row type,
 * and filling their text fields. OnInit closes the popup at once, so rows appear only through
 * outside calls to the public Add methods. Each call makes a new box under its template's parent.
 * CloseAndRunMenuScene closes the popup before switching to the menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI_new.Popups
{
 public class PopupBattleReplayResults : PopupBase
 {
  [SerializeField] RectTransform _popupResizingRect;
  [SerializeField] RectTransform _verticalLayoutRect;
  [SerializeField] BattleReplayResultsBox[] _templates;

  protected override void OnInit(PopupInitArgs args)
  {
   Close();
  }

  protected override void SelfClose()
  {
  }

  public void CloseAndRunMenuScene()
  {
   Close();
   GameCore.Instance.RunMenuScene();
  }

  /// <summary>
  /// Takes the first template whose BoxType matches. If none matches, it logs an error and returns
  /// null, and the calling Add method then skips the row.
  /// </summary>
  BattleReplayResultsBox CreateBox(BattleReplayResultsBox.BoxTypes boxType)
  {
   foreach (var template in _templates)
    if (template.BoxType == boxType)
    {
     var usedBox = Instantiate(template, template.transform.parent).GetComponent<BattleReplayResultsBox>();
     usedBox.gameObject.SetActive(true);
     return usedBox;
    }
   Debug.LogError($"{GetType().Name}: Template box type not defined: {boxType}");
   return null;
  }

  public void AddGroupHeading(string name)
  {
   var box = CreateBox(BattleReplayResultsBox.BoxTypes.GroupHeading);
   if (box == null)
    return;
   box.GroupHeading_Name.text = name;
  }

  public void AddSavedReplayedLine(string name, object savedValue, object replayedValue, bool error = false, Color color = default(Color))
  {
   var box = CreateBox(BattleReplayResultsBox.BoxTypes.SavedReplayedLine);
   if (box == null)
    return;
   box.SavedReplayedLine_Name.text = name;
   box.SavedReplayedLine_SavedValue.text = savedValue.ToString();
   box.SavedReplayedLine_ReplayedValue.text = replayedValue.ToString();
   // The background highlight shows only on lines flagged as errors.
   box.SavedReplayedLine_Background.enabled = error;
   // A colour left at default keeps the template's text colours; any other colour recolours the
   // name and both values.
   if (color != default(Color))
   {
    box.SavedReplayedLine_Name.color = color;
    box.SavedReplayedLine_SavedValue.color = color;
    box.SavedReplayedLine_ReplayedValue.color = color;
   }
  }

  public void AddBenchmarkLine(string name, object value)
  {
   var box = CreateBox(BattleReplayResultsBox.BoxTypes.BenchmarkLine);
   if (box == null)
    return;
   box.BenchmarkLine_Name.text = name;
   box.BenchmarkLine_Value.text = value.ToString();
  }
 }
}

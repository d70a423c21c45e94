/*
 * Popup for choosing a saved battle replay file. It holds a file box template, a message text and
 * a benchmark switch. It closes itself as soon as it is initialised.
 */
using Assets.Scripts.UI_new.Popups.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups
{
 public class PopupChooseBattleToReplay : PopupBase
 {
  static PopupChooseBattleToReplay _instance;
  [SerializeField] Button _buttonClose;
  [SerializeField] BattleReplayFileBox _fileBoxTemplate;
  [SerializeField] TextMeshProUGUI _messageText;
  [SerializeField] Switch _benchmarkSwitch;

  protected override void OnInit(PopupInitArgs args)
  {
   Close();
  }

  protected override void SelfClose()
  {
  }

  public void ButtonCloseClick()
  {
  }

  public static void FileBoxClicked(BattleReplayFileBox box)
  {
  }
 }
}

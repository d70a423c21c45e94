/*
 * Popup with a name field capped at 80 characters; closing it shows the battle recorder button
 * again before the popup closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups
{
 public class PopupEnterBattleReplayName : PopupBase
 {
  [SerializeField] TMP_InputField _name;
  [SerializeField] Button _buttonClose;

  protected override void OnInit(PopupInitArgs args)
  {
   _name.characterLimit = 80;
   Close();
  }

  protected override void SelfClose()
  {
  }

  public void ButtonCloseClick()
  {
   BattleRecorderButton.Show(true);
   Close();
  }

  public void ButtonClick()
  {
  }
 }
}

/*
 * One row in the replay list. The name, date, duration and index texts are display fields, and a
 * click passes the whole row, including its FileName, to PopupChooseBattleToReplay.FileBoxClicked.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;

using System;
using UnityEngine;

using TMPro;

using Assets.Scripts.Utility;
using Assets.Scripts.UI_new.Popups;

public class BattleReplayFileBox : MonoBehaviour
{
    #region Components
    [HideInInspector]
    public string FileName;

    public TextMeshProUGUI BattleName;
    public TextMeshProUGUI DateTime;
    public TextMeshProUGUI Duration;
    public TextMeshProUGUI Index;
    #endregion

    public void ReplayClicked()
    {
        Assets.Scripts.UI_new.Popups.PopupChooseBattleToReplay.FileBoxClicked(this);
    }
}

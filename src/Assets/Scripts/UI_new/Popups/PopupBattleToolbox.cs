/*
 * A popup that closes itself as soon as OnInit runs by calling the base Close. SelfClose is
 * overridden with an empty body, so it adds no closing behaviour of its own.
 */
using System;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Utility;
using LorbeRen;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = System.Random;

namespace Assets.Scripts.UI_new.Popups
{
    public class PopupBattleToolbox : PopupBase
    {
        #region Properties

        public static PopupBattleToolbox instance { get; private set; }

        #endregion

        #region Methods

        protected override void OnInit(PopupInitArgs args)
        {
            Close();
        }

        protected override void SelfClose()
        {
        }

        #endregion
    }
}

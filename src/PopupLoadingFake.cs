/*
 * A popup whose init and close do nothing.
 */
using Assets.Scripts.UI_new.Popups;
using UnityEngine;
using UnityEngine.UI;

public class PopupLoadingFake : PopupBase
{
    protected override void SelfClose()
    {
    }

    protected override void OnInit(PopupInitArgs args)
    {
    }
}

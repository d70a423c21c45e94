using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Assets.Scripts.Utility;
using Assets.Scripts.BattleSystem;


/// <summary>
/// Button component which takes care of the button behaviour in display panel for BattleRecorder functionality
/// </summary>
public class BattleRecorderButton : MonoBehaviour
{
    public enum ButtonTypeEnum
    {
        SaveBattle,

        LoadBattle,

        QuitReplayOrShowResults
    }
    public ButtonTypeEnum ButtonType;

    #region Components & Properties
    [SerializeField]
    private TextMeshProUGUI _buttonText;

    private System.Action _callbackOnClick;
    /// <summary>
    /// Never assigned, so ChangeText and SetOnClickCallbackAction have no effect.
    /// </summary>
    private static BattleRecorderButton _instance;
    #endregion


    /// <summary>
    /// Deactivates and destroys the button
    /// </summary>
    void Awake()
    {
        // The button is deactivated and destroyed on wake, so the recorder UI never shows.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// React on clicking info button.
    /// </summary>
    public void Click()
    { }

    /// <summary>
    /// No-op; visibility is not changed.
    /// </summary>
    static public void Show(bool visible)
    {
    }

    /// <summary>
    /// Changes text of the button (in case this change of behaviour with the changing of the type)
    /// </summary>
    /// <param name="newButtonText">New button text</param>
    static public void ChangeText(string newButtonText)
    {
        if (_instance != null)
        {
            _instance._buttonText.text = newButtonText;
        }
    }

    /// <summary>
    /// Sets and activates the onclick callback action function.
    /// </summary>
    /// <param name="callback">Callback which will be called when the button is clicked</param>
    static public void SetOnClickCallbackAction(Action callback)
    {
        if (_instance != null)
        {
            _instance._callbackOnClick = callback;
        }
    }

   
}

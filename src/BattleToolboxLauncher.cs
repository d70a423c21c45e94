using Assets.Scripts.BattleSystem;
using Assets.Scripts.UI_new.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The launcher script for "test" prefab which contains Battle Toolbox for in game UI interactions.
/// </summary>
public class BattleToolboxLauncher : MonoBehaviour, IPointerClickHandler
{
    PopupBattleToolbox _toolbox;

    /// <summary>
    /// The launcher removes itself as soon as it wakes, so Update normally never runs.
    /// </summary>
    void Awake()
    {
        // turn off Battle Toolbox Test prefab and delete its game object
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void Start()
    {
    }
    
    /// <summary>
    /// Otherwise removes itself during replay recalculation or once the battle results are shown.
    /// </summary>
    void Update()
    {
        BattleManager battleManager = GameCore.Instance.BattleManager;
        if (battleManager == null)
            return;

        // Destroy this prefab - either if we are dealing with recalculation during battles replaying
        // or if the battle has finished and results are shown
        if (((battleManager.IsReplayingBattle)
                        && battleManager.RecalculationInProgress) 
                || battleManager.CombatFinishedAndResultsShown)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}

/*
 * Deactivates and destroys its object as soon as it wakes. Update also removes it once the battle
 * manager is replaying or has shown combat results.
 */
using Assets.Scripts.BattleSystem;
using UnityEngine;
using UnityEngine.UI;

public class RecalcBattleButton : MonoBehaviour
{
 void Awake()
 {
  gameObject.SetActive(false);
  Destroy(gameObject);
 }
 
 void Update()
 {
  var b = GameCore.Instance.BattleManager;
  if (b == null)
   return;
  if (b.IsReplayingBattle || b.CombatFinishedAndResultsShown)
  {
   gameObject.SetActive(false);
   Destroy(gameObject);
  }
 }

 public void RequestRecalc()
 {
 }
}

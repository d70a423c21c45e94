/*
 * Holds one static flag shared by every instance; Enable and Disable set it, and other code reads
 * it.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor
{
 /// <summary>
 /// Включает-выключает улучшения карточек
 /// </summary>
 public class TutorCardUpgradeToggle : MonoBehaviour
 {

  public static bool isEnabled { get; private set; }

  public void Enable()
  {
   isEnabled = true;
  }

  public void Disable()
  {
   isEnabled = false;
  }
 }
}

using UnityEngine;   // for MonoBehaviour

namespace Assets.Scripts.Tutor
{

 /// <summary>
 /// Пример скрипта на логирование кликов по туториалу. С его помощью добавляются интересующие разработчиков
 /// системные вызовы в конце каждого туториального шага
 /// </summary>
 public class TutorAnalytics : MonoBehaviour
 {
  public void LogTutorialStep()
  {
   // Sends the currently active tutorial step number to analytics.
   GameCore.Instance.Analytics.LogTutorialStep(Tutor.activeStepNumber);
  }
 }

}

/*
 * Forwards this button's serialized emotion id to the assigned emotions controller, then logs the
 * choice to analytics together with the current combat id.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Screens.Battle.Emotions
{
    public class EmotionButton : MonoBehaviour
    {
        [SerializeField]private byte _emotionId;

        [SerializeField]private EmotionsController _emotionsController;

        private void Awake()
        {
            if (_emotionsController == null)
            {
                Debug.LogError("Set emotions controller in the emotion button object!");
            }
        }

        public void ShowEmotion()
        {
            _emotionsController.ShowEmotion(_emotionId);
            // The analytics event is logged even when the controller ignores the click because an
            // emotion was already chosen since the panel last opened.
            GameCore.Instance.Analytics.LogShowEmoji(GameCore.Instance.BattleManager.CombatId, _emotionId);
        }
    }
}

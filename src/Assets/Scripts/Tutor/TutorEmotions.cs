/*
 * Shows the configured emotion id in battle, on the player's side when _playerEmotion is set and
 * on the enemy's side otherwise.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor {
    public class TutorEmotions : MonoBehaviour {
        [SerializeField] byte _emotionId;
        [SerializeField] bool _playerEmotion;

        public void ShowEmotion() {
            if (_playerEmotion)
                GameCore.Instance.BattleManager.ShowPlayerEmotion(_emotionId);
            else
                GameCore.Instance.BattleManager.ShowEnemyEmotion(_emotionId);
        }
    }
}

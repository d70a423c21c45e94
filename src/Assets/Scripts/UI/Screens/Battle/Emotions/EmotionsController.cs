/*
 * Runs the battle emotion panel and shows emotion bubbles for both sides. Open and Close toggle
 * the animator's Opened flag, play button and panel sounds, and log analytics events. A player's
 * pick goes through the public ShowEmotion(byte), which accepts one click per opening, passes the
 * id to the battle manager and closes the panel. ShowPlayerEmotion and ShowEnemyEmotion load the
 * emotion prefab from Resources onto the lower or upper anchor. A coroutine destroys each bubble
 * after 2 seconds, and a new bubble on the same side replaces the old one.
 */
using System.Collections;
using LorbeRen;
using UnityEngine;

namespace Assets.Scripts.UI.Screens.Battle.Emotions
{
    public class EmotionsController : MonoBehaviour
    {
        [Header("Animations")]
        [SerializeField] private Animator _animator;

        [Header("Anchors")]
        [SerializeField] private Transform _upperEmotionsAnchor;
        [SerializeField] private Transform _lowerEmotionsAnchor;

        [Header("Audio")]
        [SerializeField] private AudioClip _audioClipButtonEmotionsOpen;
        [SerializeField] private AudioClip _audioClipButtonEmotionsClose;
        [SerializeField] private AudioClip _audioClipPanelEmotionsOpen;
        [SerializeField] private AudioClip _audioClipPanelEmotionsClose;
        [SerializeField] private AudioClip _audioClipEmotionShowing;

        /// <summary>
        /// The emotion instance currently shown on each side. It is null when none is shown, which
        /// lets a new emotion tell whether it must replace an old one.
        /// </summary>
        private GameObject _playerCurrentEmotion;
        private GameObject _enemyCurrentEmotion;

        /// <summary>
        /// Coroutine handles are kept so that a replaced emotion's pending delete can be stopped
        /// before the new one's timer starts.
        /// </summary>
        private IEnumerator _playerEmotionCoroutine;
        private IEnumerator _enemyEmotionCoroutine;

        /// <summary>
        /// _opened mirrors the animator's Opened flag. _emotionClicked allows the player only one
        /// emotion per opening and is reset only in Open.
        /// </summary>
        private bool _opened = false;
        private bool _emotionClicked = false;

        public Transform UpperEmotionAnchor
        {
            get { return _upperEmotionsAnchor; }
        }

        public Transform LowerEmotionAnchor
        {
            get { return _lowerEmotionsAnchor; }
        }

        /// <summary>
        /// Open works as a toggle: calling it while the panel is already open closes the panel
        /// instead.
        /// </summary>
        public void Open()
        {
            if(_opened)
            {
                Close();
                return;
            }
            _animator.SetBool("Opened", true);
            _opened = true;
            _emotionClicked = false;

            SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonEmotionsOpen);
            SoundManager.PlaySound(SoundTypes.UI, _audioClipPanelEmotionsOpen);
            GameCore.Instance.Analytics.LogShowEmojiPane(GameCore.Instance.BattleManager.CombatId);
        }

        public void Close()
        {
            // The guard keeps the close sounds and the hide analytics event from firing when the
            // panel is already closed.
            if (_opened == false) return;
            _animator.SetBool("Opened", false);
            _opened = false;

            SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonEmotionsClose);
            SoundManager.PlaySound(SoundTypes.UI, _audioClipPanelEmotionsClose);
            GameCore.Instance.Analytics.LogHideEmojiPane(GameCore.Instance.BattleManager.CombatId);
        }

        public void ShowEnemyEmotion(byte id)
        {
            if (_enemyCurrentEmotion != null)
            {
                // The old bubble is destroyed and its timer stopped first. Otherwise the old
                // coroutine, which reads the field only when it fires, would destroy the new
                // bubble before its full 2 seconds had passed.
                DestroyImmediate(_enemyCurrentEmotion);
                _enemyCurrentEmotion = null;
                StopCoroutine(_enemyEmotionCoroutine);
            }

            // Enemy emotions use the upper anchor and player emotions the lower anchor.
            _enemyCurrentEmotion = ShowEmotion(_upperEmotionsAnchor, id);
            if (_enemyCurrentEmotion != null)
            {
                _enemyEmotionCoroutine = DeleteEnemyEmotion(2f);
                StartCoroutine(_enemyEmotionCoroutine);
            }
        }

        public void ShowPlayerEmotion(byte id)
        {
            if (_playerCurrentEmotion != null)
            {
                DestroyImmediate(_playerCurrentEmotion);
                _playerCurrentEmotion = null;
                StopCoroutine(_playerEmotionCoroutine);
            }

            _playerCurrentEmotion = ShowEmotion(_lowerEmotionsAnchor, id);
            if (_playerCurrentEmotion != null)
            {
                _playerEmotionCoroutine = DeletePlayerEmotion(2f);
                StartCoroutine(_playerEmotionCoroutine);
            }
        }

        /// <summary>
        /// If a clip is already running, the requested one is queued behind it instead of cutting
        /// it off; an idle Animation plays the clip at once.
        /// </summary>
        private void PlayAnimation(Animation animation, string animationName)
        {
            if (animation.isPlaying)
            {
                animation.PlayQueued(animationName);
            }
            else
            {
                animation.Play(animationName);
            }
        }

        /// <summary>
        /// Returns null with no sound when game options disable emotions. When the id has no prefab
        /// path, it returns null after the sound has played. Callers start no delete timer on null.
        /// </summary>
        private GameObject ShowEmotion(Transform anchor, byte id)
        {
            if (!GameCore.Instance.GameOptions.EmotionsAvailable)
                return null;
            SoundManager.PlaySound(SoundTypes.UI, _audioClipEmotionShowing);
            var prefabPath = EmotionsConst.GetEmotionPrefabPathById(id);
            if (string.IsNullOrEmpty(prefabPath))
            {
                Debug.LogWarning("Can not find emotion prefab! Id: " + id);
                return null;
            }

            var emotionPrefabObject = Instantiate(Resources.Load(prefabPath)) as GameObject;
            // Local position and scale are reset after parenting so the bubble sits exactly on the
            // anchor at unit scale.
            emotionPrefabObject.transform.SetParent(anchor);
            emotionPrefabObject.transform.localPosition = Vector3.zero;
            emotionPrefabObject.transform.localScale = Vector3.one;

            return emotionPrefabObject;
        }

        private IEnumerator DeletePlayerEmotion(float delay)
        {
            // The field is read after the wait, so this deletes whatever bubble is current at that
            // moment.
            yield return new WaitForSeconds(delay);
            DestroyImmediate(_playerCurrentEmotion);
            _playerCurrentEmotion = null;
        }

        private IEnumerator DeleteEnemyEmotion(float delay)
        {
            yield return new WaitForSeconds(delay);
            DestroyImmediate(_enemyCurrentEmotion);
            _enemyCurrentEmotion = null;
        }

        /// <summary>
        /// Entry point for emotion buttons. Only the first click per opening gets through, and the
        /// panel closes right after handing the id to the battle manager.
        /// </summary>
        public void ShowEmotion(byte id)
        {
            if (_emotionClicked) return;
            _emotionClicked = true;
            GameCore.Instance.BattleManager.ShowPlayerEmotion(id);
            Close();
        }
    }
}

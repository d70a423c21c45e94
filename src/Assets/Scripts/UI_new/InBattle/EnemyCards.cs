/*
 * Animates the enemy's card stack by setting a single Move trigger on the Animator fetched in
 * Awake. DefaultState puts the top card last among its siblings so it draws in front, and
 * ChangeCardLayer puts it first so it draws behind.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.InBattle
{
    public class EnemyCards : MonoBehaviour
    {
        [Header("Cards")]
        [SerializeField] private RectTransform _topCardRectTransform;
        [SerializeField] private RectTransform _midCardRectTransform;
        [SerializeField] private RectTransform _bottomCardRectTransform;

        [Header("Default positions")]
        private Animator _animator;

        private const string AnimatorKeyMove = "Move";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }


        public void MoveCards()
        {
            _animator.SetTrigger(AnimatorKeyMove);
        }

        private void DefaultState()
        {
            _topCardRectTransform.SetAsLastSibling();
        }

        private void ChangeCardLayer()
        {
            _topCardRectTransform.SetAsFirstSibling();
        }
    }
}

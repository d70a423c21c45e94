/*
 * One league badge that lights up when offered its own league id. Init compares the given id with
 * the id set in the inspector and turns its animator's Active flag on when they match. Reset turns
 * the flag back off.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo {
    [RequireComponent(typeof (Animator))]
    public class League : MonoBehaviour {

        [SerializeField]
        private byte _league;

        private Animator _animator;

        private const string AnimatorKeyActive = "Active";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _animator.SetBool(AnimatorKeyActive,false);
        }

        public bool Init(byte league)
        {
            // Any other id returns false without touching the animator, so a caller can offer the
            // same id to every badge.
            if (league == _league)
            {
                if (!_animator.enabled)
                {
                    _animator.enabled = true;
                }
                _animator.SetBool(AnimatorKeyActive, true);

                return true;
            }

            return false;
        }

        public void Reset()
        {
            if (_animator.enabled && _animator.GetBool(AnimatorKeyActive))
            {
                _animator.SetBool(AnimatorKeyActive, false);
            }
        }
    }
}

/*
 * Groups several league badges under one animator. Init offers the league id to every badge and
 * turns the group's Active flag on if any badge matched. Reset clears every badge and then clears
 * the group flag.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo {
    [RequireComponent(typeof(Animator))]
    public class LeagueGroup : MonoBehaviour {

        [SerializeField]
        private League[] _leagues;

        private Animator _animator;

        private const string AnimatorKeyActive = "Active";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _animator.SetBool(AnimatorKeyActive, false);
        }

        public void Init(byte leagueId)
        {
            // The loop does not stop at the first match, so every badge receives the id and sets
            // its own state.
            foreach (var league in _leagues)
            {
                if (league.Init(leagueId))
                {
                    _animator.SetBool(AnimatorKeyActive, true);
                }
            }
        }

        public void Reset()
        {
            foreach (var league in _leagues)
            {
                league.Reset();
            }

            if (_animator.GetBool(AnimatorKeyActive))
            {
                _animator.SetBool(AnimatorKeyActive, false);
            }
        }
    }
}

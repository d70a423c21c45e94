/*
 * Leagues screen. Init reads the player's league from user storage and passes it to every league
 * group so the matching badge lights up; Reset clears them all. Clicking a league opens a league
 * info popup, sets the animator's CurrentLeagueInfoOpened flag and subscribes to the popup's
 * Closed event. That handler clears the flag and logs the closed league's id to analytics.
 */
using System;
using Assets.Scripts.UI_new.Popups.LeagueInfo;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo
{
    [RequireComponent(typeof(Animator))]
    public class PopupLeagues : MonoBehaviour {
        [SerializeField]
        private LeagueGroup[] _leagueGroups;

        [SerializeField]
        private PopupLeagueInfo _currentLeagueInfo;

        private Animator _animator;

        private const string AnimatorCurrentLeagueInfoOpenedKey = "CurrentLeagueInfoOpened";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Init()
        {
            byte leagueId = GameCore.Instance.UserStorage.League;
            foreach (var leagueGroup in _leagueGroups)
            {
                leagueGroup.Init(leagueId);
            }
        }

        public void Reset()
        {
            foreach (var leagueGroup in _leagueGroups)
            {
                leagueGroup.Reset();
            }
        }

        public void OnLeagueClicked(int leagueId)
        {
            _animator.SetBool(AnimatorCurrentLeagueInfoOpenedKey,true);

            // The serialized field is overwritten with the new popup so the close handler can read
            // its LeagueId. The int from the click is narrowed to a byte.
            _currentLeagueInfo = GameCore.Instance.PopupManager.CreatePopup<PopupLeagueInfo>(new PopupLeagueInfoInitArgs((byte)leagueId));
            _currentLeagueInfo.Closed += OnPopupLeagueInfoClosed;
        }

        public void CloseCurrentLeagueInfo()
        {
            _animator.SetBool(AnimatorCurrentLeagueInfoOpenedKey, false);
        }

        private void OnCurrentLeagueInfoClosed()
        {
            
        }

        private void OnPopupLeagueInfoClosed(object sender, EventArgs e)
        {
            _animator.SetBool(AnimatorCurrentLeagueInfoOpenedKey, false);

            GameCore.Instance.Analytics.LogCloseLeagueInfo(_currentLeagueInfo.LeagueId);
        }
    }
}

/*
 * Marks one league's slot in the scrolling league list and lends it the shared LeagueInfo panel,
 * card views and minilands owned by PopupLeagueInfo. Init stores the popup, league id and
 * minilands. Lock claims the slot, and Activate fills the panel or hands the cards back when no
 * panel is given. Deactivate returns the panel, cards and minilands to the popup. Clean also drops
 * the popup, so Init must run again before the pivot is reused.
 */
using System.Collections.Generic;
using Assets.Scripts.Islands;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using UnityEngine;
 
namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    [RequireComponent(typeof(RectTransform))]
    public class LeaguePivot : MonoBehaviour
    {
        public byte LeagueId { get; private set; }
 
        public RectTransform RectTransform { get; private set; }

        public Dictionary<IIslandData, GameObject> Minilands { get; private set; }
 
        public List<LeagueInfoCard> Cards { get; private set; }
 
        public bool IsActive { get; private set; }
 
        private LeagueInfo _leagueInfo;
        private PopupLeagueInfo _popupLeagueInfo;
 
        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }
 
        public void Init(PopupLeagueInfo popupLeagueInfo, byte leagueId, Dictionary<IIslandData, GameObject> minilands)
        {
            _popupLeagueInfo = popupLeagueInfo;
            LeagueId = leagueId;
            Minilands = minilands;
        }
 
        public bool IsPivotVisible(float contentLocalPosX, float scrollViewHalfWidth)
        {
            float maxDistanceBetweenPivotAndCenter = scrollViewHalfWidth;
            // The pivot counts as visible while its position relative to the view is less than the
            // full view width away: with half width 500, content at -300 and pivot at 1200, |900|
            // - 500 = 400, which is under 500.
            float pivotDistance = Mathf.Abs(contentLocalPosX + RectTransform.anchoredPosition.x) - scrollViewHalfWidth;
            return pivotDistance < maxDistanceBetweenPivotAndCenter;
        }
 
        public void Lock()
        {
            // IsActive is set here, before any panel is attached, so Deactivate will release
            // whatever the pivot receives later.
            IsActive = true;
        }
 
        public void Activate(LeagueInfo leagueInfo, List<LeagueInfoCard> cards, LeagueIconStorage leagueIconStorage)
        {
            if (leagueInfo == null)
            {
                _popupLeagueInfo.ReleaseCards(cards);
                IsActive = false;
                return;
            }
 
            _leagueInfo = leagueInfo;
            Cards = cards;
            _leagueInfo.Activate(this, Cards, leagueIconStorage);
        }
        
        public void Deactivate()
        {
            if (IsActive)
            {
                _popupLeagueInfo.ReleaseLeagueInfo(_leagueInfo);
                _leagueInfo = null;
                _popupLeagueInfo.ReleaseCards(Cards);
                ReleaseMinilands();
                IsActive = false;
            }
        }
 
        public void Clean()
        {
            Deactivate();
            _popupLeagueInfo = null;
        }
 
        private void ReleaseMinilands()
        {
            foreach (KeyValuePair<IIslandData, GameObject> pair in Minilands)
            {
                _popupLeagueInfo.ReleaseMiniLand(pair.Value);
            }
        }
    }
}

/*
 * A table filled in the inspector that maps league ids to icon sprites; a lookup walks the entries
 * in order.
 */
using Assets.Scripts.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo {
    public class LeagueIconStorage : MonoBehaviour {

        [SerializeField]
        private LeagueIconInfo[] _leagueIconInfoDataSet;

        public Sprite GetLeagueSpriteById(byte leagueId)
        {
            // Linear scan: with duplicate ids the first entry wins. An unknown id logs an error
            // and returns null, so the caller's Image is left without a sprite.
            foreach (var info in _leagueIconInfoDataSet)
            {
                if (info.League == leagueId)
                {
                    return info.Icon;
                }
            }

            Debug.LogError("LeagueIconStorage. Can not find league icon by id: " + leagueId);
            return null;
        }
    }

    [global::System.Serializable]
    internal class LeagueIconInfo
    {
        [SerializeField]
        private byte _league;

        [SerializeField] 
        private Sprite _icon;

        public byte League { get { return _league; } }

        public Sprite Icon { get { return _icon; } }
    }
}

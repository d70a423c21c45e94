/*
 * Keeps the battle screen's player name, rank and league icon in step with user storage. Awake
 * fills them from the current values and subscribes to the Changed event, whose handler refreshes
 * the same three fields from the event arguments. OnDestroy unsubscribes.
 */
using Assets.Scripts.System.UserData;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Battle {
    public class PlayerDataController : MonoBehaviour {

        [Header("Player data")] 
        [SerializeField] 
        private TextMeshProUGUI _txtPlayerName;

        [SerializeField] 
        private TextMeshProUGUI _txtPlayerClan;

        [SerializeField] 
        private TextMeshProUGUI _txtRank;

        [SerializeField] 
        private Image _imageAvatar;

        [SerializeField] 
        private Image _imageClan;

        [SerializeField] 
        private Image _imageLeague;
        
        [Header("Icons")] 
        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;
        
        private UserStorage _userStorage;

        private void Awake()
        {
            // The storage is taken from GameCore in Awake, so GameCore must exist before this
            // component wakes.
            _userStorage = GameCore.Instance.UserStorage;
            _userStorage.Changed += OnUserDataChanged;

            _txtPlayerName.text = _userStorage.UserName;
            _txtRank.text = _userStorage.Rank.ToString();
            // The league sprite becomes null when the icon storage has no entry for this league
            // id.
            _imageLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(_userStorage.League);
        }
        
        private void OnDestroy()
        {
            GameCore.Instance.UserStorage.Changed -= OnUserDataChanged;
        }

        private void OnUserDataChanged(object sender, UserDataEventArgs args)
        {
            _txtPlayerName.text = args.UserName;
            _txtRank.text = args.Rank.ToString();
            _imageLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(args.League);
        }
    }
}

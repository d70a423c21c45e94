/*
 * Fills one leaderboard row from a player rating entry. As a reusable view it may be given a
 * different entry by a later Init. TuneUi then reruns five steps that set the background, position
 * badge, delta indicator, name block and league icon, and each branch assigns what it shows so
 * values from an earlier entry are replaced. Positions 1 to 3 get gold, silver and bronze styling
 * and all others get the ladder styling. The stored entry also supplies the id, name and rank used
 * when the row opens a player profile.
 */
using Assets.Scripts.System.Rating;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Popups.PlayerProfile;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ZergRush.ReactiveUI;

namespace Assets.Scripts.UI_new.Popups.Ratings
{
    /// <summary>
    /// WARNING: Required resource: PopupRatings/PlayerRatingController (Prefab)
    /// </summary>
    public class PlayerRatingController : ReusableView
    {
        /*****************************************************************/
        /* Properties                                                    */
        /*****************************************************************/

        // General
        [Header("General")]
        [SerializeField]
        private Image _imageBackground;
        [SerializeField]
        private Vector2 _disabledPos;
        [Space(5f)]
        [SerializeField]
        private Sprite _spriteBackgroundGold;
        [SerializeField]
        private Sprite _spriteBackgroundSilver;
        [SerializeField]
        private Sprite _spriteBackgroundBronze;
        [SerializeField]
        private Sprite _spriteBackgroundLadder;

        // Rating total
        [Header("Rating total")]
        [SerializeField]
        private Image _imageRatingBack;
        [SerializeField]
        private TextMeshProUGUI _textRatingIndex;
        [Space(5f)]
        [SerializeField]
        private Color _colorBackGold;
        [SerializeField]
        private Color _colorBackSilver;
        [SerializeField]
        private Color _colorBackBronze;
        [SerializeField]
        private Color _colorBackLadder;

        // Delta rating
        [Header("Rating delta")]
        [SerializeField]
        private Image _imageRatingDelta;
        [SerializeField]
        private TextMeshProUGUI _textRatingDelta;
        [Space(5f)]
        [SerializeField]
        private Vector2 _topElementPos;
        [SerializeField]
        private Vector2 _middleElementPos;
        [SerializeField]
        private Vector2 _bottomElementPos;
        [Space(5f)]
        [SerializeField]
        private Sprite _spriteRatingIncrease;
        [SerializeField]
        private Sprite _spriteRatingFall;
        [SerializeField]
        private Sprite _spriteRatingStagnation;

        // Player data
        [Header("Player data")]
        [SerializeField]
        private Image _imageClanIcon;
        [SerializeField]
        private TextMeshProUGUI _textPlayerName;
        [SerializeField]
        private TextMeshProUGUI _textClanName;
        [Space(5f)]
        [SerializeField]
        private Sprite _imageDefaultClanIcon;

        // Rank
        [Header("Player data")]
        [SerializeField]
        private Image _imageLeagueIcon;
        [SerializeField]
        private TextMeshProUGUI _textRankValue;
        [Space(5f)]
        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;


        // Internal

        private PlayerRating _userRating;


        /*****************************************************************/
        /* Methods                                                       */
        /*****************************************************************/

        public void Init(PlayerRating rating)
        {
            // ShowPlayerProfile reads this stored entry, so it must be set through Init before
            // that method is used.
            _userRating = rating;

            TuneUi();
        }

        public void ShowPlayerProfile()
        {
            // Passes this row's id, name and rank so the profile popup opens for the player shown
            // in the row.
            GameCore.Instance.PopupManager.CreatePopup<PopupPlayerProfile>(
                new PopupPlayerProfileInitArgs(_userRating.Id, _userRating.Name, _userRating.Rank)
                );
        }

        private void TuneUi()
        {
            // Each step reads only the stored entry and sets its own elements, so the order of the
            // steps does not change the result.
            GeneralUiTuning();
            RatingUiTuning();
            RatingDeltaUiTuning();
            PlayerDataUiTuning();
            RankUiTuning();
        }

        private void GeneralUiTuning()
        {
            var ratingId = _userRating.Rating;

            // Picks the background by position: 1, 2 and 3 map to gold, silver and bronze, and
            // every other value, including 0, maps to the ladder sprite.
            switch (ratingId)
            {
                case 0x01: // top 1
                    _imageBackground.sprite = _spriteBackgroundGold;
                    break;

                case 0x02: // top 2
                    _imageBackground.sprite = _spriteBackgroundSilver;
                    break;

                case 0x03: // top 3
                    _imageBackground.sprite = _spriteBackgroundBronze;
                    break;

                default: // ladder
                    _imageBackground.sprite = _spriteBackgroundLadder;
                    break;
            }
        }

        private void RatingUiTuning()
        {
            var ratingId = _userRating.Rating;

            switch (ratingId)
            {
                case 0x01: // top 1
                    _imageRatingBack.color = _colorBackGold;
                    break;

                case 0x02: // top 2
                    _imageRatingBack.color = _colorBackSilver;
                    break;

                case 0x03: // top 3
                    _imageRatingBack.color = _colorBackBronze;
                    break;

                default: // ladder
                    _imageRatingBack.color = _colorBackLadder;
                    break;
            }

            // Shown with a trailing period, so position 4 reads "4.".
            _textRatingIndex.text = _userRating.Rating + ".";
        }

        private void RatingDeltaUiTuning()
        {
            // Zero hides the text and centres the stagnation icon. A positive delta shows the fall
            // icon above a negated number, and a negative delta shows the number above the
            // increase icon. For example, -3 shows "3" on top with the increase icon below.
            if (_userRating.RatingDelta == 0)
            {
                _textRatingDelta.gameObject.SetActive(false);
                _imageRatingDelta.sprite = _spriteRatingStagnation;
                _imageRatingDelta.rectTransform.anchoredPosition = _middleElementPos;
            }
            else if (_userRating.RatingDelta > 0)
            {
                _textRatingDelta.gameObject.SetActive(true);
                _textRatingDelta.rectTransform.anchoredPosition = _bottomElementPos;
                _textRatingDelta.text = (-_userRating.RatingDelta).ToString();
                _imageRatingDelta.sprite = _spriteRatingFall;
                _imageRatingDelta.rectTransform.anchoredPosition = _topElementPos;
            }
            else if (_userRating.RatingDelta < 0)
            {
                _textRatingDelta.gameObject.SetActive(true);
                _textRatingDelta.rectTransform.anchoredPosition = _topElementPos;
                _textRatingDelta.text = (-_userRating.RatingDelta).ToString();
                _imageRatingDelta.sprite = _spriteRatingIncrease;
                _imageRatingDelta.rectTransform.anchoredPosition = _bottomElementPos;
            }
        }

        private void PlayerDataUiTuning()
        {
            // Every row gets the default clan icon and the same fixed clan name, whatever the
            // entry holds.
            _imageClanIcon.sprite = _imageDefaultClanIcon;
            _textPlayerName.text = _userRating.Name;
            _textClanName.text = "BrivilioStudio";
        }

        private void RankUiTuning()
        {
            // The league icon comes from this entry's rank, not from the local user's rank.
            var league = PlayerRankConst.GetLeagueByRank(_userRating.Rank);
            _imageLeagueIcon.sprite = _leagueIconStorage.GetLeagueSpriteById(league);
            _textRankValue.text = _userRating.Rank.ToString();
        }
    }
}

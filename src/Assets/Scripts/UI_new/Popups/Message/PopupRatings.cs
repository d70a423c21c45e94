/*
 * Shows the ratings popup. On init it marks the global and players buttons as selected, subscribes
 * to incoming network messages and requests the current leaderboard. When the leaderboard reply
 * arrives, the local player's server entry is taken out and rebuilt from locally stored values.
 * That entry may be reinserted by rank, with every position renumbered, and the list is then cut
 * back to its expected size. The top panel shows the local player's position, rank, league icon
 * and position change, and the list goes to a scroll view that fills one reusable row view per
 * entry. The message handler stays attached until the popup is destroyed.
 */
using System;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Rating;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Popups.Ratings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZergRush.ReactiveUI;

namespace Assets.Scripts.UI_new.Popups.Message
{
    /// <summary>
    /// WARNING: Required resource: PopupRatings (Prefab)
    /// </summary>
    public class PopupRatings : PopupBase
    {
        /*****************************************************************/
        /* Properties                                                    */
        /*****************************************************************/

        // Top panel

        [UnityEngine.Header("Top panel")]
        [SerializeField]
        private TextMeshProUGUI _textRatingTotal;
        [SerializeField]
        private TextMeshProUGUI _textRatingDelta;
        [SerializeField]
        private Image _imageRatingDelta;
        [Space(5f)]
        [SerializeField]
        private Image _imageClan;
        [SerializeField]
        private TextMeshProUGUI _textPlayerName;
        [SerializeField]
        private TextMeshProUGUI _textClanName;
        [Space(5f)]
        [SerializeField]
        private Image _imageLeague;
        [SerializeField]
        private TextMeshProUGUI _textRank;

        // Bottom panel

        [UnityEngine.Header("Bottom panel")]
        [SerializeField]
        private RectTransform _rectTransformFrontPivot;
        [SerializeField]
        private RectTransform _rectTransformBackPivot;
        [SerializeField]
        private RectTransform _rectTransformButtonPlayers;
        [SerializeField]
        private RectTransform _rectTransformButtonClans;
        [SerializeField]
        private Image _imageButtonPlayers;
        [SerializeField]
        private Image _imageButtonClans;
        [SerializeField]
        private Image _imageButtonGlobalRating;
        [SerializeField]
        private Image _imageButtonRegionalRating;

        // Dynamic content

        [UnityEngine.Header("Dynamic part")]
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private RectTransform _scrollView;

        // Data

        [UnityEngine.Header("Data")]
        [SerializeField]
        private Sprite _spriteRatingIncrease;
        [SerializeField]
        private Sprite _spriteRatingFall;
        [SerializeField]
        private Sprite _spriteRatingStagnation;
        [Space(5f)]
        [SerializeField]
        private Sprite _spriteLocationButtonPressed;
        [SerializeField]
        private Sprite _spriteLocationButtonReleased;
        [Space(5f)]
        [SerializeField]
        private Color _colorButtonRatingTargetPressed;
        [SerializeField]
        private Color _colorButtonRatingTargetReleased;
        [Space(5f)]
        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;

        [Space(5f)]
        [SerializeField]
        private PlayerRatingController _ratingViewPrefab;
        [SerializeField]
        private ReactiveScrollRect _scrollRectRect;
        [SerializeField]
        private TableLayoutSettings _settings;


        // General

        private LeaderboardType _currentLeaderboard;


        // Animation

        private const float PlayerPivotHeight = 126f;
        private const float ClanPivotHeight = 126f;
        private const float SpaceBetweenLeadersAndLadder = 10f;


        /*****************************************************************/
        /* Methods                                                       */
        /*****************************************************************/

        protected override void OnInit(PopupInitArgs args)
        {
            // Global players is the selection at open. Both button updaters below read this field,
            // so it must be set before they run.
            _currentLeaderboard = LeaderboardType.PlayersGlobal;
            UpdateRatingLocationButtons();
            UpdateRatingTargetButtons();


            // The handler is attached before the request goes out so the reply has a listener. It
            // is detached again in OnDestroy.
            MessageManager.Instance.MessageReceived += OnMessageReceived;
            MessageManager.Instance.SendMessage(MessageTypeEnum.GetCurrentLeaderBoard, new Network.Data.SendingMessageData(00));
            GameCore.Instance.Analytics.LogRatingsShow();
        }

        protected override void SelfClose()
        {
            GameCore.Instance.Analytics.LogRatingsClose();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Detaching stops the shared message manager from invoking this handler after the
            // popup is gone.
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
        }

        /// <summary>
        /// Opens the profile popup with default init args, so no player data from this popup is
        /// passed in.
        /// </summary>
        public void OpenPlayerProfile()
        {
            GameCore.Instance.PopupManager.CreatePopup<PlayerProfile.PopupPlayerProfile>(
                new PlayerProfile.PopupPlayerProfileInitArgs()
            );
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Only leaderboard replies are handled; every other message type falls through to the
            // empty default.
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.CurrentLeaderBoard:
                    var leaderboardMessage = e.Message as MessageBackendCurrentLeaderBoard;
                    ProcessLeaderboardDataAndEstimatePlayerPosition(leaderboardMessage);
                    break;

                default:
                    break;
            }
        }

        private void ProcessLeaderboardDataAndEstimatePlayerPosition(MessageBackendCurrentLeaderBoard message)
        {
            var us = GameCore.Instance.UserStorage;
            var realLeaderboard = message.LeaderBoard;
            // The expected list size is the larger of the received count and the server limit. For
            // example, 8 entries with a limit of 10 give 10, and 12 entries with a limit of 10
            // give 12. It is taken before the local player is removed below.
            var supposedLeaderboardSize = realLeaderboard.Count <= message.LeaderBoardLimit ?
                message.LeaderBoardLimit :
                realLeaderboard.Count;

            // The local player's server entry is matched by leaderboard id and removed, so the
            // locally built entry replaces it instead of both appearing.
            var serverPlayerRating = realLeaderboard.Find(r => r.Id == us.LeaderboardId);
            var serverHasDataAboutLocalPlayer = serverPlayerRating != null;
            if (serverHasDataAboutLocalPlayer)
            {
                realLeaderboard.Remove(serverPlayerRating);
            }


            // Prepare user rating

            // At first, create user rating from most actual resourses
            var positionBeforeChanges = us.GlobalRating;

            // The starting position is the stored global rating, raised to at least the expected
            // list size; with a size of 10 and a stored value of 7 it becomes 10. It stays this
            // way if the rank-based insertion below does not happen.
            var localPlayerRating = CreateUserRatingData(
                Math.Max((ulong)supposedLeaderboardSize, us.GlobalRating),
                us.GlobalRatingDelta
            );


            // Secondy. If server has any data - much actual - is fully overwrites data above 
            localPlayerRating.RatingDelta = serverHasDataAboutLocalPlayer ?
                serverPlayerRating.RatingDelta :
                us.GlobalRatingDelta;

            // The current-session delta is added on top of whichever base delta was chosen just
            // above.
            localPlayerRating.RatingDelta += us.GlobalRatingDeltaCurrent;

            // Thirds. If user rating is not special (not in top3) - estimate approximate position in leaderboard.
            // "1" is position of a user who has highest rank.
            if (realLeaderboard.Count > 1)
            {
                // The list is treated as ordered from highest rank to lowest, so the last entry
                // holds the lowest rank. The player is only placed into the list when their rank
                // reaches that entry's rank.
                var worstPlayer = realLeaderboard[realLeaderboard.Count - 1];
                if (us.Rank >= worstPlayer.Rank)
                {
                    // insert user to leaderboard on more approximate position
                    for (int userIndex = 0; userIndex < realLeaderboard.Count; userIndex++)
                    {
                        // The player goes in front of the first entry whose rank does not exceed
                        // theirs, so ties put the player ahead. Because the last entry already
                        // passes this test, an insertion always happens.
                        if (realLeaderboard[userIndex].Rank <= us.Rank)
                        {
                            realLeaderboard.Insert(userIndex, localPlayerRating);
                            break;
                        }
                    }

                    // update rating for all player (fresh rating value is index in leaderboard list)
                    for (int playerIndex = 0; playerIndex < realLeaderboard.Count; playerIndex++)
                    {
                        // Positions are rewritten from list order, starting at 1, for every entry
                        // including the player, and replace the values from the server.
                        realLeaderboard[playerIndex].Rating = (uint)(playerIndex + 1);
                    }

                    // Adds the position shift to the delta. A stored value of 15 and a new
                    // position of 4 add 4 - 15 = -11, and a negative delta is later shown as an
                    // increase.
                    localPlayerRating.RatingDelta += (-(long)positionBeforeChanges + (long)localPlayerRating.Rating);
                }
            }


            // Fourthhh. Shorten leaderboard to requested size
            while (realLeaderboard.Count > supposedLeaderboardSize)
            {
                // Trimming drops entries from the end. If the player was inserted last and the
                // list overflows, the player's row is dropped here, but the top panel still shows
                // the local entry.
                realLeaderboard.RemoveAt(realLeaderboard.Count - 1);
            }

            UpdateLeaderboard(localPlayerRating, realLeaderboard);
        }

        private PlayerRating CreateUserRatingData(ulong rating, long ratingDelta)
        {
            // Builds the local player's entry from user storage with the given position and delta;
            // the rank change is always zero.
            return new PlayerRating
            {
                Rating = rating,
                RatingDelta = ratingDelta,
                Region = GameCore.Instance.UserStorage.RegionNumber,
                Id = GameCore.Instance.UserStorage.LeaderboardId,
                Name = GameCore.Instance.UserStorage.UserName,
                Rank = GameCore.Instance.UserStorage.Rank,
                RankDelta = 0,
            };
        }

        private void UpdateLeaderboard(PlayerRating player, global::System.Collections.Generic.List<PlayerRating> leaderboard)
        {
            UpdateUserRatingData(player);

            // The list is wrapped as a static reactive collection and shown in the scroll rect
            // using the row prefab and layout settings. Each view is filled by calling its Init
            // with one entry.
            RUI.PresentInScrollWithReusableViews(_scrollRectRect, leaderboard.ToStaticReactiveCollection(),
                _ratingViewPrefab,
                _settings,
                (rating, view) => { view.Init(rating); });
        }

        private void UpdateRatingLocationButtons()
        {
            // Both global kinds mark the global button as pressed, and both regional kinds mark
            // the regional one. A value outside these cases leaves both sprites unchanged.
            switch(_currentLeaderboard)
            {
                case LeaderboardType.PlayersGlobal:
                case LeaderboardType.ClansGlobal:
                    _imageButtonGlobalRating.sprite = _spriteLocationButtonPressed;
                    _imageButtonRegionalRating.sprite = _spriteLocationButtonReleased;

                    break;

                case LeaderboardType.PlayersRegional:
                case LeaderboardType.ClansRegional:
                    _imageButtonGlobalRating.sprite = _spriteLocationButtonReleased;
                    _imageButtonRegionalRating.sprite = _spriteLocationButtonPressed;
                    break;
            }
        }

        private void UpdateRatingTargetButtons()
        {
            // Tints the players or clans button as pressed, depending on which target the current
            // leaderboard uses.
            switch (_currentLeaderboard)
            {
                case LeaderboardType.PlayersGlobal:
                case LeaderboardType.PlayersRegional:
                    _imageButtonPlayers.color = _colorButtonRatingTargetPressed;
                    _imageButtonClans.color = _colorButtonRatingTargetReleased;

                    break;

                case LeaderboardType.ClansGlobal:
                case LeaderboardType.ClansRegional:
                    _imageButtonPlayers.color = _colorButtonRatingTargetReleased;
                    _imageButtonClans.color = _colorButtonRatingTargetPressed;
                    break;
            }
        }

        private void UpdateUserRatingData(PlayerRating rating)
        {
            var us = GameCore.Instance.UserStorage;

            _textPlayerName.text = us.UserName;
            // Position and rank come from the entry, but the league icon below is looked up from
            // the stored user rank.
            _textRatingTotal.text = rating.Rating.ToString();
            _textRank.text = rating.Rank.ToString();

            var league = PlayerRankConst.GetLeagueByRank(us.Rank);
            _imageLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(league);

            var ratingDelta = rating.RatingDelta;
            // The text shows the delta with its sign flipped, so a delta of -11 reads 11 and gets
            // the increase arrow. A positive delta shows a negative number with the fall arrow,
            // and zero hides the text.
            _textRatingDelta.text = (-ratingDelta).ToString();
            if (ratingDelta == 0)
            {
                _textRatingDelta.gameObject.SetActive(false);
                _imageRatingDelta.sprite = _spriteRatingStagnation;
            }
            else if (ratingDelta > 0)
            {
                _textRatingDelta.gameObject.SetActive(true);
                _imageRatingDelta.sprite = _spriteRatingFall;
            }
            else if (ratingDelta < 0)
            {
                _textRatingDelta.gameObject.SetActive(true);
                _imageRatingDelta.sprite = _spriteRatingIncrease;
            }
        }
    }
}

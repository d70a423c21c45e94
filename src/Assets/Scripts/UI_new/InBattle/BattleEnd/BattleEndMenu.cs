/*
 * Drives the animated end-of-battle result panel. Open fills the enemy, player and reward widgets
 * from the battle outcome, then a chain of callbacks moves the sequence forward. Health-bar
 * events, coroutines and Animator states feed each other: a finished bar plays the Win, Lose or
 * Draw state, reward and barrel steps follow, and ShowRank or ShowButtonClose ends the chain.
 * Every step reads the stored result, rank and oil deltas and a flag word that records which
 * health bars are done, so Open must run before any callback fires. Hide and Show set content
 * scales and background alpha directly.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using DG.Tweening;
using Assets.Scripts.System.UserData;
using Assets.Scripts.UI.Screens.Battle.Emotions;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Eppy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.BattleEnd
{
    public class BattleEndMenu : MonoBehaviour
    {
        [UnityEngine.Header("General")]

        [SerializeField]
        private GameObject _frontButton;

        [SerializeField]
        private Color _lowHpBackColor;

        [UnityEngine.Header("Enemy")]

        [SerializeField]
        private Image _imageEnemyLeague;

        [SerializeField]
        private Image _imageEnemyClan;
	
        [SerializeField]
        private TextMeshProUGUI _textEnemyName;

        [SerializeField]
        private TextMeshProUGUI _textEnemyClanName;

        [UnityEngine.Header("Player")]

        [SerializeField]
        private Image _imagePlayerOldLeague;

        [SerializeField]
        private Image _imagePlayerNewLeague;

        [SerializeField]
        private Image _singleBarrel;

        [SerializeField]
        private Image _twoBarrels;

        [SerializeField]
        private GameObject _goPlayerNewLeagueConture;

        [SerializeField]
        private Image _imagePlayerClan;

        [SerializeField]
        private TextMeshProUGUI _textPlayerName;

        [SerializeField]
        private TextMeshProUGUI _textPlayerClanName;

        [SerializeField]
        private TextMeshProUGUI _textPlayerRank;

        [SerializeField]
        private TextMeshProUGUI _textPlayerRankDelta;

        [UnityEngine.Header("Rewards")]
	
        [SerializeField]
        private TextMeshProUGUI _textRewardCoinsCount;

        [SerializeField]
        private TextMeshProUGUI _textRewardOilCount;

        [UnityEngine.Header("BarrelAnimations")]

        [SerializeField]
        private GameObject _barrelFromOpponent;

        [SerializeField]
        private GameObject _barrelToOpponent;

        [UnityEngine.Header("Animations")]

        [SerializeField]
        private Animator _animator;

        [UnityEngine.Header("Sounds")]

        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private AudioClip _audioClipWin;

        [SerializeField]
        private AudioClip _audioClipLose;

        [UnityEngine.Header("Health bars")]

        [SerializeField]
        private HealthController _healthControllerEnemy;

        [SerializeField]
        private HealthController _healthControllerPlayer;

        [UnityEngine.Header("Content objects")]

        [SerializeField]
        private Image _background;

        [SpaceAttribute(5f)]

        [SerializeField]
        private RectTransform _enemyLague;

        [SerializeField]
        private RectTransform _enemyUserData;

        [SpaceAttribute(5f)]

        [SerializeField]
        private RectTransform _playerTextVs;

        [SerializeField]
        private RectTransform _playerLagueOld;

        [SerializeField]
        private RectTransform _playerLagueNew;

        [SerializeField]
        private RectTransform _playerUserData;

        [SpaceAttribute(5f)]

        [SerializeField]
        private RectTransform _rewardCoins;

        [SerializeField]
        private RectTransform _rewardOil;

        [SpaceAttribute(5f)]

        [SerializeField]
        private RectTransform _buttonOk;

        [UnityEngine.Header("Data")]

        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;

        [SerializeField]
        private Button _buttonEmotions;

        [SerializeField]
        private EmotionsController _emotions;

        [SerializeField] 
        GameObject winEffect;
        
        private const string AnimatorWinKey = "Win";

        private const string AnimatorLoseKey = "Lose";

        private const string AnimatorDrawKey = "Draw";

        private const string AnimatorShowRewardsKey = "ShowRewards";

        private const string AnimatorChangeRankKey = "ChangeRank";

        private const string AnimatorChangeLeagueKey = "ChangeLeague";

        private const string AnimatorSpeedKey = "Speed";

        /// <summary>
        /// Battle outcome stored by Open; each callback switches on it to choose the next step.
        /// </summary>
        private CombatResultTypeEnum _result;

        /// <summary>
        /// Rank change passed to Open. Only 0, +1 and -1 get rank text in SetPlayerUiData, and any
        /// non-zero value makes ShowRank play the ChangeRank state.
        /// </summary>
        private sbyte _rankDelta;

        /// <summary>
        /// League for the pre-battle rank, computed by CalculateLeagueDelta. OnRankChanged compares
        /// it with the stored current league to decide whether the league-change state plays.
        /// </summary>
        private byte _oldLeague;

        private ushort _coinsDelta;

        /// <summary>
        /// Oil reward. Zero skips every barrel flight. For values 1 or 2, ShowRank is reached
        /// through the barrel path instead of the both-bars-finished path in
        /// OnHealthControllerCompleted.
        /// </summary>
        private byte _oilDelta;

        private byte _playerHp;

        private byte _enemyHp;

        /// <summary>
        /// Bit flags that each health bar adds when it completes; OnHealthControllerCompleted uses
        /// the combined value to tell the first finished bar from the second.
        /// </summary>
        private HealthControllersStateEnum _healthControllersState;

        /// <summary>
        /// Set to Default by Open and read only by OnFrontButtonClick.
        /// </summary>
        private StateEnum _state;
        
        /// <summary>
        /// Animator speed multiplier applied by OnFrontButtonClick.
        /// </summary>
        private const float AnimatorHighSpeed = 4f;

        private enum BarrelFlightType
        {
            ToOpponent,

            FromOpponent
        }

        /// <summary>
        /// Stores the outcome, builds all widgets, subscribes to both health bars and activates the
        /// panel. CalculateLeagueDelta must run before SetPlayerUiData, because the latter reads
        /// _oldLeague for the old-league icon.
        /// </summary>
        public void Open(Sprite enemyLeagueSprite, Sprite enemyClanSprite, string enemyName, string enemyClanName, CombatResultTypeEnum result, sbyte rankDelta, ushort coinsDelta, byte fuelDelta, byte playerHp, byte enemyHp)
        {
            _result = result;
            _rankDelta = rankDelta;
            _coinsDelta = coinsDelta;
            _oilDelta = fuelDelta;
            _playerHp = playerHp;
            _enemyHp = enemyHp;
            _state = StateEnum.Default;
            CalculateLeagueDelta();
	        SetEnemyUiData(enemyLeagueSprite, enemyClanSprite, enemyName, enemyClanName);
            SetPlayerUiData(rankDelta);
            SetRewardsUiData();
            // Both bars share one handler; the event args say which bar fired.
            _healthControllerEnemy.Changed += OnHealthControllerChanged;
            _healthControllerPlayer.Changed += OnHealthControllerChanged;
            gameObject.SetActive(true);
            _animator.enabled = true;
            // Reports the connection as connected, then turns off status handling and pinging in
            // MessageManager.
            MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Connected);
            MessageManager.Instance.IsCurrentConnectionStatusHandling = false;
            MessageManager.Instance.SetCanPing(false);
        }

        /// <summary>
        /// The enemy clan sprite and clan name are written only when supplied, so a null sprite or
        /// an empty name leaves whatever the widgets already held.
        /// </summary>
        private void SetEnemyUiData(Sprite enemyLeagueSprite, Sprite enemyClanSprite, string enemyName, string enemyClanName)
        {
            _imageEnemyLeague.sprite = enemyLeagueSprite;

            if (enemyClanSprite != null)
            {
                _imageEnemyClan.sprite = enemyClanSprite;
            }

            _textEnemyName.text = enemyName;

            if (!string.IsNullOrEmpty(enemyClanName))
            {
                _textEnemyClanName.text = enemyClanName;
            }
        }

        /// <summary>
        /// Shows the pre-battle rank, and ShowRank later swaps in the current one. Example: at
        /// current rank 5, delta +1 shows 4 and "+1", and delta -1 shows 6 and "-1". Delta +1 at
        /// rank 1 keeps showing 1. Deltas other than 0 and ±1 leave both texts untouched.
        /// </summary>
        private void SetPlayerUiData(sbyte rankDelta)
        {
            UserStorage userStorage = GameCore.Instance.UserStorage;

            _imagePlayerOldLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(_oldLeague);
            // Treats the stored league as the post-battle value, as CalculateLeagueDelta does with
            // the stored rank.
            _imagePlayerNewLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(userStorage.League);
            _textPlayerName.text = userStorage.UserName;

            switch (rankDelta)
            {
                case 0:
                    _textPlayerRank.text = userStorage.Rank.ToString();
                    _textPlayerRankDelta.text = string.Empty;
                    break;
                case 1:
                    _textPlayerRank.text = userStorage.Rank > 1 ? (userStorage.Rank - 1).ToString() : userStorage.Rank.ToString();
                    _textPlayerRankDelta.text = "+1";
                    break;
                case -1:
                    _textPlayerRank.text = (userStorage.Rank + 1).ToString();
                    _textPlayerRankDelta.text = "-1";
                    break;
            }
        }

        /// <summary>
        /// Hides the coin row when coins are zero, and hides the oil row only when both coins and
        /// oil are zero. The oil count starts at +0 with no barrels, and later steps raise it
        /// through SetBarrelCount.
        /// </summary>
        private void SetRewardsUiData()
        {
            if (_coinsDelta == 0)
            {
                _rewardCoins.gameObject.SetActive(false);
                if (_oilDelta == 0)
                {
                    _rewardOil.gameObject.SetActive(false);
                }
            }

            _textRewardCoinsCount.text = _coinsDelta.ToString();
            SetBarrelCount(0);
        }

        /// <summary>
        /// Recovers the pre-battle rank by undoing the delta. Rank 10 with delta +1 gives 9, and
        /// the league for rank 9 becomes _oldLeague.
        /// </summary>
        private void CalculateLeagueDelta()
        {
            int oldRank = GameCore.Instance.UserStorage.Rank - _rankDelta;
            _oldLeague = PlayerRankConst.GetLeagueByRank((ushort)oldRank);
        }

        /// <summary>
        /// In Default, raises the Animator speed to 4 and speeds up both health bars. _state is not
        /// changed here, so each later tap applies the same values again.
        /// </summary>
        public void OnFrontButtonClick()
        {
            switch (_state)
            {
                case StateEnum.Default:
                    _animator.SetFloat(AnimatorSpeedKey, AnimatorHighSpeed);
                    _healthControllerEnemy.IncreaseSpeed();
                    _healthControllerPlayer.IncreaseSpeed();
                    break;
                case StateEnum.Accelerated:

                    break;
            }
        }

        /// <summary>
        /// Greys out the OK button with the GrayscaleTransparent shader and disables it so it can't
        /// be pressed again. It then switches to the menu scene and logs the close with the current
        /// combat id.
        /// </summary>
        public void Close()
        {
            Material materialGrayscale = new Material(Shader.Find("GrayscaleTransparent"));
            Button button = _buttonOk.GetComponent<Button>();
            Image buttonImage = button.GetComponent<Image>();
            buttonImage.material = materialGrayscale;
            button.enabled = false;
            GameCore.Instance.RunMenuScene();
            GameCore.Instance.Analytics.LogCloseCombatResult(GameCore.Instance.BattleManager.CombatId);
        }

        /// <summary>
        /// Passes the final HP to the losing side's health bar, or to both bars on a draw. When
        /// that bar completes, OnHealthControllerCompleted plays the next Animator state.
        /// </summary>
        private void OnPlayerDataShowed()
        {
            switch (_result)
            {
                case CombatResultTypeEnum.Win:
                    _healthControllerEnemy.UpdateHealth(_enemyHp);
                    break;
                case CombatResultTypeEnum.Lose:
                    _healthControllerPlayer.UpdateHealth(_playerHp);
                    break;
                case CombatResultTypeEnum.Draw:
                    _healthControllerEnemy.UpdateHealth(_enemyHp);
                    _healthControllerPlayer.UpdateHealth(_playerHp);
                    break;
            }
        }

        /// <summary>
        /// Guards OnWinnerShowed so its steps run at most once per component lifetime; Open does
        /// not reset it.
        /// </summary>
        bool winnerShownAlready = false;
        /// <summary>
        /// On a win, shows all three barrels and plays ShowRewards. On a loss, passes the enemy's
        /// HP to its bar, whose half-HP and completion events carry the chain on. On a draw with no
        /// oil, the close button appears directly.
        /// </summary>
        private void OnWinnerShowed()
        {
            Debug.Log("OnWinnerShown");
            if (winnerShownAlready) {
              return;
            }

            winnerShownAlready = true;
            switch (_result)
            {
                case CombatResultTypeEnum.Win:
                    SetBarrelCount(3);
                    _animator.Play(AnimatorShowRewardsKey);
                    break;
                case CombatResultTypeEnum.Lose:
                    _healthControllerEnemy.UpdateHealth(_enemyHp);
                    break;
                case CombatResultTypeEnum.Draw:
                    if (_oilDelta == 0)
                    {
                        ShowButtonClose();
                    }
                    break;
            }
        }

        /// <summary>
        /// Win: passes the player's HP to its bar, whose half-HP event may send a barrel away.
        /// Lose: goes to the rank step. Draw: ends with the close button.
        /// </summary>
        private void OnRewardShowed()
        {
          Debug.Log("OnRewardShown");
            switch (_result)
            {
                case CombatResultTypeEnum.Win:
                    _healthControllerPlayer.UpdateHealth(_playerHp);
                    break;
                case CombatResultTypeEnum.Lose:
                    ShowRank();
                    break;
                case CombatResultTypeEnum.Draw:
                    ShowButtonClose();
                    break;
            }
        }

        /// <summary>
        /// Shows the close button after the given delay, whatever the Animator is doing. ShowRank
        /// starts it with 2.5 s, so the button appears even without OnRankChanged or
        /// OnLeagueChanged.
        /// </summary>
        IEnumerator FailsafeButtonCloseShow(float secs) {
          yield return new WaitForSeconds(secs);
          Debug.Log("failsafe button close show");
          ShowButtonClose();
        }

        /// <summary>
        /// Tweens the OK button to scale 1 over 0.3 s with an overshoot ease and hides the front
        /// tap area. The rank, league, draw and delayed paths all reach this method.
        /// </summary>
        private void ShowButtonClose()
        {
            Debug.Log("Showing button close");
            _buttonOk.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            _frontButton.SetActive(false);
        }

        /// <summary>
        /// If the league did not change, the sequence ends with the close button; otherwise the
        /// ChangeLeague state plays and OnLeagueChanged ends it.
        /// </summary>
        private void OnRankChanged()
        {
          Debug.Log("OnRankChange");
            if (_oldLeague == GameCore.Instance.UserStorage.League)
            {
	            if (GameCore.Instance.UserStorage.League - _oldLeague > 0)
	            {
		            _goPlayerNewLeagueConture.SetActive(true);
	            }
	            
                ShowButtonClose();
            }
            else
            {
                _animator.Play(AnimatorChangeLeagueKey);
            }
        }

        private void OnLeagueChanged()
        {
            Debug.Log("OnLeagueChanged");
            ShowButtonClose();
        }

	    /// <summary>
	    /// Runs one second after a barrel flight starts. Win: goes on to the rank step, covering
	    /// oil amounts 1 or 2, for which OnHealthControllerCompleted does not call ShowRank. Lose
	    /// or draw: shows one barrel and plays ShowRewards, which leads to OnRewardShowed.
	    /// </summary>
	    private void OnBarrelFlyFinished()
	    {
            Debug.Log("OnBarrelFlyFinished");
            switch (_result)
		    {
			    case CombatResultTypeEnum.Win:
				    ShowRank();
				    break;
			    case CombatResultTypeEnum.Lose:
				    SetBarrelCount(1);
				    _animator.Play(AnimatorShowRewardsKey);
                    break;
			    case CombatResultTypeEnum.Draw:
                    SetBarrelCount(1);
                    _animator.Play(AnimatorShowRewardsKey);
                    break;
		    }
        }

        /// <summary>
        /// Kills any running scale tween on the barrel without completing it, so the new target (1
        /// shown, 0 hidden) replaces it instead of competing with it; the change eases over 0.4 s.
        /// </summary>
        private void EnableBarrel(Image barrelImage, bool enable)
        {
            int scale = enable ? 1 :  0;
            barrelImage.transform.DOKill(false);
            barrelImage.transform.DOScale(scale, 0.4f).SetEase(Ease.OutCubic);
        }

        /// <summary>
        /// Three barrels are drawn as the single and pair images together: 0 hides both, 1 shows
        /// the single, 2 the pair, and 3 both. The text always reads "+count", whatever _oilDelta
        /// is.
        /// </summary>
        private void SetBarrelCount(int count)
        {
            _textRewardOilCount.text = "+" + count;
            EnableBarrel(_singleBarrel, count == 1 || count == 3);
            EnableBarrel(_twoBarrels, count == 2 || count == 3);
        }

        /// <summary>
        /// Routes health-bar events to their handlers; HpIsOver goes to an empty handler.
        /// </summary>
        private void OnHealthControllerChanged(object sender, HealthControllerEventArgs e)
        {
            switch (e.EventType)
            {
                case HealthControllerEventTypeEnum.HalfHpLeft:
                    OnHealthControllerHalfHpLeft(e.IsPlayer);
                    break;
                case HealthControllerEventTypeEnum.HpIsOver:
                    OnHealthControllerHpIsOver(e.IsPlayer);
                    break;
                case HealthControllerEventTypeEnum.Completed:
                    OnHealthControllerCompleted(e.IsPlayer);
                    break;
            }
        }

        /// <summary>
        /// Activates the barrel object for the flight direction, waits one second, then continues
        /// in OnBarrelFlyFinished.
        /// </summary>
        private IEnumerator BarrelFly(BarrelFlightType type)
        {
            if (type == BarrelFlightType.FromOpponent)
            {
                _barrelFromOpponent.gameObject.SetActive(true);
            }
            else if (type == BarrelFlightType.ToOpponent)
            {
                _barrelToOpponent.gameObject.SetActive(true);
            }

            yield return new WaitForSeconds(1f);

            OnBarrelFlyFinished();
        }

        /// <summary>
        /// A bar reaching half HP starts a barrel flight only when oil was awarded. The player bar
        /// on a win sends a barrel to the opponent and drops the count from 3 to 2. The enemy bar
        /// on a loss or draw brings one from the opponent.
        /// </summary>
        private void OnHealthControllerHalfHpLeft(bool isPlayer)
        {
            if (_oilDelta > 0)
            {
                if (isPlayer)
                {
                    if (_result == CombatResultTypeEnum.Win)
                    {
                        StartCoroutine(BarrelFly(BarrelFlightType.ToOpponent));
                        SetBarrelCount(2);
                    }
                }
                else
                {
                    if (_result == CombatResultTypeEnum.Lose || _result == CombatResultTypeEnum.Draw)
                    {
                        StartCoroutine(BarrelFly(BarrelFlightType.FromOpponent));
                    }
                }
            }
        }

        private void OnHealthControllerHpIsOver(bool isPlayer)
        {
        }

        /// <summary>
        /// Each bar adds its own flag. Until both are set, a finished bar plays the Win, Lose or
        /// Draw state, with the win effect on a win. Once both are set, a win or loss goes to the
        /// rank step only for oil 0 or at least 3; oil 1 or 2 reaches it through
        /// OnBarrelFlyFinished. A draw plays Draw again.
        /// </summary>
        private void OnHealthControllerCompleted(bool isPlayer)
        {
		    Debug.Log("health completed for " + (isPlayer ? "player" : "enemy"));

            if (isPlayer)
            {
                _healthControllersState |= HealthControllersStateEnum.PlayerHealthControllerFinished;
            }
            else
            {
                _healthControllersState |= HealthControllersStateEnum.EnemyHealthControllerFinished;
            }

            if (_healthControllersState == HealthControllersStateEnum.BothHealthControllersFinished)
            {
                switch (_result)
                {
                    case CombatResultTypeEnum.Win:
                        if (_oilDelta >=3 || _oilDelta == 0)
                        {
                            ShowRank();
                        }
                        break;
                    case CombatResultTypeEnum.Lose:
                        if (_oilDelta >=3 || _oilDelta == 0)
                        {
                            ShowRank();
                        }
                        break;
                    case CombatResultTypeEnum.Draw:
                        _animator.Play(AnimatorDrawKey);
                        break;
                }
            }
            else
            {
                switch (_result)
                {
                    case CombatResultTypeEnum.Win:
                        _animator.Play(AnimatorWinKey);
                        winEffect.SetActive(true);
                        break;
                    case CombatResultTypeEnum.Lose:
                        _animator.Play(AnimatorLoseKey);
                        break;
                    case CombatResultTypeEnum.Draw:
                        _animator.Play(AnimatorDrawKey);
                        break;
                }
            }
        }

        /// <summary>
        /// A zero rank change ends at once with the close button. Otherwise the rank text jumps
        /// from the pre-battle value set by SetPlayerUiData to the current rank, ChangeRank plays,
        /// and a 2.5 s delayed coroutine shows the close button regardless.
        /// </summary>
        private void ShowRank()
        {
            Debug.Log("Show rank");
            if (_rankDelta == 0)
            {
                ShowButtonClose();
            }
            else
            {
	            _textPlayerRank.text = GameCore.Instance.UserStorage.Rank.ToString();
                _animator.Play(AnimatorChangeRankKey);
                StartCoroutine(FailsafeButtonCloseShow(2.5f));
            }
        }

        /// <summary>
        /// Makes the background fully transparent and collapses every content block to scale zero
        /// before deactivating. Show reverses this with 0.82 alpha and unit scale.
        /// </summary>
        public void Hide()
        {
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, 0f);
            _enemyLague.localScale = Vector3.zero;
            _enemyUserData.localScale = Vector3.zero;
            _playerTextVs.localScale = Vector3.zero;
            _playerLagueOld.localScale = Vector3.zero;
            _playerLagueNew.localScale = Vector3.zero;
            _playerUserData.localScale = Vector3.zero;
            _rewardCoins.localScale = Vector3.zero;
            _rewardOil.localScale = Vector3.zero;
            _buttonOk.localScale = Vector3.zero;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, 0.82f);
            _enemyLague.localScale = Vector3.one;
            _enemyUserData.localScale = Vector3.one;
            _playerTextVs.localScale = Vector3.one;
            _playerLagueOld.localScale = Vector3.one;
            _playerLagueNew.localScale = Vector3.one;
            _playerUserData.localScale = Vector3.one;
            _rewardCoins.localScale = Vector3.one;
            _rewardOil.localScale = Vector3.one;
            _buttonOk.localScale = Vector3.one;
            gameObject.SetActive(true);
        }
    }
}

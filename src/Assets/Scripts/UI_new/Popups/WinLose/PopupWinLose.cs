/*
 * Shows the battle result popup. OnInit sets the music, title, island building, text colours,
 * reward count-up settings, league icon, player name and rank change, and logs that the result was
 * shown. Coins and fuel count up in FixedUpdate once RunRewardIncrement sets their flags. Each
 * counter waits its own delay, adds its step and clamps at the target. SelfClose loads the menu
 * scene and logs the close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;

namespace Assets.Scripts.UI_new.Popups.WinLose
{
    public class PopupWinLose : PopupBase
    {
        [SerializeField]
        private Text _txtTitle;

        [Header("Building images")]
        [SerializeField]
        private Transform _buildingAnchor;

        [SerializeField]
        private BuildingPrefabDataStorage _buildingSpritesDataStorage;
        
        [Header("PlayerData")]
        [SerializeField]
        private Text _txtPlayerName;

        [SerializeField]
        private Image _imageClan;

        [SerializeField]
        private Image _imageLeague;

        [SerializeField]
        private Text _txtRank;

        [Header("Rewards")]
        [SerializeField]
        private Text _txtRewardsTit;

        [SerializeField]
        private Text _txtCoinsCount;

        [SerializeField]
        private Text _txtFuelCount;

        [Header("Alpha")]
        [SerializeField]
        private Image _imageDarkAlpha;

	    [Header("Animations")]
	    [SerializeField]
	    private Animator _animator;
		
        [Header("Text colors")]
        [SerializeField]
        private Color _textColorWin;

        [SerializeField]
        private Color _textColorLose;

        [Header("League icons")]
        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;

        [Header("Audio")]
        [SerializeField]
        private AudioSource _audioSource;
        [SerializeField]
        private AudioClip _audioClipWin;
        [SerializeField]
        private AudioClip _audioClipLose;

        /// <summary>
        /// Animator trigger fired in Awake, so the open animation starts before OnInit fills the
        /// data.
        /// </summary>
        private const string AnimatorKeyOpen = "OpenPopup";

        #region Rewards

        /// <summary>
        /// Count-up state for coins and fuel: the shown total, target, per-step amount, planned
        /// steps, the delay between steps and the time gathered toward it.
        /// </summary>
        private int _totalCoins = 0;
        private int _totalFuel = 0;
        private int _targetCoins = 0;
        private int _targetFuel = 0;
        private int _coinsIncrementStep = 0;
        private int _fuelIncrementStep = 0;
        private bool _canIncrementCoins = false;
        private bool _canIncrementFuel = false;
        private int _totalCoinsIncrementSteps = 0;
        private int _totalFuelIncrementSteps = 0;
        private int _coinsIncrementStepsCount = 0;
        private int _fuelIncrementStepsCount = 0;
        private float _coinsIncrementDelay = 0;
        private float _fuelIncrementDelay = 0;
        private float _coinsIncrementTime = 0;
        private float _fuelIncrementTime = 0;
        /// <summary>
        /// Whole count-up length in seconds, shared by coins and fuel.
        /// </summary>
        private float _incrementTime = 0.3f;

        #endregion

        private void Awake()
        {
            _animator.SetTrigger(AnimatorKeyOpen);
        }

        /// <summary>
        /// Inside FixedUpdate Unity's Time.deltaTime returns the fixed step, so each counter
        /// gathers one fixed step per call.
        /// </summary>
        private void FixedUpdate()
        {
            IncrementCoinsValue();
            IncrementFuelValue();
        }

        protected override void OnInit(PopupInitArgs args)
        {
			PopupWinLoseInitArgs initArgs = args as PopupWinLoseInitArgs;
            if (initArgs == null)
            {
                return;
            }

            UpdateUiData(initArgs);
            // The combat id comes from the battle manager, so the shown and closed events share
            // the same id.
            GameCore.Instance.Analytics.LogShowCombatResult(GameCore.Instance.BattleManager.CombatId);
		}

		protected override void SelfClose()
	    {
			// The menu scene load comes before the close is logged.
			GameCore.Instance.RunMenuScene();
            GameCore.Instance.Analytics.LogCloseCombatResult(GameCore.Instance.BattleManager.CombatId);
		}

        private void UpdateUiData(PopupWinLoseInitArgs e)
        {
            PlayMusic(e.Result);
            SetTitleText(e.Result);
            SetBuilding(e.Result);
            SetTextColor(e.Result);
            CalculateIncrementSteps(e.CoinsDelta, e.FuelDelta);
            _imageLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(GameCore.Instance.UserStorage.League);
            _txtPlayerName.text = GameCore.Instance.UserStorage.UserName;
            // Zero shows a bare "0"; other values get the localized label, and a plus sign only
            // when positive, since negatives already carry their minus, e.g. "+12 Rank" or "-5
            // Rank".
            if (e.RankDelta == 0)
            {
                _txtRank.text = "0";
            }
            else
            {
                _txtRank.text = String.Format("{0}{1} {2}", e.RankDelta > 0 ? "+" : String.Empty, e.RankDelta,
                GameCore.Instance.LanguageManager.GetTextValue("Popup_WinLose_Text_Rank"));
            }
        }

        private void PlayMusic(CombatResultTypeEnum result)
        {
            if (result == CombatResultTypeEnum.Win)
            {
                _audioSource.clip = _audioClipWin;
            }
            else
            {
                _audioSource.clip = _audioClipLose;
            }

            _audioSource.Play();
        }

        private void SetBuilding(CombatResultTypeEnum result)
        {
            var buildingPrefabData =
                _buildingSpritesDataStorage.GetBuildingPrefabDataByIslandId(GameCore.Instance.IslandManager.CurrentIsland.Id);
            // With no building data for the current island, no building is shown.
            if (buildingPrefabData == null)
            {
                return;
            }

            GameObject building = null;

            switch (result)
            {
                case CombatResultTypeEnum.Win:
                    building = Instantiate(buildingPrefabData.BuildingWinPrefab, _buildingAnchor);
                    break;
                case CombatResultTypeEnum.Lose:
                    building = Instantiate(buildingPrefabData.BuildingLosePrefab, _buildingAnchor);
                    break;
                // A draw uses the losing building, as it uses the losing colours.
                case CombatResultTypeEnum.Draw:
                    building = Instantiate(buildingPrefabData.BuildingLosePrefab, _buildingAnchor);
                    break;
            }

            // Resets the instance's local position and scale under the anchor.
            building.transform.localPosition = Vector3.zero;
            building.transform.localScale = Vector3.one;
        }

        private void SetTextColor(CombatResultTypeEnum result)
        {
            switch (result)
            {
                case CombatResultTypeEnum.Win:
                    _txtTitle.color = _textColorWin;
                    _txtRank.color = _textColorWin;
                    _txtCoinsCount.color = _textColorWin;
                    _txtFuelCount.color = _textColorWin;
                    break;
                case CombatResultTypeEnum.Lose:
                    _txtTitle.color = _textColorLose;
                    _txtRank.color = _textColorLose;
                    _txtCoinsCount.color = _textColorLose;
                    _txtFuelCount.color = _textColorLose;
                    break;
                // A draw uses the losing colour.
                case CombatResultTypeEnum.Draw:
                    _txtTitle.color = _textColorLose;
                    _txtRank.color = _textColorLose;
                    _txtCoinsCount.color = _textColorLose;
                    _txtFuelCount.color = _textColorLose;
                    break;
            }
        }

        private void SetTitleText(CombatResultTypeEnum result)
        {
            switch (result)
            {
                case CombatResultTypeEnum.Win:
                    _txtTitle.text = GameCore.Instance.LanguageManager.GetTextValue("Popup_WinLose_Text_Title_Win");
                    break;
                case CombatResultTypeEnum.Lose:
                    _txtTitle.text = GameCore.Instance.LanguageManager.GetTextValue("Popup_WinLose_Text_Title_Lose");
                    break;
                case CombatResultTypeEnum.Draw:
                    _txtTitle.text = GameCore.Instance.LanguageManager.GetTextValue("Popup_WinLose_Text_Title_Draw");
                    break;
            }
        }

        private void CalculateIncrementSteps(int coinsDelta, int fuelDelta)
        {
            // Number of fixed steps that fit in the count-up time; with a 0.02 s fixed step this
            // gives 15.
            var stepsCount = (int)(_incrementTime / Time.fixedDeltaTime);

            // A reward smaller than the step count moves one unit per step with the time spread
            // out: 10 coins against 15 steps give 10 steps 0.03 s apart. A zero reward makes the
            // delay a float division by zero, which gives infinity, so that counter never fires.
            if (stepsCount > coinsDelta)
            {
                _totalCoinsIncrementSteps = coinsDelta;
                _coinsIncrementDelay = _incrementTime / coinsDelta;
            }
            else
            {
                _totalCoinsIncrementSteps = stepsCount;
                _coinsIncrementDelay = Time.fixedDeltaTime;
            }

            if (stepsCount > fuelDelta)
            {
                _totalFuelIncrementSteps = fuelDelta;
                _fuelIncrementDelay = _incrementTime / fuelDelta;
            }
            else
            {
                _totalFuelIncrementSteps = stepsCount;
                _fuelIncrementDelay = Time.fixedDeltaTime;
            }

            _targetCoins = coinsDelta;
            _targetFuel = fuelDelta;
            // Rounding up keeps the steps from falling short: 100 coins over 15 steps give 7 per
            // step, which would pass 100 on the last step and is clamped there.
            _coinsIncrementStep = coinsDelta != 0 ? (int) (Mathf.Ceil((float)coinsDelta/_totalCoinsIncrementSteps)) : 0;
            _fuelIncrementStep = fuelDelta != 0 ? (int) (Mathf.Ceil((float)fuelDelta/_totalFuelIncrementSteps)) : 0;
        }

        private void IncrementCoinsValue()
        {
            // Gathers time until the delay is reached, then resets, so one step happens per delay.
            _coinsIncrementTime += Time.deltaTime;
            if (_coinsIncrementTime < _coinsIncrementDelay)
            {
                return;
            }

            _coinsIncrementTime = 0f;
            
            // Adds one step while counting is allowed; an overshoot is set back to the target and
            // stops counting.
            if (_canIncrementCoins && _coinsIncrementStepsCount < _totalCoinsIncrementSteps)
            {
                _totalCoins += _coinsIncrementStep;
                if (_totalCoins > _targetCoins)
                {
                    _totalCoins = _targetCoins;
                    _canIncrementCoins = false;
                }
                // A nonzero total shows with a plus sign, e.g. "+35".
                _txtCoinsCount.text = _totalCoins != 0 ? String.Format("+{0}", _totalCoins) : "0";
            }
            else if (_totalCoinsIncrementSteps == _coinsIncrementStepsCount)
            {
                _canIncrementCoins = false;
            }
        }

        private void IncrementFuelValue()
        {
            // Same timing as the coin counter, using the fuel delay.
            _fuelIncrementTime += Time.deltaTime;
            if (_fuelIncrementTime < _fuelIncrementDelay)
            {
                return;
            }

            _fuelIncrementTime = 0f;

            if (_canIncrementFuel && _fuelIncrementStepsCount < _totalFuelIncrementSteps)
            {
                _totalFuel += _fuelIncrementStep;
                if (_totalFuel > _targetFuel)
                {
                    _totalFuel = _targetFuel;
                    _canIncrementFuel = false;
                }
                // A nonzero total shows with a plus sign, e.g. "+4".
                _txtFuelCount.text = _totalFuel != 0 ? String.Format("+{0}", _totalFuel) : "0";
            }
            else if (_totalFuelIncrementSteps == _fuelIncrementStepsCount)
            {
                _canIncrementFuel = false;
            }
        }

        /// <summary>
        /// Lets both counters start; the totals change from the next fixed updates on.
        /// </summary>
        private void RunRewardIncrement()
        {
            _canIncrementCoins = true;
            _canIncrementFuel = true;
        }
    }
}

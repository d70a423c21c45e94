/*
 * Scene-wide holder for UI assets assigned in the inspector: colors, progress bar and reward
 * sprites, booster backs, a coin effect, per-parameter icons and resource and daily task sounds.
 * It only stores these references; other code reads them through the static instance. Awake
 * publishes the component, and OnDestroy clears it, so instance is null before the first Awake and
 * after the owner is destroyed.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Assets.Scripts.UI_new.Popups.BuyBooster;

public class UIConstants : MonoBehaviour
{
	/// <summary>
	/// Set by whichever UIConstants ran Awake most recently; null until then.
	/// </summary>
	public static UIConstants instance;

	/// <summary>
	/// The fields are public so Unity serializes them for the inspector and callers can read them
	/// straight off instance.
	/// </summary>
	[Header("Menu Card Button Settings")]
	public Color _cardLevelTextColorDefault;
	public Color _cardLevelTextColorDisabled;
	public Sprite _sprtProgressLeft;
	public Sprite _sprtProgressSlider;
	public Sprite _sprtProgressFilledLeft;
	public Sprite _sprtProgressFilledSlider;

	[Header("BoosterBacks")]
	public BoosterBacks[] boosterBacks;

	[Header("Effects")]
	public CoinCollectEffectController coinScatterEffect;

	[Header("DailyTasks")]
	public Sprite oilRewardIconSprite;
	public Sprite coinRewardIconSprite;
	public Sprite premiumRewardIconSprite;
	public Sprite oilRewardSmallBadgeSprite;
	public Sprite coinRewardSmallBadgeSprite;
	public Sprite premiumRewardSmallBadgeSprite;
	public Sprite cardRewardSmallBadgeSprite;
	public Sprite dailyTaskNormalBg;
	public Sprite dailyTaskReadyBg;

    

	[Header("CardTopsOfRarity")] 
	public Sprite[] cardTopsByRarity;

	[Header("Daily Task Progress Bar")] 
	public Sprite dailyTaskProgressBarLeftBlue;
	public Sprite dailyTaskProgressBarMiddleBlue;
	public Sprite dailyTaskProgressBarLeftGreen;
	public Sprite dailyTaskProgressBarMiddleGreen;

	[Header("Resources Sounds")]
	public AudioClip coinGain;
	public AudioClip coinDrop;
	public AudioClip premiumGain;
	public AudioClip premiumDrop;
	public AudioClip oilGain;
	public AudioClip oilDrop;

	[Header("Daily Task Sounds")] 
	public AudioClip dailyTaskMenuAppearSound;
	public AudioClip dailyTaskCancelSound;
	public AudioClip dailyTaskNotificationSound;
	public AudioClip dailyTaskNotificationStarsSound;
	public AudioClip dailyTaskNotificationCompletedSound;
	public AudioClip cardMoveInSound;
	public AudioClip cardMoveOutSound;
	public AudioClip progressBarFillSound;
	public AudioClip timerSound;

	[Header("Parameter View Icons")]
	public Sprite parameterHealthIcon;
	public Sprite parameterDamageIcon;
	public Sprite parameterAttackSpeedIcon;
	public Sprite parameterAttackRangeIcon;
	public Sprite parameterTargetIcon;
	public Sprite parameterUnitIcon;
	public Sprite parameterShieldIcon;
	public Sprite parameterShieldRegenerationIcon;
	public Sprite parameterShieldRegenerationStartIcon;
	
	void Awake() 
	{
		// A later Awake on another UIConstants overwrites this reference.
		instance = this;
	}

	void OnDestroy()
	{
		// Only clears the reference if it still points here, so destroying an older copy does not
		// null out a newer one.
		if (instance == this)
		{
			instance = null;
		}
	}
}

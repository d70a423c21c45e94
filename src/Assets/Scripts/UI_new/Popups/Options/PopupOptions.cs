/*
 * Runs the options popup. OnInit loads the music slider and switches from GameOptions, binds the
 * social-login button to the login and bind states, and shows the formatted support id, which it
 * refreshes on each language change until OnDestroy unsubscribes. The public methods take UI
 * input, write the new value to GameOptions or open a localized web page, and most of them also
 * log an analytics event. SupportId splits the stored 32-bit id into two hex halves, which both
 * the label and the support link use.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.System;
using Assets.Scripts.UI_new.Localization;
using Assets.Scripts.UI_new.Popups.ChangeName;


namespace Assets.Scripts.UI_new.Popups.Options
{
    public class PopupOptions : PopupBase
    {
        [SerializeField]
        private Slider _musicVolumeSlider;


        [Header("Switches")] 
        [SerializeField]
        private Switch _switchMusic;
        [SerializeField]
        private Switch _switchSound;
        [SerializeField]
        private Switch _switchEmotions;

        [SerializeField]
        private Button _gcButton;
        [SerializeField]
        private TextMeshProUGUI _gcButtonText;

        [SerializeField]
        private TextMeshProUGUI _userId;
        /// <summary>
        /// Switches are filled before anything else; Switch.SetState does not raise the switch's
        /// change event, so showing stored values writes nothing back and logs nothing.
        /// </summary>
        protected override void OnInit(PopupInitArgs args)
        {
            InitSwitches();
            InitGCButton();

            Debug.Log("Support id: " + GameCore.Instance.UserStorage.supportId);
            _userId.text = LanguageManager.Instance.GetTextValue("Popup_Options_UserId") + SupportId();

            // GameCore outlives the popup, so this subscription must be removed in OnDestroy.
            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;

            GameCore.Instance.Analytics.LogSettingsShow();
        }

        public void OnLanguageChanged(LanguageManager manager)
        {
            _userId.text = LanguageManager.Instance.GetTextValue("Popup_Options_UserId") + SupportId();
        }

        void OnDestroy()
        {
            // Without this, a language change after the popup is gone would still call
            // OnLanguageChanged and write to a destroyed label.
            GameCore.Instance.LanguageManager.OnChangeLanguage -= OnLanguageChanged;
        }

        /// <summary>
        /// Formats the high 16 bits and the low 16 bits as four uppercase hex digits each, joined
        /// by a dash. For example, 0x0012ABCD becomes ID1 = 0x0012 and ID2 = 0xABCD, giving
        /// "0012-ABCD".
        /// </summary>
        public static string SupportId()
        {
            uint ID2 = GameCore.Instance.UserStorage.supportId & 0x0000ffff;
            uint ID1 = GameCore.Instance.UserStorage.supportId >> 16;
            return ID1.ToString("X4") + "-" + ID2.ToString("X4");
        }

        protected override void SelfClose()
        {
            GameCore.Instance.Analytics.LogSettingsClose();
        }

        public void InitGCButton()
        {
            var socialLogin = SocialLogin.instance;
            // The callback gets the latest pair of login state and bind state and restyles the
            // button. The result is kept in the inherited collect field.
            collect = socialLogin.state.MergeBind(socialLogin.bindState, (state, bindState) =>
            {
                // The button can be pressed only while login is Unavailable; in every other state
                // it is disabled and drawn with the grayscale material.
                _gcButton.enabled = state == SocialState.Unavailable;
                _gcButton.GetComponent<Image>().material = _gcButton.enabled ? null : PersistentRefs.instance.grayScaleMat;

                if (state == SocialState.Unavailable)
                {
                    _gcButtonText.GetComponent<LocalizationController>().SetKey("Options_GC_Button_Auth");
                }
                else
                {
                    // Shows "Binded" only when logged in and bound; every other state that is not
                    // Unavailable shows the loading text.
                    if (state == SocialState.LoggedIn && bindState == SocialBindState.Binded)
                    {
                        _gcButtonText.GetComponent<LocalizationController>().SetKey("Options_GC_Button_Binded");
                    }
                    else
                    {
                        _gcButtonText.GetComponent<LocalizationController>().SetKey("Options_GC_Button_Loading");
                    }
                }
            });
        }

        public void ChangeName()
        {
            GameCore.Instance.PopupManager.CreatePopup<PopupChangeName>();
        }

        public void SetNextLanguage()
        {
            string newCode = GameCore.Instance.GameOptions.SetNextLanguage();

            GameCore.Instance.Analytics.LogSettingsLanguage(newCode);
        }

        public void ConnectToFacebook()
        {
        }

        public void InviteFriend()
        {
        }

        public void ContactSupport()
        {
            // The link has the current language code and the formatted support id as its last two
            // path segments.
            Application.OpenURL("https://game-studio.example/support/" 
                + GameCore.Instance.LanguageManager.CurrentlyLoadedCulture.languageCode
                + "/"
                + SupportId());
        }

        public void UpdateMusicVolume()
        {
            // Changes are ignored while music is switched off. The stored volume is the slider
            // value truncated to int (7.9 becomes 7), while analytics gets the raw float.
            if (GameCore.Instance.GameOptions.MusicAvailable)
            {
                GameCore.Instance.GameOptions.SetMusicVolume((int)_musicVolumeSlider.value);
                GameCore.Instance.Analytics.LogSettingsMusicVolume(_musicVolumeSlider.value);
            }
        }

        public void ChangeMusicAvailability(bool isAvailable)
        {
            GameCore.Instance.GameOptions.SetMusicAvailability(isAvailable);
            // Keeps the slider usable only while music is on, as InitSwitches does when the popup
            // opens.
            _musicVolumeSlider.interactable = isAvailable;

            GameCore.Instance.Analytics.LogSettingsMusicSwitch(isAvailable);
        }

        public void ChangeSoundEffectsAvailability(bool isAvailable)
        {
            GameCore.Instance.GameOptions.SetSoundEffectsAvailability(isAvailable);

            GameCore.Instance.Analytics.LogSettingsSoundEffectSwitch(isAvailable);
        }

        public void ChangeVisualEffectsAvailability(bool isAvailable)
        {
            GameCore.Instance.GameOptions.SetVisualEffectsAvailability(isAvailable);
        }

        public void ChangeEmotionsAvailability(bool isAvailable)
        {
            GameCore.Instance.GameOptions.SetEmotionsAvailability(isAvailable);

            GameCore.Instance.Analytics.LogSettingsEmojiSwitch(isAvailable);
        }

        public void ShowConfidentiality()
        {
            string code = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            string url = "https://game-studio.example/";
            // English pages sit at the site root, while other languages get a language folder; for
            // code "de" the result is the root + "de/privacy.html".
            if (code != "en")
            {
                url = url + (code + "/");
            }
            url = url + "privacy.html";

            Application.OpenURL(url);

            GameCore.Instance.Analytics.LogSettingsConfidentiality();
        }

        public void ShowTermsOfUse()
        {
            string code = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            string url = "https://game-studio.example/";
            // Builds the URL the same way as ShowConfidentiality, but ends in "term.html".
            if (code != "en")
            {
                url = url + (code + "/");
            }
            url = url + "term.html";

            Application.OpenURL(url);

            GameCore.Instance.Analytics.LogSettingsTermsOfUse();
        }

        public void ShowGC()
        {
            ShowSocialId();
            GameCore.Instance.Analytics.LogSettingsGameCenter();
        }

        public void ShowSocialId ()
        {
            SocialLogin.instance.Authenticate();
        }

        private void InitSwitches()
        {
            GameOptions options = GameCore.Instance.GameOptions;

            // The slider's value is set while its object is inactive, and then the object is
            // turned back on.
            Utils.SetActiveSafe(_musicVolumeSlider, false);
            _musicVolumeSlider.value = options.MusicVolume;
            Utils.SetActiveSafe(_musicVolumeSlider, true);

            _musicVolumeSlider.interactable = options.MusicAvailable;

            _switchMusic.SetState(options.MusicAvailable);
            _switchSound.SetState(options.SoundEffectsAvailable);
            _switchEmotions.SetState(options.EmotionsAvailable);
        }
    }
}

/*
 * Keeps the player's settings for language, music volume, music on/off, sound effects, visual
 * effects and emotions. It reads them from user storage when constructed and writes all six back
 * whenever a setter runs with saving on. The constructor loads the values, passes the language to
 * the shared language manager, then applies the audio settings with saving off so that startup
 * does not rewrite storage. The audio setters act on the sound manager at once, while the
 * visual-effects and emotions flags are only stored here for other code to read.
 */
using UnityEngine;
using SmartLocalization;
using Assets.Scripts.System.UserData;
using LorbeRen;

namespace Assets.Scripts.System
{
    public class GameOptions
    {
        /// <summary>
        /// Needs GameCore.Instance.LanguageManager to be assigned already, because both the
        /// language change and the index lookup read it. Music availability is applied after the
        /// volume so that a muted setting overrides the volume just sent.
        /// </summary>
        public GameOptions()
        {
            Load();

            GameCore.Instance.LanguageManager.ChangeLanguage(Language);
            // IndexOf gives -1 when the loaded culture is not in the supported list, and
            // SetNextLanguage then turns that into 0.
            _currentLanguageIndex = GetLanguageIndex(GameCore.Instance.LanguageManager.CurrentlyLoadedCulture);

            SetMusicVolume(MusicVolume, false);
            SetMusicAvailability(MusicAvailable, false);
            SetSoundEffectsAvailability(SoundEffectsAvailable, false);
            SetVisualEffectsAvailability(VisualEffectsAvailable, false);
            SetEmotionsAvailability(EmotionsAvailable, false);
        }

        public string Language { get; private set; }
        public int MusicVolume { get; private set; }
        public bool MusicAvailable { get; private set; }
        public bool SoundEffectsAvailable { get; private set; }
        public bool VisualEffectsAvailable { get; private set; }
        public bool EmotionsAvailable { get; private set; }

        public void SetLanguage(string languageCode)
        {
            Language = languageCode;
            GameCore.Instance.LanguageManager.ChangeLanguage(Language);
            Save();
        }

        /// <summary>
        /// Steps to the next supported language and wraps around: with three languages, index 2
        /// goes back to 0. Returns the code the manager reports as loaded after the change rather
        /// than the code passed in.
        /// </summary>
        public string SetNextLanguage()
        {
            if (_currentLanguageIndex < GameCore.Instance.LanguageManager.GetSupportedLanguages().Count - 1)
            {
                _currentLanguageIndex++;
            }
            else
            {
                _currentLanguageIndex = 0;
            }

            SetLanguage(GetLanguageCodeByIndex(_currentLanguageIndex));
            return GameCore.Instance.LanguageManager.CurrentlyLoadedCulture.languageCode;
        }

        /// <summary>
        /// Maps a 0–100 value to a 0–1 gain and squares it, so 50 gives 0.5 and then 0.25, while
        /// 100 stays at 1.
        /// </summary>
        private void SetMusicVolumeWithCorrection(int volume_0_100)
        {
            float f = 1.0f * volume_0_100 / 100;
            f = Mathf.Pow(f, 2);
            SoundManager.SetSoundGroupVolume(SoundGroups.MUSIC, f);
        }

        public void SetMusicVolume(int volume, bool save = true)
        {
            // Clamped to 0..DefaultMusicVolume, so 150 is stored as 100 and -5 as 0.
            MusicVolume = Mathf.Clamp(volume, 0, DefaultMusicVolume);
            SetMusicVolumeWithCorrection( MusicVolume );
            if (save)
            {
                Save();
            }
        }

        public void SetMusicAvailability(bool isAvailable, bool save = true)
        {
            MusicAvailable = isAvailable;
            // Turning music off sends volume 0 to the sound manager but keeps MusicVolume, so
            // switching music back on restores the earlier level.
            SetMusicVolumeWithCorrection( MusicAvailable ? MusicVolume : 0 );
            if (save)
            {
                Save();
            }
        }

        public void SetSoundEffectsAvailability(bool isAvailable, bool save = true)
        {
            SoundEffectsAvailable = isAvailable;
            // Sound effects have no level of their own: the SFX group is set either fully on (1)
            // or off (0).
            var vol = SoundEffectsAvailable ? 1 : 0;
            SoundManager.SetSoundGroupVolume(SoundGroups.SFX, vol);
            if(save) Save();
        }

        public void SetVisualEffectsAvailability(bool isAvailable, bool save = true)
        {
            VisualEffectsAvailable = isAvailable;
            if (save)
            {
                Save();
            }
        }

        public void SetEmotionsAvailability(bool isAvailable, bool save = true)
        {
            EmotionsAvailable = isAvailable;
            if (save)
            {
                Save();
            }
        }

        /// <summary>
        /// Writes every setting, not only the one that changed, then calls PlayerPrefs.Save so the
        /// values are flushed to disk at once.
        /// </summary>
        private void Save()
        {
            UserStorage.SetStringValue(KeyLanguage, Language);
            UserStorage.SetInt32Value(KeyMusicVolume, MusicVolume);
            UserStorage.SetBoolValue(KeyMusicAvailable, MusicAvailable);
            UserStorage.SetBoolValue(KeySoundEffectsAvailable, SoundEffectsAvailable);
            UserStorage.SetBoolValue(KeyVisualEffectsAvailable, VisualEffectsAvailable);
            UserStorage.SetBoolValue(KeyEmotionsAvailable, EmotionsAvailable);

            PlayerPrefs.Save();
        }

        /// <summary>
        /// Each value falls back to its default constant when no stored entry exists. An empty
        /// stored language picks the device's system language when L12n.LanguageCode maps it, and
        /// otherwise DefaultLanguage; the chosen code is not stored until a setter saves.
        /// </summary>
        private void Load()
        {
            Language = UserStorage.GetStringValue(KeyLanguage, string.Empty);
            MusicVolume = UserStorage.GetInt32Value(KeyMusicVolume, DefaultMusicVolume);
            MusicAvailable = UserStorage.GetBoolValue(KeyMusicAvailable, DefaultMusicAvailability);
            SoundEffectsAvailable = UserStorage.GetBoolValue(KeySoundEffectsAvailable, DefaultSoundEffectsAvailability);
            VisualEffectsAvailable = UserStorage.GetBoolValue(KeyVisualEffectsAvailable, DefaultVisualEffectsAvailability);
            EmotionsAvailable = UserStorage.GetBoolValue(KeyEmotionsAvailable, DefaultEmotionsAvailability);

            if (string.IsNullOrEmpty(Language))
            {
                Language = DefaultLanguage;

                if (L12n.LanguageCode.ContainsKey(Application.systemLanguage))
                {
                    Language = L12n.LanguageCode[Application.systemLanguage];
                }

                Debug.LogFormat("language code: {0}", Language);
            }
        }

        /// <summary>
        /// Returns an empty string for an index at or past the end of the supported list.
        /// </summary>
        private string GetLanguageCodeByIndex(int index)
        {
            var list = GameCore.Instance.LanguageManager.GetSupportedLanguages();
            if (index < list.Count)
            {
                return list[index].languageCode;
            }

            return string.Empty;
        }

        private int GetLanguageIndex(SmartCultureInfo code)
        {
            return GameCore.Instance.LanguageManager.GetSupportedLanguages().IndexOf(code);
        }

        private int _currentLanguageIndex;
        private const string DefaultLanguage = "en";
        private const int DefaultMusicVolume = 100;
        private const bool DefaultMusicAvailability = true;
        private const bool DefaultSoundEffectsAvailability = true;
        private const bool DefaultVisualEffectsAvailability = true;
        private const bool DefaultEmotionsAvailability = true;

        /// <summary>
        /// These strings are the storage keys, so renaming one means previously saved values are no
        /// longer found and the defaults apply.
        /// </summary>
        private const string KeyLanguage = "key_game_options_language_key";
        private const string KeyMusicVolume = "key_game_options_music_volume_key";
        private const string KeyMusicAvailable = "key_game_options_music_key";
        private const string KeySoundEffectsAvailable = "key_game_options_sound_effects_key";
        private const string KeyVisualEffectsAvailable = "key_game_options_visual_effects_key";
        private const string KeyEmotionsAvailable = "key_game_options_emotions_key";
    }
}

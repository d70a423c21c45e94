/*
 * Plays a music clip per island through SoundManager and switches it when the island manager
 * reports a selection. Init subscribes to IslandManager.Changed and starts the theme for the
 * current island, and OnDestroy unsubscribes. ChangeTheme remembers the last island and the
 * running sound id, so reselecting the same island keeps the music going, while a new island stops
 * the old sound before its clip is looked up and played.
 */
using System;
using LorbeRen;
using Assets.Scripts.System.Islands;
using UnityEngine;

namespace Assets.Scripts.UI_new.Audio.Menu
{
	public class IslandThemeManager : MonoBehaviour
	{
		[SerializeField] private AudioSource _audioSource;
		[SerializeField] private IslandTheme[] _aIslandThemes;

		[Header("New Year theme"), SerializeField] AudioClip newYearTheme;

		private uint _lastSoundId;
		private IslandIdEnum _lastIslanId = (IslandIdEnum)0xffffffff;

		private void OnDestroy()
		{
			GameCore.Instance.IslandManager.Changed -= OnIslandManagerChanged;
		}
        
		/// <summary>
		/// Call once: each call adds the handler again, and OnDestroy removes only one
		/// subscription.
		/// </summary>
		public void Init()
		{
			GameCore.Instance.IslandManager.Changed += OnIslandManagerChanged;
			var currentIsland = GameCore.Instance.IslandManager.CurrentIsland.Id;
			ChangeTheme(currentIsland);

			_lastIslanId = currentIsland;
		}

		/// <summary>
		/// Only Selected events change the music; other event types are ignored.
		/// </summary>
		private void OnIslandManagerChanged(object sender, IslandmanagerEventArgs e)
		{
			switch (e.EventType)
			{
				case IslandManagerEventType.Selected:
					ChangeTheme(e.IslandId);
					break;
				default:
					break;
			}
		}

        private void ChangeTheme(IslandIdEnum islandId)
        {
            if (_lastIslanId == islandId)
            {
                return;
            }
            _lastIslanId = islandId;
            // The old sound is stopped even when the new island has no clip, which leaves no theme
            // playing.
            SoundManager.StopSound(_lastSoundId);
            _lastSoundId = 0;

            var audioClip = GetAudioClip(islandId);
            if (audioClip != null)
            {
                PlayIslandTheme(audioClip);
            }
        }
        
        private void PlayNewYearTheme(Action<UInt32> onComplete)
        {
			SoundManager.PlaySound(SoundTypes.Music, newYearTheme, null, false, false, -1, 1, _audioSource, onComplete);
        }
        
        private void PlayIslandTheme(AudioClip clip)
        {
        	_lastSoundId = SoundManager.PlaySound(SoundTypes.Music, clip, null, false, true, -1, 1, _audioSource);
        }
        
        private AudioClip GetAudioClip(IslandIdEnum islandId)
        {
            // The first matching entry wins; a missing island logs an error and returns null.
            for (int i = 0; i < _aIslandThemes.Length; i++)
            {
                if (_aIslandThemes[i].IslandId == islandId)
                {
                    return _aIslandThemes[i].AudioClip;
                }
            }

            Debug.LogError("IslandThemeManager. Can not find island theme by id: " + islandId);
            return null;
        }
	}

    /// <summary>
    /// Inspector-filled pairing of an island id with its theme clip, read-only from code.
    /// </summary>
    [Serializable]
    internal class IslandTheme
    {
        [SerializeField] private IslandIdEnum _islandId;
        [SerializeField] private AudioClip _audioClip;

        public IslandIdEnum IslandId { get { return _islandId; } }
        public AudioClip AudioClip { get { return _audioClip; } }
    }
}

/*
 * Runs one pooled audio system: a component keeps a fixed set of AudioSources on a holder object
 * plus a matching array of channels, and static methods play, stop, mute and change the volume of
 * sounds by the id that each play returns. Initialization tears down earlier state, requires an
 * AudioListener on the holder, then fills the source stack and channel array. PlaySound refuses a
 * request when sources or channels run out, the type is reserved, or too many similar sounds
 * started inside the concurrency window. FixedUpdate ends channels whose end time has passed or
 * whose spawner stopped. Each stop returns a pooled source to the stack and fires the completion
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LorbeRen
{
    public class SoundManager : MonoBehaviour, ILoggable, IInitializable, IReusable
    {
        /// <summary>
        /// Set in Awake to the first manager; the static API methods return early or do nothing
        /// while it is null.
        /// </summary>
        public static SoundManager Instance { get; private set; }

        /// <summary>
        /// Linear scan that returns the lowest-index channel whose SoundId is 0, or -1 when every
        /// channel is busy; PlaySound treats -1 as "no channel".
        /// </summary>
        private int GetFreeChannelIndex()
        {
            for (int i = 0; i < _channels.Length; i++)
            {
                if (!_channels[i].isBusy)
                {
                    return i;
                }
            }

            return -1;
        }
        
        #region Объект в меню

        /// <summary>
        /// Read by CreateAudioSources to size both the channel array and the source stack, so a
        /// change takes effect only on the next initialization.
        /// </summary>
        [Range(10, 200)] public int MaxAudioSources = 50;

        /// <summary>
        /// Converted once into _ulongConcurrentTime during initialization, so editing it later has
        /// no effect until the manager initializes again.
        /// </summary>
        [Tooltip("Если аудио клип будет запущен более двух раз в течение заданного интервала (в секундах), " +
                 "то звуки будут считаться запущенными одновременно и их кол-во будет ограничено (зависит от типа звука).")]
        [Range(0, 1f)] public float ConcurrentTime = 0.2f;

        #endregion

        #region const

        /// <summary>
        /// The _soundConfigs table is indexed by casting a SoundTypes value to byte, so its entries
        /// must stay in enum order and this count must cover them.
        /// </summary>
        private const int _constSoundTypesCount = 15; // количество элементов в enum SoundTypes

        #endregion
        
        #region private vars

        /// <summary>
        /// The concurrency window in AATime integer units, so CanPlayConcurrent can subtract it
        /// directly from AATime.intRealTime or AATime.intGameTime.
        /// </summary>
        private UInt64 _ulongConcurrentTime;
        private GameObject _audioSourcesHolder;
        private AudioListener _audioListener;
        /// <summary>
        /// Channel objects persist and are reused; a channel counts as busy while its SoundId is
        /// nonzero.
        /// </summary>
        private SoundChannel[] _channels;
        /// <summary>
        /// Holds the pooled sources not bound to a channel; PlaySound pops from it and
        /// SoundChannel.Stop pushes non-external sources back.
        /// </summary>
        private Stack<AudioSource> _freeAudioSources;

        #endregion


        #region IBaseClass

        string ILoggable.logObjectName => GetType().Name;
        public static string logObjectName => "SoundManager";
        bool ILoggable.logEnableVerbose => false;
        public bool isInitialized { get; private set; }

        public bool isError { get; set; }

        /// <summary>
        /// Uses the main camera's GameObject as the holder. Without a main camera it returns the
        /// result of LOG.RaiseError, and isInitialized stays false.
        /// </summary>
        public bool Initialize()
        {
            ResetComponent();
            isInitialized = false;

            Camera mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return LOG.RaiseError(this, "Can't find main camera.");
            }

            return GeneralInitActions(mainCamera.gameObject);
        }


        /// <summary>
        /// Follows the same sequence as Initialize but with a caller-supplied holder; the old
        /// pooled sources are destroyed and new ones are added to the new holder.
        /// </summary>
        public bool ChangeAudioSourceHolder(GameObject newAudioSourcesHolder)
        {
            ResetComponent();
            isInitialized = false;
            if (newAudioSourcesHolder == null)
            {
                return LOG.RaiseError(this, "New audio sources holder is null!");
            }

            return GeneralInitActions(newAudioSourcesHolder);
        }

        /// <summary>
        /// Shared tail of both init paths. The listener check runs first, so a holder without an
        /// AudioListener never gets AudioSource components added.
        /// </summary>
        private bool GeneralInitActions(GameObject newAudioSourceHolder)
        {
            _audioSourcesHolder = newAudioSourceHolder;

            if (!GetAudioListener() || !CreateAudioSources())
            {
                return false;
            }

            // Reached only after the sources are created; a failed init leaves the previous
            // converted value in place.
            _ulongConcurrentTime = (ulong) AATime.ToInt(ConcurrentTime);

            isInitialized = true;
            return true;
        }

        private bool GetAudioListener()
        {
            // ищем AudioListener среди компонентов камеры
            _audioListener = _audioSourcesHolder.GetComponent<AudioListener>();
            if (_audioListener == null)
            {
                return LOG.RaiseError(this, "Audio source holder does not have an audio listener.");
            }
            return true;
        }

        /// <summary>
        /// Adds MaxAudioSources AudioSource components to the holder, pushes each onto the free
        /// stack and creates one empty channel per source.
        /// </summary>
        private bool CreateAudioSources()
        {
            _channels = new SoundChannel[MaxAudioSources];
            _freeAudioSources = new Stack<AudioSource>(MaxAudioSources);

            // создаём и настраиваем AudioSources
            for (int i = 0; i < MaxAudioSources; i++)
            {
                AudioSource audioSource = _audioSourcesHolder.AddComponent<AudioSource>();
                if (audioSource == null)
                {
                    return LOG.RaiseError(this, "Failed to create audio source " + i);
                }

                _freeAudioSources.Push(audioSource);
                _channels[i] = new SoundChannel();
            }

            return true;
        }

        public bool ResetComponent()
        {
            // Without an Instance, nothing is reset. Pooled sources in the free-source stack are
            // destroyed here; CreateAudioSources makes new ones on the next initialization.
            if (!Instance)
            {
                return false;
            }
            
            isError = false;
            // Runs before the stack is drained: stopping pushes every bound pooled source back
            // first, so those sources are destroyed as well.
            StopAllSounds();
            if (_freeAudioSources != null)
            {
                // External sources never enter the stack, so they are left alone here.
                while (_freeAudioSources.Count > 0)
                {
                    AudioSource pooledSource = _freeAudioSources.Pop();
                    if (pooledSource != null)
                    {
                        Destroy(pooledSource);
                    }
                }
            }
            // With the holder null, FixedUpdate calls Initialize again on its next step if the
            // component is still enabled.
            _audioSourcesHolder = null;
            _audioListener = null;
            _channels = null;
            return true;
        }

        #endregion

        #region IReusable

        public int ObjectPoolIndex { get; set; }

        #endregion

        #region SoundConfig

        /// <summary>
        /// Per-type settings. Each entry is a shared static object, so a MasterVolume change
        /// affects every channel of that type. An entry with Priority 0, which a
        /// default-constructed one has, is reserved: PlaySound refuses it and SetSoundTypeVolume
        /// ignores it.
        /// </summary>
        private class SoundConfig
        {
            public int Priority;
            public float CategoryVolume;
            public float PitchTolerance;
            public int MaxConcurrents;
            public float MasterVolume = 1.0f;

            public bool isReserved => Priority == 0;
        }

        #endregion

        #region SoundChannel

        /// <summary>
        /// Slot for one playing sound; SoundId 0 marks it free. It records the timing and ownership
        /// that FixedUpdate and CanPlayConcurrent inspect.
        /// </summary>
        private class SoundChannel
        {
            public AudioSource AudioSource { get; private set; }
            public bool IsExternalSource { get; private set; }
            public AudioClip AudioClip { get; private set; }
            public bool IsLooped { get; private set; }
            public float ClipVolume { get; private set; }
            public UInt64 StartPlayTime { get; private set; }
            public UInt64 EndPlayTime { get; private set; }
            public SoundTypes SoundType { get; private set; }
            public ISpawner Spawner { get; private set; }
            public bool StopOnSpawnerStop { get; private set; }
            public int SpawnerNameHash { get; private set; }
            public uint SoundId { get; private set; }

            public void Init(AudioSource audioSource, bool isExternalSource, AudioClip audioClip, bool isLooped, float clipVolume, UInt64 startPlayTime,
                UInt64 endPlayTime, SoundTypes soundType,
                ISpawner spawner, bool stopOnSpawnerStop, int spawnerNameHash, Action<uint> onComplete)
            {
                AudioSource = audioSource;
                IsExternalSource = isExternalSource;
                AudioClip = audioClip;
                IsLooped = isLooped;
                StartPlayTime = startPlayTime;
                EndPlayTime = endPlayTime;
                SoundType = soundType;
                Spawner = spawner;
                StopOnSpawnerStop = stopOnSpawnerStop;
                SpawnerNameHash = spawnerNameHash;
                OnComplete = onComplete;

                // Must be assigned before SetVolume: ApplyVolume writes a volume only when isBusy,
                // which needs a nonzero SoundId, and otherwise it would call Stop on the new
                // sound.
                SoundId = AATools.GetUniqueID();
                _isMuted = false;
                SetVolume(clipVolume);
            }

            private Action<uint> OnComplete;
            private bool _isMuted;

            public bool isBusy => SoundId != 0;

            public void SetVolume(float volume)
            {
                ClipVolume = volume;
                ApplyVolume();
            }

            public void SetMute(bool mute)
            {
                _isMuted = mute;
                ApplyVolume();
            }

            /// <summary>
            /// Effective volume is clip volume × category volume × master volume, or 0 while muted.
            /// Example: DeathSFX with category 0.8, master 1 and clip volume 0.5 gives 0.4. On a
            /// free channel or one without a source it calls Stop instead, which returns at once
            /// for a free channel.
            /// </summary>
            public void ApplyVolume()
            {
                if (AudioSource != null && isBusy)
                {
                    SoundConfig cfg = _soundConfigs[(byte) SoundType];
                    AudioSource.volume = _isMuted ? 0.0f : ClipVolume * cfg.CategoryVolume * cfg.MasterVolume;
                }
                else
                {
                    Stop();
                }
            }

            /// <summary>
            /// Repeat calls do nothing once SoundId is 0. SoundId is cleared before the callback
            /// runs, so the callback can start a new sound that reuses this channel. If the source
            /// is already null, the id is still cleared and the callback still fires.
            /// </summary>
            public void Stop()
            {
                if (SoundId == 0)
                {
                    return;
                }

                if (AudioSource != null)
                {
                    AudioSource.Stop();
                    AudioSource.clip = null;

                    // Only pooled sources go back to the manager's stack; an external source is
                    // stopped and released but never pooled.
                    if (!IsExternalSource && Instance != null && Instance._freeAudioSources != null)
                    {
                        Instance._freeAudioSources.Push(AudioSource);
                    }

                    AudioSource = null;
                }

                uint soundId = SoundId;
                SoundId = 0;

                if (OnComplete != null)
                {
                    OnComplete(soundId);
                }
            }
        }

        #endregion

        #region GENERAL

        /// <summary>
        /// A second manager component removes itself immediately, and the first one stays as
        /// Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Each enable rebuilds the pool from scratch through Initialize.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
        }

        private void OnDisable()
        {
            ResetComponent();
            isInitialized = false;
        }
        #endregion

        #region API

        /// <summary>
        /// Воспроизвести один из переданных аудио-клипов, случайным образом выбранный.
        /// </summary>
        public static uint PlayRandomSound(SoundTypes soundType, AudioClip[] clips, ISpawner spawner = null, bool stopOnSpawnerStop = false,
            bool loop = false, float maxPlayTime = 0, float volume = 1, AudioSource externalAudioSource = null, Action<uint> onComplete = null)
        {
            if (clips == null || clips.Length == 0)
            {
                return 0;
            }

            int rndIndex = Random.Range(0, clips.Length);
            return PlaySound(soundType, clips[rndIndex], spawner, stopOnSpawnerStop, loop, maxPlayTime, volume, externalAudioSource, onComplete);
        }

        /// <summary>
        /// Воспроизвести аудио-клип.
        /// </summary>
        /// <param name="soundType">Тип звука.</param>
        /// <param name="clip">Аудио-клип.</param>
        /// <param name="spawner">Спавнер, в котором зарождается этот звук.</param>
        /// <param name="stopOnSpawnerStop">Выключать ли звук, когда спавнер выключается.
        /// Если задано false, звук остаётся даже после того, как его источник удалён.</param>
        /// <param name="loop">Разрешить ли циклическое повторение звука.</param>
        /// <param name="maxPlayTime">Максимальное время воспроизведения звука. 
        /// 0 = не задано. 
        /// -1 = воспроизводить бесконечно (при loop = true).</param>
        /// <param name="volume">Громкость. 1 = нормальная громкость.</param>
        /// <param name="externalAudioSource">Использовать заранее заданный источник звука.</param>
        /// <param name="onComplete">Вызывается с ID звука, когда звук завершается.</param>
        /// <returns>ID запущенного звука. 0 = звук не был воспроизведён.</returns>
        public static uint PlaySound(SoundTypes soundType, AudioClip clip, ISpawner spawner = null, bool stopOnSpawnerStop = false,
            bool loop = false, float maxPlayTime = 0, float volume = 1, AudioSource externalAudioSource = null, Action<uint> onComplete = null)
        {
            if (!Instance)
            {
                return 0;
            }
            
            // A null Instance fails silently above, while an Instance that is not initialized or
            // has an error logs the clip and spawner names.
            if (!Instance.isInitialized || Instance.isError)
            {
                string clipName = clip != null ? clip.name : "n/a";
                string spawnerName = spawner != null ? spawner.logObjectName : "n/a";
                LOG.RaiseError(Instance, "Can't PlaySound while not ready: " + clipName + ", spawner: " + spawnerName);
                return 0;
            }

            if (clip == null || clip.length == 0)
            {
                return 0;
            }

            // An external source skips the pool check, but it still needs a free channel below.
            if (externalAudioSource == null)
            {
                if (Instance._freeAudioSources.Count == 0)
                {
                    // не хватает аудио-источников
                    return 0;
                }
            }

            int channelIndex = Instance.GetFreeChannelIndex();
            if (channelIndex == -1)
            {
                // не хватает свободных каналов
                return 0;
            }

            // The config is fetched before any resource is taken, so a reserved type consumes
            // nothing.
            SoundConfig cfg = _soundConfigs[(byte) soundType];
            if (cfg.isReserved)
            {
                // этот тип звука запрещён к спавну
                return 0;
            }

            if (spawner == null)
            {
                stopOnSpawnerStop = false; // этот параметр не имеет значения, если спавнер не задан
            }

            // A loop without a time limit is kept only when a spawner will stop it. Example: loop
            // true, no spawner and maxPlayTime 0 plays once. With maxPlayTime -1 the loop is kept,
            // because the value is not 0.
            if (loop && !stopOnSpawnerStop && maxPlayTime == 0)
            {
                loop = false;
            }

            // The hash is 0 without a spawner, so CanPlayConcurrent then counts only channels
            // playing the same clip.
            int spawnerNameHash = spawner != null ? spawner.objectNameHash : 0;
            if (!Instance.CanPlayConcurrent(clip, soundType, spawnerNameHash))
            {
                // слишком много звуков такого типа
                return 0;
            }
            

            // The start time uses the clock chosen for this type; FixedUpdate compares EndPlayTime
            // against the same clock.
            UInt64 startPlayTime = GetCurrentTimeForSoundType(soundType);

            // учитываем тональность звука
            float pitch = 1f;
            float clipLenghtMod = clip.length;
            // Pitch is drawn within ±PitchTolerance, and the length is divided by it because a
            // raised pitch plays faster. Example: a 2 s clip at pitch 1.05 lasts about 1.905 s.
            if (cfg.PitchTolerance != 0)
            {
                pitch += Random.Range(-cfg.PitchTolerance, cfg.PitchTolerance);
                clipLenghtMod /= pitch;
            }

            UInt64 endPlayTime;
            // For a loop the expression yields -1, which the cast to UInt64 turns into
            // UInt64.MaxValue, so the timeout never fires and only a spawner stop or StopSound
            // ends it. A non-looped sound ends after its pitch-adjusted length.
            if (maxPlayTime <= 0f)
            {
                // играть целый клип (или бесконечно, если loop задан)
                endPlayTime = (UInt64) (loop ? -1 : (Int64) startPlayTime + AATime.ToInt(clipLenghtMod));
            }
            else
            {
                // играть указанное время (без loop — не дольше клипа)
                endPlayTime = (UInt64) (!loop ? (Int64) startPlayTime + AATime.ToInt(Mathf.Min(maxPlayTime, clipLenghtMod))
                    : (Int64) startPlayTime + AATime.ToInt(maxPlayTime));
            }


            // получаем ресурсы, если есть свободные, и играем звук
            SoundChannel chnl = Instance._channels[channelIndex];
            
            // The ?? pops from the pool only when no external source is given; the pool was
            // checked as non-empty above.
            chnl.Init(externalAudioSource ?? Instance._freeAudioSources.Pop(), 
                externalAudioSource != null, clip, loop, volume, startPlayTime, endPlayTime, soundType,
                spawner, stopOnSpawnerStop, spawnerNameHash, onComplete);
            
            AudioSource audioSource = chnl.AudioSource;
            audioSource.clip = clip;
            audioSource.pitch = pitch;
            // The priority comes from the type's config; Unity treats lower values as more
            // important.
            audioSource.priority = cfg.Priority;
            audioSource.loop = loop;
            
            audioSource.Play();

            return chnl.SoundId;
        }

        /// <summary>
        /// Остановить воспроизведение выбранного аудио-клипа.
        /// </summary>
        public static void StopSound(uint soundId)
        {
            if (Instance == null || soundId == 0 || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.SoundId == soundId)
                {
                    chnl.Stop();
                }
            }
        }

        /// <summary>
        /// Остановить воспроизведение всех аудио-клипов.
        /// </summary>
        public static void StopAllSounds()
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.isBusy)
                {
                    chnl.Stop();
                }
            }
        }


        /// <summary>
        /// Остановить воспроизведение всех аудио-клипов конкретного типа.
        /// </summary>
        public static void StopAllSounds(SoundTypes type)
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.isBusy && chnl.SoundType == type)
                {
                    chnl.Stop();
                }
            }
        }
        
        /// <summary>
        /// Остановить воспроизведение всех аудио-клипов в данной группе.
        /// </summary>
        public static void StopAllSounds(SoundGroups group)
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            SoundTypes[] soundsInGroup = GetSoundTypesFromGroup(group);
            if (soundsInGroup == null)
            {
                return;
            }
            foreach (SoundTypes type in soundsInGroup)
            {
                StopAllSounds(type);
            }
        }


        /// <summary>
        /// Заглушить (или снова включить) звук клипа.
        /// </summary>
        public static void MuteSound(uint soundId, bool mute)
        {
            if (Instance == null || soundId == 0 || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.SoundId == soundId)
                {
                    chnl.SetMute(mute);
                }
            }
        }

        /// <summary>
        /// Заглушить (или снова включить) звук всех клипов.
        /// </summary>
        public static void MuteAllSounds(bool mute)
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.isBusy)
                {
                    chnl.SetMute(mute);
                }
            }
        }

        /// <summary>
        /// Заглушить (или снова включить) звук клипов конкретного типа.
        /// </summary>
        public static void MuteAllSounds(SoundTypes type, bool mute)
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.isBusy && chnl.SoundType == type)
                {
                    chnl.SetMute(mute);
                }
            }
        }

        /// <summary>
        /// Заглушить (или снова включить) звук клипов в данной группе.
        /// </summary>
        public static void MuteAllSounds(SoundGroups group, bool mute)
        {
            if (Instance == null || Instance._channels == null)
            {
                return;
            }
            
            SoundTypes[] soundsInGroup = GetSoundTypesFromGroup(group);
            if (soundsInGroup == null)
            {
                return;
            }
            foreach (SoundTypes type in soundsInGroup)
            {
                MuteAllSounds(type, mute);
            }
        }

        /// <summary>
        /// Выставить громкость конкретного клипа.
        /// </summary>
        /// <param name="soundId">ID запущенного звука.</param>
        /// <param name="volume">громкость клипа в пределах диапазона от 0 до 1.</param>
        public static void SetSoundVolume(uint soundId, float volume)
        {
            if (Instance == null || soundId == 0 || Instance._channels == null)
            {
                return;
            }

            foreach (SoundChannel chnl in Instance._channels)
            {
                if (chnl.SoundId == soundId)
                {
                    chnl.SetVolume(volume);
                }
            }
        }

        /// <summary>
        /// Выставить громкость всех клипом данного типа.
        /// </summary>
        /// <param name="type">Тип звука, для которого необходимо установить громкость.</param>
        /// <param name="volume">Громкость в пределах диапазона от 0 до 1.</param>
        public static void SetSoundTypeVolume(SoundTypes type, float volume, bool apply = true)
        {
            SoundConfig soundType = _soundConfigs[(byte) type];
            if (soundType.isReserved)
            {
                return;
            }
            
            soundType.MasterVolume = volume;

            if (Instance == null || Instance._channels == null)
            {
                return;
            }

            if (apply)
            {
                foreach (SoundChannel chnl in Instance._channels)
                {
                    // Free channels keep their last SoundType and can match here; ApplyVolume on
                    // them just calls Stop, which returns at once.
                    if (chnl.SoundType == type)
                    {
                        chnl.ApplyVolume();
                    }
                }
            }
        }

        /// <summary>
        /// Only MUSIC and SFX are mapped; any other group yields null, which callers treat as "do
        /// nothing".
        /// </summary>
        private static SoundTypes[] GetSoundTypesFromGroup(SoundGroups group)
        {
            switch (group)
            {
                case SoundGroups.MUSIC:
                    return _groupMUSIC;
                case SoundGroups.SFX:
                    return _groupSFX;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Выставить громкость всех клипом данной группы.
        /// </summary>
        /// <param name="group">Группа звуков, для которой необходимо установить громкость.</param>
        /// <param name="volume">Громкость в пределах диапазона от 0 до 1.</param>
        public static void SetSoundGroupVolume(SoundGroups group, float volume)
        {
            SoundTypes[] soundsInGroup = GetSoundTypesFromGroup(group);
            if (soundsInGroup == null)
            {
                return;
            }
            
            foreach (SoundTypes type in soundsInGroup)
            {
                SetSoundTypeVolume(type, volume, soundsInGroup.Length == 1);
            }

            if (soundsInGroup.Length > 1 && Instance != null && Instance._channels != null)
            {
                foreach (SoundChannel chnl in Instance._channels)
                {
                    chnl.ApplyVolume();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// UI, Music, Tutor and Emotion use AATime.intRealTime; every other type, Ambient included,
        /// uses AATime.intGameTime.
        /// </summary>
        private static ulong GetCurrentTimeForSoundType(SoundTypes type)
        {
            switch (type)
            {
                case SoundTypes.UI:
                case SoundTypes.Music:
                case SoundTypes.Tutor:
                case SoundTypes.Emotion:
                    return (ulong) AATime.intRealTime;
                default:
                case SoundTypes.Ambient:
                    return (ulong) AATime.intGameTime;
            }
        }

        /// <summary>
        /// Вернуть true, если количество источников таких звуков не исчерпано.
        /// </summary>
        private bool CanPlayConcurrent(AudioClip clip, SoundTypes soundType, int ownerNameHash)
        {
            int concurrentsCount = 0;
            int maxConcurrent = _soundConfigs[(byte) soundType].MaxConcurrents;

            // проверяем количество одновременных звуков такого типа/такого источника
            UInt64 minStartTime = GetCurrentTimeForSoundType(soundType) - _ulongConcurrentTime;
            for (int i = 0; i < _channels.Length; i++)
            {
                SoundChannel chnl = _channels[i];
                if (chnl.isBusy)
                {
                    // Sounds that started before the window do not count, so a long-running sound
                    // does not block new ones.
                    if (chnl.StartPlayTime < minStartTime)
                    {
                        continue;
                    }

                    if (chnl.AudioClip == clip)
                    {
                        concurrentsCount++;
                    }
                    else if (chnl.SpawnerNameHash != 0
                             && chnl.SpawnerNameHash == ownerNameHash
                             && chnl.SoundType == soundType)
                    {
                        concurrentsCount++;
                    }
                    else
                    {
                        continue;
                    }

                    if (concurrentsCount >= maxConcurrent)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Re-initializes when the holder is missing. On an error, or if still not initialized, the
        /// component disables itself, and its next OnEnable initializes again.
        /// </summary>
        private void FixedUpdate()
        {
            if (_audioSourcesHolder == null)
            {
                Initialize();
            }

            if (isError || !isInitialized)
            {
                enabled = false;
                return;
            }

            for (int i = 0; i < _channels.Length; i++)
            {
                if (!_channels[i].isBusy)
                {
                    continue;
                }

                if (_channels[i].StopOnSpawnerStop)
                {
                    // A null spawner counts as stopped for channels tied to their spawner.
                    if (_channels[i].Spawner == null || _channels[i].Spawner.isSpawnerStopped)
                    {
                        _channels[i].Stop();
                        continue;
                    }
                }

                // останавливаем звук, когда истечёт его время
                if (_channels[i].EndPlayTime <= GetCurrentTimeForSoundType(_channels[i].SoundType))
                {
                    _channels[i].Stop();
                }
                else if (_channels[i].IsExternalSource && _channels[i].AudioSource == null)
                {
                    _channels[i].Stop();
                }
            }
        }
        #endregion

            
        #region SoundTypes & Groups

        /// <summary>
        /// Entries follow SoundTypes order, as the trailing labels show. Default-constructed
        /// entries have Priority 0 and are reserved, so those types never play.
        /// </summary>
        private static SoundConfig[] _soundConfigs = new SoundConfig[_constSoundTypesCount]
        {
            new SoundConfig {Priority = 1, CategoryVolume = 0.8f, PitchTolerance = 0f, MaxConcurrents = 999}, 		// UI
            new SoundConfig {Priority = 1, CategoryVolume = 0.8f, PitchTolerance = 0f, MaxConcurrents = 1}, 		// SoundTypes.Music
            new SoundConfig {Priority = 1, CategoryVolume = 0.5f, PitchTolerance = 0f, MaxConcurrents = 1}, 		// Ambient
            new SoundConfig {Priority = 1, CategoryVolume = 0.8f,  PitchTolerance = 0f, MaxConcurrents = 999}, 	// Tutor
            new SoundConfig {Priority = 1, CategoryVolume = 1f, PitchTolerance = 0f, MaxConcurrents = 999}, 		// Emotion
            new SoundConfig(), 	// UWNotDisplayedFromStart
            new SoundConfig(), 	// UWSpawnSFX
            new SoundConfig(), 	// UWDespawnSFX
            new SoundConfig(), 	// UWClosedSFX
            new SoundConfig(), 	// UWEmotion
            new SoundConfig {Priority = 2, CategoryVolume = 0.8f, PitchTolerance = 0.05f, MaxConcurrents = 1}, 	// DeploySFX
            new SoundConfig {Priority = 4, CategoryVolume = 0.8f, PitchTolerance = 0.05f, MaxConcurrents = 1}, 	// DeathSFX
            new SoundConfig {Priority = 255, CategoryVolume = 0.5f, PitchTolerance = 0.05f, MaxConcurrents = 1}, 	// MoveSFX
            new SoundConfig {Priority = 3, CategoryVolume = 0.8f, PitchTolerance = 0.05f, MaxConcurrents = 1}, 	// AttackSFX
            new SoundConfig {Priority = 5, CategoryVolume = 0.8f, PitchTolerance = 0.05f, MaxConcurrents = 1} 	// DamageSFX
        };

        /// <summary>
        /// Music forms its own group; SFX lists the nine non-reserved types other than Music.
        /// </summary>
        private static SoundTypes[] _groupMUSIC = new SoundTypes[]{SoundTypes.Music};
        private static SoundTypes[] _groupSFX = new SoundTypes[] { 
            SoundTypes.UI, SoundTypes.Ambient, SoundTypes.Tutor, SoundTypes.Emotion,
            SoundTypes.DeploySFX, SoundTypes.DeathSFX, SoundTypes.MoveSFX, SoundTypes.AttackSFX, SoundTypes.DamageSFX
        };
        #endregion
    }
}

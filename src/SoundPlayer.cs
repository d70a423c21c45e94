/*
 * Plays a list of clips through SoundManager, in sequence or at random. When a sound ends, the
 * completion callback can start the next clip while the component stays enabled. A stop flag
 * separates an explicit Stop from a sound ending on its own.
 */
using System;
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    public void Play()
    {
        _stopRequested = false;
        if (Sounds == null || Sounds.Length == 0)
        {
            return;
        }

        AudioSource audioSource = null;
        if (CustomAudioSource != null)
        {
            audioSource = CustomAudioSource;
        }

        // The counter cycles through the list: 3 clips and counter 4 give index 1. The counter
        // also advances in random mode.
        int index = _counter % Sounds.Length;
        if (RandomOrder)
        {
            index = UnityEngine.Random.Range(0, Sounds.Length);
        }

        AudioClip clip = Sounds[index];
        // No spawner is passed, so PlaySound drops a loop whose MaxSoundTime is 0; OnValidate sets
        // -1 to keep the loop. A return of 0 means no callback will come, so the chain ends.
        _soundId = LorbeRen.SoundManager.PlaySound(SoundType, clip, null, false, LoopSound, MaxSoundTime, Volume, audioSource, OnComplete);

        _counter++;
    }

    private void OnComplete(uint soundId)
    {
        // The callback can arrive after the component is destroyed; Unity's overloaded == makes a
        // destroyed object compare equal to null.
        if (this == null || this.gameObject == null)
        {
            return;
        }

        _soundId = 0;

        // When a sound ends, the next one plays only while the component is enabled and
        // PlayOnceAndStop is off. Stopping through StopSound also ends here but does not start the
        // next clip.
        if (_isEnabled && !PlayOnceAndStop && !_stopRequested)
        {
            Play();
        }
    }

    public void Stop()
    {
        // Set before StopSound because the stop fires OnComplete synchronously, and the flag keeps
        // it from starting the next clip.
        _stopRequested = true;
        if (_soundId != 0)
        {
            LorbeRen.SoundManager.StopSound(_soundId);
        }
    }

    private void OnEnable()
    {
        _isEnabled = true;
        if (PlayOnEnable)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        _isEnabled = false;
        if (StopOnDisable)
        {
            Stop();
        }
    }

    /// <summary>
    /// Keeps LoopSound and MaxSoundTime consistent and pushes Volume to the current sound; with
    /// _soundId 0, SetSoundVolume returns immediately.
    /// </summary>
    private void OnValidate()
    {
        if (LoopSound && MaxSoundTime == 0)
        {
            MaxSoundTime = -1;
        }
        else if (!LoopSound && MaxSoundTime < 0)
        {
            MaxSoundTime = 0;
        }

        LorbeRen.SoundManager.SetSoundVolume(_soundId, Volume);
    }

    [Range(0, 2.0f)] [Tooltip("Громкость звука. 1 = нормальная громкость")]
    public float Volume = 1f;

    [Tooltip("Запустить звук при включении объекта.")]
    public bool PlayOnEnable;

    [Tooltip("Остановить звук при выключении объекта.")]
    public bool StopOnDisable;

    [Tooltip("Тип (категория) звука, который будет проигрываться.")]
    public LorbeRen.SoundTypes SoundType;

    [Tooltip("Воспроизвести один звук и завершить работу. " +
             "Иначе звуки из списка будут продолжать воспроизводиться.")]
    public bool PlayOnceAndStop;

    [Tooltip("Воспроизводить в случайном порядке.")]
    public bool RandomOrder;

    [Tooltip("Чтобы разрешить бесконечный цикл одного звука, задайте Max Play Time = -1.")]
    public bool LoopSound;

    [Tooltip("Максимальное время воспроизведения звука. " +
             "\n0 = не задано. " +
             "\n-1 = разрешить бесконечный цикл.")]
    public float MaxSoundTime;

    [Tooltip("Если источник не задан, Sound Manager будет использовать один из своих источников.")]
    public AudioSource CustomAudioSource;

    public AudioClip[] Sounds;

    private uint _soundId;
    private int _counter;
    private bool _isEnabled;
    private bool _stopRequested;
}

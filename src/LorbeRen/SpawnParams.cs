/*
 * Option groups for a spawned object. Spawner-side rules cover child parenting, skip-if-alive,
 * kill on stop, sector limits and a spawn cap; common settings cover lifetime, rotation, particle,
 * atlas animator and sound control. Each group carries a flags mask choosing which of its options
 * the inspector shows, with named presets per kind of spawned object. The public constructor
 * builds both groups and fills their masks, and SpawnerOptions.CanSpawn applies the alive and
 * sector rules to one spawn attempt.
 */
using System;
using UnityEngine;

namespace LorbeRen
{
    [Serializable]
    public class SpawnParams
    {
        public SpawnerOptions SpawnerOpt;
        public CommonOptions CommonOpt;



        /// <summary>
        /// Outside code cannot use the parameterless form; the public constructor always creates
        /// both option objects.
        /// </summary>
        private SpawnParams() { }



        /// <summary>
        /// By default every spawner option is hidden, only the lifetime option is shown and the
        /// lifetime is set to 1 second. The RotationParams fields stay null.
        /// </summary>
        public SpawnParams(ShowSpawnerOptions showSpawnerOptions = ShowSpawnerOptions.HideAll, ShowCommonOptions showCommonOptions = ShowCommonOptions.GOLifeTime)
        {
            SpawnerOpt = new SpawnerOptions();
            SpawnerOpt.__showInInspector = showSpawnerOptions;

            CommonOpt = new CommonOptions();
            CommonOpt.__showInInspector = showCommonOptions;
            CommonOpt.GOLifeTime = 1;
        }



        /// <summary>
        /// Configures which options should be visible in inspector for particular spawned object.
        /// </summary>
        [Flags]
        public enum ShowSpawnerOptions
        {
            HideAll = 0,
            SpawnAsChild = 1 << 0,
            SkipIfAlive = 1 << 1,
            KillOnSpawnerStop = 1 << 2,
            UseAnimatorAsSpawner = 1 << 3,
            SpawnInSector = 1 << 4,
            MaxSpawns = 1 << 5,
            /// <summary>
            /// ShowAll combines all six flags; the For... members are presets, so several of them
            /// share one value.
            /// </summary>
            ShowAll = SpawnAsChild | SkipIfAlive | KillOnSpawnerStop | UseAnimatorAsSpawner | SpawnInSector | MaxSpawns,
            ForSpawnEvent = ShowAll,
            ForSpawnedObject = HideAll,
            ForSpawnedProjectile = HideAll,
            /// <summary>
            /// Child variants of projectiles and beams expose only the parenting and kill-on-stop
            /// toggles.
            /// </summary>
            ForSpawnedProjectileChild = SpawnAsChild | KillOnSpawnerStop,
            ForSpawnedBeam = HideAll,
            ForSpawnedBeamChild = SpawnAsChild | KillOnSpawnerStop
        }



        [Serializable]
        public class SpawnerOptions
        {
            /// <summary>
            /// Holds the visibility mask set by the SpawnParams constructor; the mask itself is
            /// hidden from the inspector.
            /// </summary>
            [HideInInspector]
            public ShowSpawnerOptions __showInInspector;

            [Tooltip("Инстанцировать дочерний геймобжект. По умолчанию инстанцируется как самостоятельный объект.")]
            public bool SpawnAsChild;

            [Tooltip("Не выполнять спавн, если еще жив объект, инстанцированный в предыдущем цикле.")]
            public bool SkipIfAlive;

            [Tooltip("Уничтожать инстанцированные геймобжекты при остановке компонента AASpawn (при выключении анимационного состояния).")]
            public bool KillOnSpawnerStop;
            [Tooltip("Использовать аниматор в качестве спавнера. Заспавненный объект будет уничтожаться при полной остановке аниматора (если включен KillOnSpawnerStop). Иначе объект будет уничтожаться при остановке данного анимационного состояния.")]
            public bool UseAnimatorAsSpawner;

            [Tooltip("Выполнять спавн только при углах ориентации объекта в заданном секторе.")]
            public bool SpawnInSector;
            [Range(0, 360), Tooltip("Начальный угол (включительно). Отсчет выполняется от 6 часов против часовой стрелки.")]
            public float StartAngle;
            [Range(0, 360), Tooltip("Конечный угол (не включительно). Отсчет выполняется от 6 часов против часовой стрелки.")]
            public float EndAngle;
            [Tooltip("Уничтожать объект при выходе угла ориентации за пределы сектора.")]
            public bool KillOnSectorExit;

            [Tooltip("Максимальное количество спавнов. \n0 = не ограничено.")]
            public int MaxSpawns;

            [Tooltip("Использовать настройки, сохраненные в префабе, который будет инстанцироваться. В этом случае префаб должен иметь компонент AASpawnedObject.")]
            public bool UsePrefabSettings;



            /// <summary>
            /// Returns false when SkipIfAlive is on and the previous instance is active and not
            /// fading, or when SpawnInSector is on and the angle lies outside the sector; otherwise
            /// it returns true. A null instance never blocks the spawn.
            /// </summary>
            public bool CanSpawn(AASpawnedObject instance, float angle)
            {
                // Example: an instance that is deactivated or already fading does not block, so a
                // new spawn can overlap it.
                if (SkipIfAlive &&
                    instance != null &&
                    instance.gameObject.activeSelf &&
                    !instance.isFadingPhase)
                {
                    return false;
                }

                // Sector membership is decided by AAMathf.IsAngleInSector with StartAngle and
                // EndAngle; KillOnSectorExit is not checked here.
                if (SpawnInSector &&
                    !AAMathf.IsAngleInSector(angle, StartAngle, EndAngle))
                {
                    return false;
                }

                return true;
            }
        }



        /// <summary>
        /// Configures which options should be visible in inspector for particular spawned object.
        /// </summary>
        [Flags]
        public enum ShowCommonOptions
        {
            HideAll = 0,
            GOLifeTime = 1 << 0,
            /// <summary>
            /// Only one flag exists, so ShowAll equals GOLifeTime.
            /// </summary>
            ShowAll = GOLifeTime,
            ForSpawnEvent = ShowAll,
            ForSpawnedObject = GOLifeTime,
            ForSpawnedProjectile = HideAll,
            ForSpawnedProjectileChild = GOLifeTime,
            ForSpawnedBeam = HideAll,
            ForSpawnedBeamChild = GOLifeTime
        }



        [Serializable]
        public class CommonOptions
        {
            [HideInInspector]
            public ShowCommonOptions __showInInspector;

            [Tooltip("Время жизни объекта в секундах. Если указан 0 или отрицательное значение, используется время жизни AASettings.DefaultLifeTime. ")]
            public float GOLifeTime;
            /// <summary>
            /// The GameObject, particle start rotation and atlas animator each get their own
            /// RotationParams, so each can rotate by a different method.
            /// </summary>
            [Label("Game Object Rotation")]
            public RotationParams GORotationParams;


            public bool ParticleSystemControl;

            [Tooltip("Длительность затухания системы частиц в секундах. Перед уничтожением системы будет выполнено отключение эмиттеров частиц и выдержан заданный интервал. Это время добавится к LifeTime.")]
            [Range(0, 10)]
            public float PSFadeTime;
            [Label("Start Rotation")]
            public RotationParams PSRotationParams;
            [Label("Scale")]
            public ParticleScaleParams PSScaleParams;



            public bool AtlasAnimatorControl;

            [Tooltip("Название анимационного состояния, которое нужно запустить после спавна объекта.")]
            public string AnimationName;


            [Tooltip("Тип игрока-владельца юнита.")]
            public OwnerTypes AAOwner;
            public RotationParams AARotationParams;



            public SoundTypes SoundType;
            [Tooltip("Остановить звук при остановке спавнера.")]
            [Label("Stop On Spawner Stop")]
            public bool SoundStopOnSpawnerStop;
            [Label("Loop")]
            public bool SoundLooped;
            public AudioClip[] Sounds;
        }
    }
}

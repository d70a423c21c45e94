/*
 * Drives child effects of an animation: the Z start rotation of selected particle systems, and the
 * sorting order and visibility of selected particle and sprite renderers. Initialize records each
 * system's starting rotation multiplier and each renderer's starting sorting order once. Set
 * methods then compute new values from those recorded bases, while
 * AddStartRotationForParticleSystem accumulates on the current angle. Initialize runs its body
 * only once, so later list edits are not picked up. Null list entries are skipped everywhere.
 */
using System;
using UnityEngine;

namespace LorbeRen {
    /// <summary>
    /// Класс управления дочерними анимациями в анимации.
    /// </summary>
    [Serializable]
    public class ChildController: IInitializable, ILoggable {

        #region Поля
        
        /// <summary>
        /// These are indexed in parallel with StartRotationForParticleSystem. Null entries leave
        /// default values that are never used, because the loops skip them.
        /// </summary>
        private ParticleSystem.MainModule[] _particles_MainModules;
        private float[]                     _particles_initial_startRotationMultiplier;
        /// <summary>
        /// Holds the angle last applied by Set or Add, which is the base for the next Add.
        /// </summary>
        private float[]                     _particles_current_startRotationMultiplier;
        private int[]                       _particles_initial_SortingOrder;
        private int[]                       _sprites_initial_SortingOrder;
        
        [Header("Угол поворота частиц")]
        public ParticleSystem[]         StartRotationForParticleSystem = new ParticleSystem[0];
        
        [Header("Порядок отрисовки")]
        public ParticleSystemRenderer[] SortingOrderForParticleSystem = new ParticleSystemRenderer[0];
        public SpriteRenderer[]         SortingOrderForSpriteRenderer = new SpriteRenderer[0];
        #endregion //Поля

        // base.log impl

        string ILoggable.logObjectName {
            get { return this.GetType().Name; }
        }

        bool ILoggable.logEnableVerbose {
            get { return false; }
        }
            
        #region base.iinit
        
        public bool Initialize() {
            
            // A second call returns at once without re-reading the lists or the renderers.
            if (isInitialized) {
                return true;
            }
            
            isInitialized = true;

            _particles_MainModules                     = new ParticleSystem.MainModule[StartRotationForParticleSystem.Length];
            _particles_initial_startRotationMultiplier = new float[StartRotationForParticleSystem.Length];
            for (int i = 0, count = StartRotationForParticleSystem.Length; i < count; i++) {
                if (StartRotationForParticleSystem[i] != null) {
                    _particles_MainModules[i] = StartRotationForParticleSystem[i].main;
                    // The recorded multiplier is the base angle, in radians, that
                    // SetStartRotationForParticleSystem adds to.
                    _particles_initial_startRotationMultiplier[i] = _particles_MainModules[i].startRotationZMultiplier;
                }
            }
            // Starts as a copy of the initial values, so AddStartRotation before any
            // SetStartRotation adds to the initial angle.
            _particles_current_startRotationMultiplier = (float[])_particles_initial_startRotationMultiplier.Clone();

            _particles_initial_SortingOrder = new int[SortingOrderForParticleSystem.Length];
            for (int i = 0, count = SortingOrderForParticleSystem.Length; i < count; i++) {
                ParticleSystemRenderer p = SortingOrderForParticleSystem[i];
                if (p == null) {
                    continue;
                }
                // A null renderer leaves its recorded order at 0. It is never read, because
                // SetSortingOrder skips nulls.
                _particles_initial_SortingOrder[i] = p.sortingOrder;
            }
            
            _sprites_initial_SortingOrder = new int[SortingOrderForSpriteRenderer.Length];
            for (int i = 0, count = SortingOrderForSpriteRenderer.Length; i < count; i++) {
                SpriteRenderer p = SortingOrderForSpriteRenderer[i];
                if (p == null) {
                    continue;
                }
                _sprites_initial_SortingOrder[i] = p.sortingOrder;
            }

            return true;
        }
        
        #endregion //base.iinit
        
        public bool isInitialized {
            get; private set;
        }
        public bool isError {
            get; set;
        }

        public int rotatableParticleSystemsCount {
            get { return StartRotationForParticleSystem.Length; }
        }

        /// <summary>Поворачивает поворотные системы частиц.</summary>
        /// <param name="radians">Любой угол. Изменение этого угла приведет к повороту всех поворотных PS на (initial_angle + radians).</param>
        public void SetStartRotationForParticleSystem(float radians) {
            // Requires Initialize, since the cached arrays are null before it runs.
            for (int i = 0, count = StartRotationForParticleSystem.Length; i < count; i++) {
                ParticleSystem p = StartRotationForParticleSystem[i];
                if (p == null) {
                    continue;
                }
                // The angle is absolute relative to the initial one: with initial 0.5, passing 1
                // gives 1.5. Passing 1 again still gives 1.5, not 2.5.
                float rotation                           = _particles_initial_startRotationMultiplier[i] + radians;
                _particles_current_startRotationMultiplier[i] = rotation;
                _particles_MainModules[i].startRotationZMultiplier = rotation;
            }
        }
        
        //Z-Rotation
        public void AddStartRotationForParticleSystem(float radians) {
            for (int i = 0, count = StartRotationForParticleSystem.Length; i < count; i++) {
                ParticleSystem p = StartRotationForParticleSystem[i];
                if (p == null) {
                    continue;
                }
                // This accumulates: after Set(1) on an initial 0.5 the angle is 1.5, and Add(0.2)
                // then gives 1.7.
                _particles_current_startRotationMultiplier[i] += radians;
                _particles_MainModules[i].startRotationZMultiplier = _particles_current_startRotationMultiplier[i];
            }
        }

        /// <summary>Сдвигает sortingOrder на величину параметра переключателя.</summary>
        /// <param name="sortingOrder">+1 или -1, т.к. сдвигается на этот параметр. sortingOrder и orderInLayer - одно и то же.</param>
        public void SetSortingOrder(int sortingOrder) {
            // The offset is applied to the recorded initial order, not the current one, so
            // repeated calls with +1 do not stack.
            for (int i = 0, count = SortingOrderForParticleSystem.Length; i < count; i++) {
                ParticleSystemRenderer p = SortingOrderForParticleSystem[i];
                if (p == null) {
                    continue;
                }
                // The sum is kept within the 16-bit range -32768..32767. For example, an initial
                // 32767 plus 1 stays 32767.
                p.sortingOrder = Mathf.Clamp(sortingOrder + _particles_initial_SortingOrder[i], short.MinValue, short.MaxValue);
            }
            for (int i = 0, count = SortingOrderForSpriteRenderer.Length; i < count; i++) {
                SpriteRenderer p = SortingOrderForSpriteRenderer[i];
                if (p == null) {
                    continue;
                }
                p.sortingOrder = Mathf.Clamp(sortingOrder + _sprites_initial_SortingOrder[i], short.MinValue, short.MaxValue);
            }
        }

        /// <summary>
        /// Toggles only the sprite renderers in the sorting list. The particle renderers keep their
        /// state.
        /// </summary>
        public void EnableSpriteRenderers(bool state) {
            for (int i = 0, count = SortingOrderForSpriteRenderer.Length; i < count; i++) {
                SpriteRenderer p = SortingOrderForSpriteRenderer[i];
                if (p == null) {
                    continue;
                }
                p.enabled = state;
            }
        }
    }
}

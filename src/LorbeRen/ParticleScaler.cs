/*
 * Initialize walks every ParticleSystem under the object, inactive ones included, and for each
 * module that the parameters switch on records the value it finds together with a closure that
 * writes into that module. ApplyParticlesAltitudeScaling then only replays those closures with a
 * new factor, so the particle systems are searched once per Initialize, not on each scaling call.
 * The recorded list and _params are the state the three public methods share. Scaling does nothing
 * until an Initialize with a non-null object and non-null parameters has run, and again after
 * ResetComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Scales the particle systems of a game object and its children: every value that
    /// ParticleScaleParams selects is kept as found at Initialize and set to that value times
    /// (1 + AltitudeScaleFactor * altitude) * OverallScale. ResetComponent puts the kept values
    /// back, so a pooled object starts unscaled.
    /// </summary>
    public class ParticleScaler
    {
        /// <summary>
        /// One recorded value: the number read at Initialize and the closure that writes a new
        /// number into the module it came from.
        /// </summary>
        private struct ScaledValue
        {
            public float baseValue;
            public Action<float> set;
        }

        private readonly List<ScaledValue> _values = new List<ScaledValue>();
        private ParticleScaleParams _params;

        public bool Initialize(GameObject go, ParticleScaleParams parameters)
        {
            // Restores and forgets whatever an earlier Initialize recorded, so reusing a scaler
            // for another object leaves the first one unscaled. If the check below then fails, the
            // scaler stays empty and scaling does nothing.
            ResetComponent();
            if (go == null || parameters == null)
            {
                return false;
            }
            _params = parameters;

            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Unity's module structs are handles onto their particle system, so setting a
                // property on a captured copy inside a closure still changes the system itself.
                ParticleSystem.MainModule main = ps.main;
                if (parameters.Gravity) { Add(main.gravityModifierMultiplier, v => main.gravityModifierMultiplier = v); }
                if (parameters.StartSize) { Add(main.startSizeMultiplier, v => main.startSizeMultiplier = v); }
                if (parameters.StartSpeed) { Add(main.startSpeedMultiplier, v => main.startSpeedMultiplier = v); }
                if (parameters.Emission)
                {
                    ParticleSystem.EmissionModule emission = ps.emission;
                    Add(emission.rateOverTimeMultiplier, v => emission.rateOverTimeMultiplier = v);
                }
                if (parameters.Shape)
                {
                    ParticleSystem.ShapeModule shape = ps.shape;
                    Add(shape.radius, v => shape.radius = v);
                }
                if (parameters.VelocityOverLifetime)
                {
                    ParticleSystem.VelocityOverLifetimeModule velocity = ps.velocityOverLifetime;
                    // Each axis is recorded on its own, so all three keep their ratios when scaled
                    // by one factor.
                    Add(velocity.xMultiplier, v => velocity.xMultiplier = v);
                    Add(velocity.yMultiplier, v => velocity.yMultiplier = v);
                    Add(velocity.zMultiplier, v => velocity.zMultiplier = v);
                }
                if (parameters.LimitVelocityOverLifetime)
                {
                    ParticleSystem.LimitVelocityOverLifetimeModule limit = ps.limitVelocityOverLifetime;
                    Add(limit.limitMultiplier, v => limit.limitMultiplier = v);
                }
                if (parameters.InheritVelocity)
                {
                    ParticleSystem.InheritVelocityModule inherit = ps.inheritVelocity;
                    Add(inherit.curveMultiplier, v => inherit.curveMultiplier = v);
                }
                if (parameters.ForceOverLifetime)
                {
                    ParticleSystem.ForceOverLifetimeModule force = ps.forceOverLifetime;
                    Add(force.xMultiplier, v => force.xMultiplier = v);
                    Add(force.yMultiplier, v => force.yMultiplier = v);
                    Add(force.zMultiplier, v => force.zMultiplier = v);
                }
                if (parameters.SizeOverLifetime)
                {
                    ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
                    Add(size.sizeMultiplier, v => size.sizeMultiplier = v);
                }
                if (parameters.SizeBySpeed)
                {
                    ParticleSystem.SizeBySpeedModule sizeBySpeed = ps.sizeBySpeed;
                    Add(sizeBySpeed.sizeMultiplier, v => sizeBySpeed.sizeMultiplier = v);
                }
                if (parameters.Collision)
                {
                    ParticleSystem.CollisionModule collision = ps.collision;
                    Add(collision.radiusScale, v => collision.radiusScale = v);
                }
                if (parameters.Trails)
                {
                    ParticleSystem.TrailModule trails = ps.trails;
                    Add(trails.widthOverTrailMultiplier, v => trails.widthOverTrailMultiplier = v);
                }
            }
            return true;
        }

        private void Add(float baseValue, Action<float> set)
        {
            _values.Add(new ScaledValue { baseValue = baseValue, set = set });
        }

        /// <summary>
        /// Altitude in logical cells, as in the z of a logical position.
        /// </summary>
        public void ApplyParticlesAltitudeScaling(float altitude)
        {
            if (_params == null)
            {
                return;
            }
            // The factor is always applied to the recorded base value, so repeated calls do not
            // compound. Example: AltitudeScaleFactor 0.5, altitude 2 and OverallScale 1.2 give (1
            // + 1) * 1.2 = 2.4, and a start size recorded as 0.5 becomes 1.2. With factor 0.5, an
            // altitude of -2 gives a factor of 0.
            float scale = (1f + _params.AltitudeScaleFactor * altitude) * _params.OverallScale;
            for (int i = 0; i < _values.Count; i++)
            {
                _values[i].set(_values[i].baseValue * scale);
            }
        }

        public bool ResetComponent()
        {
            for (int i = 0; i < _values.Count; i++)
            {
                // Writes the recorded values back before forgetting them. With nothing recorded,
                // this only clears _params.
                _values[i].set(_values[i].baseValue);
            }
            _values.Clear();
            _params = null;
            return true;
        }
    }
}

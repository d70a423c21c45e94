/*
 * Maps a charge value to the look of particle effects through curves set in the Inspector.
 * Initialize caches the main modules of the listed particle systems, the renderers of the
 * shader-alpha list, and the ID of the shader colour property. SetCharge then evaluates each curve
 * at the charge and writes the results to max particles, start size, start-colour alpha and
 * material tint alpha. SetCharge requires a prior Initialize; without it, SetCharge logs an error
 * and changes nothing. Null entries in any list are skipped.
 */
using UnityEngine;

namespace LorbeRen {
	/// <summary>
	/// Класс управления зарядкой атаки в анимации.
	/// </summary>
	[System.Serializable]
	public class ChargeController: IInitializable, ILoggable {

		#region поля

		public bool enabled;
		[Header("Количество частиц")]
		[Tooltip("Количество партиклов в зависмости от заряда, заданного по оси X в интервале [0..1]")]
		public AnimationCurve MaxParticles;
		[Header("Размер частиц")]
		[Tooltip("Размер партиклов в зависмости от заряда, заданного по оси X в интервале [0..1]")]
		public AnimationCurve StartSize;
		[Header("Прозрачность частиц")]
		[Tooltip("Прозрачность партиклов в зависмости от заряда, заданного по оси X в интервале [0..1]")]
		public AnimationCurve StartAlpha;
		/// <summary>
		/// Each array is driven by the curve of the same kind. Its indices line up with the cached
		/// module array that Initialize builds from it, so editing a list after Initialize leaves
		/// stale caches until Initialize runs again.
		/// </summary>
		public ParticleSystem[] MaxParticlesForParticleSystem = new ParticleSystem[0];
		public ParticleSystem[] StartSizeForParticleSystem = new ParticleSystem[0];
		public ParticleSystem[] StartAlphaForParticleSystem = new ParticleSystem[0];

		[Header("Прозрачность материала")]
		[Tooltip("Прозрачность материала партиклов в зависмости от заряда, заданного по оси X в интервале [0..1]")]
		public AnimationCurve ShaderAlpha;
		[Tooltip("Имя переменной в шейдере, которая отвечает за цвет текстуры партиклов.")]
		public string         ShaderColorName = "_TintColor";
		public ParticleSystem[]           ShaderAlphaForParticleSystem = new ParticleSystem[0];
		
		private ParticleSystemRenderer[]  _particleRenderers_ShaderAlpha;
		private int                       _shaderColorPID;
		/// <summary>
		/// MainModule is a struct handle that writes through to its particle system, so caching it
		/// avoids fetching p.main on every SetCharge call.
		/// </summary>
		private ParticleSystem.MainModule[] _mainModules_MaxParticles;
		private ParticleSystem.MainModule[] _mainModules_StartSize;
		private ParticleSystem.MainModule[] _mainModules_StartAlpha;

		#endregion //поля

		// base.log impl

		string ILoggable.logObjectName {
			get { return this.GetType().Name; }
		}

		bool ILoggable.logEnableVerbose {
			get { return false; }
		}

		#region base.iinit

		public bool isInitialized { get; private set; }
		public bool isError       { get; set; }
		
		public bool Initialize() {
			// The flags are cleared first. Calling Initialize again rebuilds every cache from the
			// current lists.
			isInitialized = false;
			isError       = false;

            _particleRenderers_ShaderAlpha = new ParticleSystemRenderer[ShaderAlphaForParticleSystem.Length];
            
            for (int i = 0, count = ShaderAlphaForParticleSystem.Length; i < count; i++) {
	            if (ShaderAlphaForParticleSystem[i] != null) {
		            _particleRenderers_ShaderAlpha[i] = ShaderAlphaForParticleSystem[i].GetComponent<ParticleSystemRenderer>();
	            }
            }
            
            // 0 serves as the "no property" marker, so an empty name switches off the
            // material-alpha pass in SetCharge.
            _shaderColorPID  = !string.IsNullOrEmpty(ShaderColorName) ? Shader.PropertyToID(ShaderColorName) : 0;

            _mainModules_MaxParticles = new ParticleSystem.MainModule[MaxParticlesForParticleSystem.Length];
            for (int i = 0, count = MaxParticlesForParticleSystem.Length; i < count; i++) {
	            ParticleSystem p = MaxParticlesForParticleSystem[i];
	            if (p != null) {
		            _mainModules_MaxParticles[i] = p.main;
	            }
            }
			_mainModules_StartSize = new ParticleSystem.MainModule[StartSizeForParticleSystem.Length];
			for (int i = 0, count = StartSizeForParticleSystem.Length; i < count; i++) {
				ParticleSystem p = StartSizeForParticleSystem[i];
				if (p != null) {
					_mainModules_StartSize[i] = p.main;
				}
			}
			_mainModules_StartAlpha = new ParticleSystem.MainModule[StartAlphaForParticleSystem.Length];
			for (int i = 0, count = StartAlphaForParticleSystem.Length; i < count; i++) {
				ParticleSystem p = StartAlphaForParticleSystem[i];
				if (p != null) {
					_mainModules_StartAlpha[i] = p.main;
				}
			}

			isInitialized = true;
			return true;
		}

		#endregion //base.iinit

		/// <summary>Управляет внешним видом эффектов зарядки.</summary>
		/// <param name="chargeValue">[0..1]</param>
		public void SetCharge(float chargeValue) {

			if (!isInitialized) {
				LOG.RaiseError(this, "Not initialized.");
				return;
			}

			for (int i = 0, count = MaxParticlesForParticleSystem.Length; i < count; i++) {
				ParticleSystem p = MaxParticlesForParticleSystem[i];
				if (p == null) {
					continue;
				}
				ParticleSystem.MainModule main = _mainModules_MaxParticles[i];
				// The cast truncates the curve value: 12.7 becomes 12 particles.
				main.maxParticles              = (int)MaxParticles.Evaluate(chargeValue);
			}
            
			for (int i = 0, count = StartSizeForParticleSystem.Length; i < count; i++) {
				ParticleSystem p = StartSizeForParticleSystem[i];
				if (p == null) {
					continue;
				}
				ParticleSystem.MainModule main = _mainModules_StartSize[i];
				main.startSize                 = StartSize.Evaluate(chargeValue);
			}

			for (int i = 0, count = StartAlphaForParticleSystem.Length; i < count; i++) {
				ParticleSystem p = StartAlphaForParticleSystem[i];
				if (p == null) {
					continue;
				}

				float alpha = StartAlpha.Evaluate(chargeValue);

				// p.main.startColor.color.a - such operations mean read-then-write loop: it's slow
				ParticleSystem.MainModule main = _mainModules_StartAlpha[i];
				ParticleSystem.MinMaxGradient c = main.startColor;
				// Only a single-colour start colour gets the new alpha. Gradient and random modes
				// are left untouched.
				if (c.mode == ParticleSystemGradientMode.Color) {
					Color color = c.color;
					color.a = alpha;
					c.color = color;
					main.startColor = c;
				}
			}
			// Skipped entirely when no shader property name was given.
			if (_shaderColorPID != 0) {
				for (int i = 0, count = _particleRenderers_ShaderAlpha.Length; i < count; i++) {
					ParticleSystemRenderer p = _particleRenderers_ShaderAlpha[i];
					if (p == null) {
						continue;
					}
					
					// not the nicest solution... though no way in sight until Set(MaterialProperty Color) is implemented
					Color c   = p.material.GetColor(_shaderColorPID);
					c.a       = ShaderAlpha.Evaluate(chargeValue);
					p.material.SetColor(_shaderColorPID, c);
				}
			}
		}
	}
}

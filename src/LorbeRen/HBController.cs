/*
 * Owns one pooled AAHealthBar for an AtlasAnimator and tracks that object's health and shield
 * values. Initialize must run first. It picks a prefab from AASettings by Type and by the
 * animator's owner, or reuses the current bar when both match, and places and parents it. Until a
 * bar exists, the value setters still work, but calls that go to the bar do nothing. The owner
 * calls AnimationUpdate each tick, and bars are returned to AAObjectPool rather than destroyed.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class HBController : ILoggable
    {
        /// <summary>
        /// Set by Initialize. While it is null or destroyed, positionDependingOnOwner falls back to
        /// Position and Initialize returns false.
        /// </summary>
        [System.NonSerialized]
        public AtlasAnimator RootAnimator;

        /// <summary>
        /// A negative value makes Initialize release any existing bar and report success.
        /// </summary>
        [Tooltip("Типоразмер Health Bar. " +
                 "Заданное число является индексом в массиве AASettings.PlayerHealthBars и EnemyHealthBars. " +
                 "Если задать -1, то Health Bar не будет использоваться.")]
        public int Type;

        [Tooltip("Смещение Health Bar относительно родительского гейм-обжекта.")]
        [SerializeField]
        private Vector2 Position = Vector2.zero;

        [Tooltip("Смещение Health Bar для объекта, принадлежащего противнику. Будет использоваться, если отлична от нуля.")]
        [SerializeField]
        private Vector2 PositionForEnemy = Vector2.zero;

        /// <summary>
        /// Read only when Initialize is called with useCustomPosition set to true.
        /// </summary>
        [System.NonSerialized]
        public Vector2 CustomPosition = Vector2.zero;

        /// <summary>
        /// When this is null, the bar is parented to the animator and the animator's altitude is
        /// added to its y offset.
        /// </summary>
        [Tooltip("Гейм-обжект, к которому нужно прицепить Health Bar при инстанцировании. Если не указан, то родителем будет данный гейм-обжект (AtlasAnimator).")]
        public GameObject Parent;

        [System.NonSerialized]
        [Range(1, 25)]
        [Tooltip("Уровень юнита/здания, который должен отображаться на Health Bar'е.")]
        public int Level = 1;

        [Header("Тестовые параметры")]
        [Tooltip("Максимальное здоровье.")]
        public float MaxHealth = 0f;   // health maximum value

        [Tooltip("Максимальный уровень щита.")]
        public float MaxShield = 0f;   // shield maximum value

        private float __actualHealth = 0;   // текущее значение уровня жизни юнита
        private float __actualShield = 0;   // текущий уровень щита юнита

        // информация о созданном объекте HBInstance
        public AAHealthBar hbInstance { get; private set; }
        /// <summary>
        /// Holds Const.UninitializedInt while no bar exists. Together with _hbInstanceOwner, it
        /// decides whether the next Initialize can reuse the bar.
        /// </summary>
        private int _hbInstanceType = Const.UninitializedInt;
        private OwnerTypes _hbInstanceOwner;

        public Vector2 positionDependingOnOwner
        {
            get
            {
                if (!RootAnimator) return Position;
                // An enemy with PositionForEnemy at (0,0) still gets Position, so zero means "not
                // set".
                if (RootAnimator.owner == OwnerTypes.ENEMY &&
                    PositionForEnemy != Vector2.zero)
                {
                    return PositionForEnemy;
                }
                return Position;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public float ActualHealth
        {
            get { return __actualHealth; }
            private set
            {
                // The clamp uses MaxHealth as it is at set time. With MaxHealth 100, setting 130
                // stores 100 and setting -5 stores 0. With MaxHealth still 0, every value becomes
                // 0.
                value = Mathf.Clamp(value, 0.0f, MaxHealth);
                __actualHealth = value;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public float ActualShield
        {
            get { return __actualShield; }
            private set
            {
                // The shield is only floored at zero. It is not capped by MaxShield.
                if (value < 0.0f) value = 0.0f;
                __actualShield = value;
            }
        }

        #region ILoggable interface implementation

        string ILoggable.logObjectName { get { return this.GetType().Name; } }

        bool ILoggable.logEnableVerbose { get { return false; } }

        #endregion

        // если useCustomPosition равен true, то будет использоваться this.CustomPosition вместо определения
        // позиции через this.positionDependingOnOwner
        public bool Initialize(AtlasAnimator rootAnimator, bool useCustomPosition = false)
        {
            // проверка параметров создаваемого объекта HealthBar
            if (Type < 0)
            {
                // Success is returned without touching RootAnimator, so a negative Type is a valid
                // way to turn the bar off.
                DestroyHBInstance();
                return true;
            }
            RootAnimator = rootAnimator;
            if (!RootAnimator) return false;
            OwnerTypes owner = RootAnimator.owner;

            // разбираемся с ресурсами: существующий объект HBInstance подходит нам?
            // если подходит, то обновляем его поле SortingOrder и уходим (кроме случая useCustomPosition)
            bool reuseInstance = false;
            if (hbInstance != null)
            {
                // Reuse needs both the same size type and the same owner, because the prefab comes
                // from a different array for each owner.
                if (_hbInstanceType == Type && _hbInstanceOwner == owner)
                {
                    hbInstance.ResetComponent();
                    hbInstance.sortingOrder = RootAnimator.sortingOrder;

                    // Without a custom position, the bar keeps its old offset and its own
                    // Initialize is not run again. Only a custom position goes on to reposition
                    // it.
                    if (!useCustomPosition) return true;
                    reuseInstance = true;
                }
                else
                {
                    // старый hbInstance не совпадает по типу и внешности с новым hbInstance - придется уничтожить! :)
                    DestroyHBInstance();
                }
            }

            if (!reuseInstance)
            {
                // выбираем префаб
                if (owner == OwnerTypes.PLAYER)
                    if (Type < 0 || Type >= AASettings.playerHealthBars.Length)
                        return RootAnimator.RaiseError("Player healthBarType is out of range.");
                if (owner == OwnerTypes.ENEMY)
                    if (Type < 0 || Type >= AASettings.enemyHealthBars.Length)
                        return RootAnimator.RaiseError("Enemy healthBarType is out of range.");
                GameObject go = (owner == OwnerTypes.PLAYER) ?
                    AASettings.playerHealthBars[Type] :
                    AASettings.enemyHealthBars[Type];

                if (go == null)
                    return RootAnimator.RaiseError("HealthBar template is missing for owner=" + owner + " Type=" + Type);

                // инстанцируем HealthBar из базового префаба
                GameObject newGo;
                AAHealthBar newInstance = null;
                int poolIndex = 0;
                IReusable avgo;
                // A pool failure returns false without raising an error here.
                if (!AAObjectPool.GetObject(
                        go, typeof(AAHealthBar), this, out newGo, out avgo, out poolIndex)) return false;
                newInstance = avgo as AAHealthBar;

                // When the pooled object lacks the component, it is destroyed rather than put
                // back, so the broken object does not return to the pool.
                if (!newInstance)
                {
                    AATime.SafeDestroy(newGo);
                    return RootAnimator.RaiseError(
                        "AAHealthBar component not found in prefab for owner=" + owner + " Type=" + Type);
                }

                newGo.transform.parent = (Parent == null) ? RootAnimator.transform : Parent.transform;
                // The bar is hidden from the hierarchy and is not saved with the scene or build.
                newGo.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

                hbInstance = newInstance;
            }

            // обновляем позицию и другие параметры
            Vector2 v = useCustomPosition ? CustomPosition : positionDependingOnOwner;
            if (Parent == null)
            {
                // The altitude is added only for the default parent. For example, Position (0,1.5)
                // at altitude 2 gives a base position of (0,3.5).
                v.y += RootAnimator.ActualAltitude;  // учитываем высоту подъема
            }
            hbInstance.basePosition = v;
            // If the bar fails its own setup, it goes back to the pool and the stored type is
            // cleared, so the next call fetches a fresh one.
            if (!hbInstance.Initialize(RootAnimator))
            {
                DestroyHBInstance();
                return false;
            }

            hbInstance.sortingOrder = RootAnimator.sortingOrder;
            // Type and owner are recorded only after a successful setup, so a failed Initialize
            // never leaves a bar marked as reusable.
            _hbInstanceType = Type;
            _hbInstanceOwner = owner;
            return true;
        }

        public void ResetComponent()
        {
            // Health and shield are refilled to their current maximums before the bar resets its
            // own display.
            ActualHealth = MaxHealth;
            ActualShield = MaxShield;
            if (hbInstance) hbInstance.ResetComponent();
        }

        public void Stop()
        {
            if (hbInstance) hbInstance.Stop();
        }

        public void SetHealth(float newActualHealth, float newMaxHealth = -1.0f)
        {
            // A negative maximum keeps the current one. The maximum is set before the value, so
            // the clamp uses the new cap: with max 100, SetHealth(150, 200) stores 150.
            if (newMaxHealth >= 0.0f) MaxHealth = newMaxHealth;
            ActualHealth = newActualHealth;
        }

        public void SetShield(float newActualShield, float newMaxShield = -1.0f)
        {
            if (newMaxShield >= 0.0f) MaxShield = newMaxShield;
            ActualShield = newActualShield;
        }

        public void DamageHealth(float amount = 0.0f, bool highlight = true)
        {
            ActualHealth -= amount;
            // A negative amount heals, within the clamp. The stretch animation runs for any
            // nonzero amount, while zero only highlights.
            Animate(highlight, false, amount != 0.0f);
        }

        public void DamageShield(float amount = 0.0f, bool highlight = true)
        {
            ActualShield -= amount;
            // Works like DamageHealth, except it highlights the shield and the shield has no upper
            // cap.
            Animate(false, highlight, amount != 0.0f);
        }

        // воспроизводит анимацию подсветки и/или сжатия/расширения (при нанесении урона)
        public void Animate(bool highlightHealth = false, bool highlightShield = false, bool damage = false)
        {
            if (hbInstance) hbInstance.Animate(highlightHealth, highlightShield, damage);
        }

        public void ShowHealthInsteadOfShield(bool preferHealth)
        {
            if (hbInstance) hbInstance.showHealthInsteadOfShield = preferHealth;
        }

        private void DestroyHBInstance()
        {
            // Only the type marker is cleared. The stale _hbInstanceOwner cannot cause reuse,
            // because hbInstance is null.
            if (hbInstance) AAObjectPool.PutObject(hbInstance.gameObject, hbInstance, this);
            hbInstance = null;
            _hbInstanceType = Const.UninitializedInt;
        }

        public void AnimationUpdate(int deltaTime)
        {
            if (hbInstance != null)
            {
                // Time is advanced before the animation step, so each frame draws with the new
                // time.
                hbInstance.TimeUpdate(deltaTime);
                hbInstance.AnimationUpdate();
            }
        }
    }
}

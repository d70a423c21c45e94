/*
 * Plays the resource reward for a shop purchase as a stream of particles that fly from a start
 * point to the matching resource pivot, and credits the amount in parts as they land. OnInit picks
 * the particle count, the spawn interval and the per-particle step. FixedUpdate spawns particles
 * at an interval that shrinks with each spawn. Each landed particle adds one step to the user
 * storage, and the last one also adds the remainder and closes the popup. The resource type
 * decides which storage value is read and updated.
 */
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.TakeResourcesFromShop
{
    public class PopupTakeResourcesFromShop : PopupBase
    {
        [Header("UI")]
        [SerializeField] private RectTransform _particlesParent;
        [Header("Data")]
        [SerializeField] private ResourceParticleData[] _partsData;
        [SerializeField] private GameObject _particlePrefab;
        
        private Vector3 _startPos;
        private ProductPartTypeEnum _productPartType;
        private uint _resourcesForAdd;
        private uint _particlesCount;
        private uint _particlesCreated;
        private uint _particlesFinished;
        private uint _resourcesStep;
        /// <summary>
        /// Remainder left after the equal steps; it is credited once, with the last particle.
        /// </summary>
        private int _errorValue;
        
        private System.UserData.UserStorage _userStorage;
        private ResourceParticleData _currentParticleData;
        
        /// <summary>
        /// _updatesDelay is the number of fixed updates between spawns; it drops by one with each
        /// spawn, down to 1.
        /// </summary>
        private uint _updatesDelay;
        private uint _currentUpdate;
        private uint _particlesCreateCount = 1;
        private const uint AnimationTime = 60;

        protected override void OnInit(PopupInitArgs args)
        {
            if (args is PopupTakeResourcesFromShopInitArgs popupArgs)
            {
                _userStorage = GameCore.Instance.UserStorage;
                _startPos = popupArgs.StartPos;
                _productPartType = popupArgs.ProductPartType;
                
                _resourcesForAdd = popupArgs.ResourcesForAdd;
                // At most one particle per resource unit: 3 coins with 10 requested particles give
                // 3 particles.
                _particlesCount = (uint)Mathf.Min((int)popupArgs.ParticlesCount, (int)_resourcesForAdd);
                // Spreads 60 fixed updates over the particles, clamped to 1..10: 30 particles give
                // 2, and 4 particles give 15, clamped to 10.
                _updatesDelay = (uint)Mathf.Clamp(AnimationTime / _particlesCount, 1, 10);
                // Starting equal to the delay makes the first spawn happen on the first fixed
                // update.
                _currentUpdate = _updatesDelay;
                _particlesCreated = 0;
                
                _resourcesStep = _resourcesForAdd/_particlesCount;
                // The current count appears on both sides and cancels out, so this is the division
                // remainder: 100 resources in 30 particles give a step of 3 and a remainder of 100
                // - 90 = 10.
                _errorValue = (int)(GetCurrentResourcesCount() + _resourcesForAdd - (GetCurrentResourcesCount() + _resourcesStep *_particlesCount));
                
                _currentParticleData = GetResourceParticleData(_productPartType);
            }
        }

        protected override void SelfClose()
        {
            _userStorage = null;
        }

        private void FixedUpdate()
        {
            if (_particlesCreated < _particlesCount)
            {
                if (_currentUpdate == _updatesDelay)
                {
                    for (int i = 0; i < _particlesCreateCount; i++)
                    {
                        CreateParticle();
                    }

                    _currentUpdate = 0;
                    // Each spawn shortens the wait by one update, so the stream speeds up until it
                    // reaches the minimum delay of 1.
                    _updatesDelay = (uint)Mathf.Clamp(_updatesDelay - 1, 1, 10);
                }
                else
                {
                    _currentUpdate++;
                }
            }
        }

        private void CreateParticle()
        {
            var particle = Instantiate(_particlePrefab);
            var particleRectTransform = particle.GetComponent<RectTransform>();
            // Parented under _particlesParent and started at zero scale; ResourceParticle.Init
            // then sets the world start position.
            particleRectTransform.SetParent(_particlesParent);
            particleRectTransform.localScale = Vector3.zero;

            var resourceParticle = particle.GetComponent<ResourceParticle>();
            resourceParticle.Init(_currentParticleData.Icon, _startPos, _currentParticleData.Pivot);
            resourceParticle.MoveCompleted += OnParticleMovementCompleted;
            resourceParticle.MoveToTargetPivot();
            
            _particlesCreated++;
        }

        /// <summary>
        /// Returns the first entry with a matching type, or logs an error and returns null.
        /// </summary>
        private ResourceParticleData GetResourceParticleData(ProductPartTypeEnum productPartType)
        {
            for (int i = 0; i < _partsData.Length; i++)
            {
                if (_partsData[i].ProductPartType == productPartType)
                {
                    return _partsData[i];
                }
            }

            Debug.LogError("PopupTakeResourcesFromShop. Can not find resource particle data by product part tupe: " + productPartType);
            return null;
        }

        private void UpdateResouceValue(int value)
        {
            switch (_productPartType)
            {
                case ProductPartTypeEnum.Coins:
                    _userStorage.UpdateCoins(value);
                    break;
                case ProductPartTypeEnum.Oil:
                    _userStorage.AddOil((byte) value);
                    break;
                case ProductPartTypeEnum.Premium:
                    _userStorage.UpdatePremium(value);
                    break;
            }
        }

        private uint GetCurrentResourcesCount()
        {
            switch (_productPartType)
            {
                case ProductPartTypeEnum.Coins:
                    return _userStorage.Coins;
                case ProductPartTypeEnum.Oil:
                    return _userStorage.Oil;
                case ProductPartTypeEnum.Premium:
                    return _userStorage.Premium;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Each landing removes its handler, destroys the particle and credits one step. When the
        /// finished count reaches the particle count, the remainder is credited and the popup
        /// closes.
        /// </summary>
        private void OnParticleMovementCompleted(object sender, global::System.EventArgs e)
        {
            var resourceParticle = sender as ResourceParticle;
            resourceParticle.MoveCompleted -= OnParticleMovementCompleted;
            
            _particlesFinished++;
            Destroy(resourceParticle.gameObject);
            UpdateResouceValue((int)_resourcesStep);

            if (_particlesFinished == _particlesCount)
            {
                UpdateResouceValue(_errorValue);
                Close();
            }
        }
    }
}

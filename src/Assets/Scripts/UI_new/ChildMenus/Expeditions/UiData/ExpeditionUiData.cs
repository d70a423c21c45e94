/*
 * Holds inspector-set display data for one expedition: id, reward icon, shine particle prefab, TV
 * panel background and description layout. It also picks random TV message keys from a serialized
 * list and avoids the previous index unless asked.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData
{
    [Serializable]
    public class ExpeditionUiData : IExpeditionUiData
    {
        [Header("Main")]
        [SerializeField] private uint _id = 0;

        [Header("Reward")]
        [SerializeField] private Sprite _rewardIcon = null;
        [SerializeField] private GameObject _prefabShineParticle = null;

        [Header("Tv panel")]
        [SerializeField] private Sprite _tvBackground = null;
        [SerializeField] private Vector2 _descriptionSize = default;
        [SerializeField] private Vector2 _descriptionPos = default;
        [SerializeField] private int[] _tvMessageKeys = null;

        /// <summary>
        /// Index of the previous pick; -1 matches no index, so the first draw is never rejected.
        /// </summary>
        private int _lastKeyIndex = -1;

        public uint Id => _id;

        public Sprite RewardIcon => _rewardIcon;

        public Sprite TvBackground => _tvBackground;

        public Vector2 DescriptionSize => _descriptionSize;

        public Vector2 DescriptionPos => _descriptionPos;

        public GameObject PrefabShineParticle => _prefabShineParticle;

        public int GetRandomMessageKey(bool canGetLastKey = false)
        {
            int key = -1;

            if (_tvMessageKeys.Length == 0)
            {
                Debug.LogWarning("ExpeditionData. Tv messages is empty.");
                return key;
            }

            // A single key is returned directly, since a redraw could never avoid it;
            // _lastKeyIndex is left unchanged.
            if (_tvMessageKeys.Length == 1)
            {
                return _tvMessageKeys[0];
            }

            // The integer overload excludes the upper bound, so 3 keys give index 0, 1 or 2.
            int index = UnityEngine.Random.Range(0, _tvMessageKeys.Length);

            // Unless the last key is allowed, a draw that hits the last index is thrown away and drawn again by recursion.
            if (!canGetLastKey && index == _lastKeyIndex)
            {
                return GetRandomMessageKey(canGetLastKey);
            }

            _lastKeyIndex = index;
            return _tvMessageKeys[index];
        }
    }
}

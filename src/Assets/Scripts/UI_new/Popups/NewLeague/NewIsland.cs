/*
 * One island entry in the new-league popup: a name label plus an instantiated miniland graphic
 * under a pivot. Init fills in the entry and hides the pivot. Open shows the pivot and fires the
 * Animator's open trigger. IncreaseSpeed raises the Animator's speed. OnOpened raises the Opened
 * event that AnimatedPartIslands listens to, which is how the island sequence moves forward.
 */
using System;
using Assets.Scripts.Islands;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.NewLeague
{
    public class NewIsland : MonoBehaviour
    {
        #region Events

        public event EventHandler Opened;
        
        #endregion

        #region Inspector Vars

        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _textIslandName;
        /// <summary>
        /// Parent of the miniland instance, kept hidden until Open so the graphic only appears with
        /// the animation.
        /// </summary>
        [SerializeField] private RectTransform _islandPivot;
        [SerializeField] private RectTransform _rectTransform;
        
        [Header("Animations")]
        [SerializeField] private Animator _animator;

        [Header("Resizing")] 
        [SerializeField] private GameObject _topEmptyBox;

        #endregion


        #region Animator

        private const string AnimatorKeyOpen = "Open";
        private const string AnimatorKeySpeed = "Speed";
        private const float HighSpeed = 5f;

        #endregion


        #region Properties

        /// <summary>
        /// Height of the entry, read from the root RectTransform's sizeDelta.
        /// </summary>
        public float Height
        {
            get { return _rectTransform.sizeDelta.y; }
        }
        
        #endregion
        

        #region Vars

        /// <summary>
        /// The current miniland instance, destroyed before a new one is created.
        /// </summary>
        private GameObject _miniland;
        
        #endregion

        
        #region Setup Methods

        public void Init(IslandIdEnum islandId, bool topEmptyBoxEnabled)
        {
            SetMiniland(islandId);
            _topEmptyBox.SetActive(topEmptyBoxEnabled);
            
            // The localisation key is "IslandName_" followed by the numeric value of the island
            // id.
            _textIslandName.text = GameCore.Instance.LanguageManager.GetTextValue("IslandName_" + (int)islandId);
            // The pivot is hidden here and shown again in Open.
            _islandPivot.gameObject.SetActive(false);
        }

        public void Open()
        {
            _islandPivot.gameObject.SetActive(true);
            _animator.SetTrigger(AnimatorKeyOpen);
        }

        public void IncreaseSpeed()
        {
            _animator.SetFloat(AnimatorKeySpeed, HighSpeed);
        }
        
        private void OnOpened()
        {
            EventHandler h = Opened;
            if (h != null)
            {
                // Raised with null event args, since listeners only need the sender.
                h(this, null);
            }
        }
        
        private void SetMiniland(IslandIdEnum islandId)
        {
            // Removes any earlier miniland so that repeated Init calls do not pile up graphics
            // under the pivot.
            DestroyImmediate(_miniland);

            _textIslandName.enabled = true;
            _textIslandName.text = GameCore.Instance.LanguageManager.GetTextValue("IslandName_" + (int)islandId);
                    
            IslandGraphicDataStorage.IslandGraphicData data = IslandGraphicDataStorage.GetDataByIslandId(islandId);
            if (data == null)
            {
                // With no graphic data for the island, the entry keeps only its name label.
                return;
            }
            
            GameObject miniland = data.MinilandPrefab;
            if (miniland != null)
            {
                _miniland = Instantiate(miniland);

                Vector3 cachedScale = _miniland.transform.localScale;
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the prefab's scale is put back after reparenting.
                _miniland.transform.SetParent(_islandPivot.transform);
                _miniland.transform.localPosition = Vector3.zero;
                _miniland.transform.localScale = cachedScale;

                LorbeRen.AtlasAnimator atlasAnimator = _miniland.GetComponent<LorbeRen.AtlasAnimator>();
                if (atlasAnimator != null)
                {
                    atlasAnimator.Initialize();
                    // The miniland is only played and activated when it has an AtlasAnimator;
                    // otherwise it keeps the active state of its prefab.
                    atlasAnimator.Play("TRACKER");
                    _miniland.SetActive(true);
                }
            }
        }

        #endregion
    }
}

/*
 * Popup shown while a combat is being searched for. On init it places the island model for the
 * current deck under an anchor, and closing it sends a combat cancel message.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.SearchCombat
{
    public class PopupSearchCombat : PopupBase
    {
        /*****************************************************************/
        /* Properties                                                    */
        /*****************************************************************/

        // Miniland
        [UnityEngine.Header("Miniland")]
        [SerializeField]
        private Transform _minilandAnchor;

        private GameObject _miniland;


        /*****************************************************************/
        /* Methods                                                       */
        /*****************************************************************/

        protected override void OnInit(PopupInitArgs args)
        {
            UpdateMiniland();
        }

        // Cancel search
        protected override void SelfClose()
        {
            MessageManager.Instance.SendMessage(MessageTypeEnum.CombatCancel);
        }


        private void UpdateMiniland()
        {
            // With no current deck, or no graphic data for its island, the method returns before
            // touching the existing model.
            if (GameCore.Instance.CardManager.CurrentDeck == null)
                return;
            var data = Assets.Scripts.Islands.IslandGraphicDataStorage.GetDataByIslandId(GameCore.Instance.CardManager.CurrentDeck.Islandid);
            if (data == null)
                return;

            // The previous model is destroyed at once so that only one instance sits under the
            // anchor.
            DestroyImmediate(_miniland);
            var environmentMilandPrefab = data.MinilandPrefab;

            if (environmentMilandPrefab != null)
            {
                _miniland = Instantiate(environmentMilandPrefab);
                // The prefab's local scale is saved and reapplied after reparenting, because
                // SetParent keeps world scale by default and would change it.
                var scale = _miniland.transform.localScale;
                _miniland.transform.SetParent(_minilandAnchor.transform);
                _miniland.transform.localPosition = Vector3.zero;
                _miniland.transform.localScale = scale;

                var anim = _miniland.GetComponent<LorbeRen.AtlasAnimator>();
                // Only a model that has the animator is initialized, set to play its named clip
                // and activated. Without the animator, the active state is left as the prefab has
                // it.
                if (anim)
                {
                    anim.Initialize();
                    anim.Play("TRACKER");
                    _miniland.SetActive(true);
                }
            }
        }
    }
}

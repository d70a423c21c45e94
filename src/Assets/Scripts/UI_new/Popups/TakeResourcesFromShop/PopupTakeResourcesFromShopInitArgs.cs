/*
 * Carries the values PopupTakeResourcesFromShop reads in OnInit: the world start point, the
 * resource type, the total amount to credit, and the requested particle count, which is capped at
 * that amount.
 */
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.TakeResourcesFromShop
{
    public class PopupTakeResourcesFromShopInitArgs : PopupInitArgs
    {
        public readonly Vector3 StartPos;
        public readonly ProductPartTypeEnum ProductPartType;
        public readonly uint ResourcesForAdd;
        public readonly uint ParticlesCount;

        public PopupTakeResourcesFromShopInitArgs(Vector3 startPos, ProductPartTypeEnum productPartType, uint resourcesCount, uint particlesCount)
        {
            StartPos = startPos;
            ProductPartType = productPartType;
            ResourcesForAdd = resourcesCount;
            ParticlesCount = particlesCount;
        }
    }
}

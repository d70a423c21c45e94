/*
 * Declares per-expedition UI data: an id, two sprites, the size and position of a description, a
 * shine particle prefab, and a method that picks a random message key.
 */
using UnityEngine;


namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData
{
    public interface IExpeditionUiData
    {
        uint Id { get; }

        Sprite RewardIcon { get; }
        Sprite TvBackground { get; }

        Vector2 DescriptionSize { get; }
        Vector2 DescriptionPos { get; }

        GameObject PrefabShineParticle { get; }

        int GetRandomMessageKey(bool canGetLastKey = false);
    }
}

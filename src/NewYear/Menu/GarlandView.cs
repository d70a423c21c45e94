/*
 * Animates garlands: the static ones stay lit, while a single lit dynamic garland steps forward
 * one place on each second tick and wraps around.
 */
using UnityEngine;
using Assets.Scripts.Shared.EventRaiser;

namespace NewYear.Menu
{
    public class GarlandView : ConnectableObject
    {
		[SerializeField] private SpriteRenderer[] staticGarlands;
		[SerializeField] private SpriteRenderer[] dynamicGarlands;

		void Awake()
		{
			SetOnAllStaticGarlands();
			SetOffAllDynamicGarlandsExceptFirst();

			StartAnimation();
		}

		private void SetOnAllStaticGarlands()
		{
			foreach (var garland in staticGarlands)
			{
				garland.gameObject.SetActive(true);
			}
		}

		private void SetOffAllDynamicGarlandsExceptFirst()
		{
			dynamicGarlands[0].gameObject.SetActive(true);

			for (int i = 1; i < dynamicGarlands.Length; ++i)
			{
				dynamicGarlands[i].gameObject.SetActive(false);
			}
		}

		private void StartAnimation()
		{
			// lastIndex trails garlandPointer by one, so with three garlands the ticks light 1, 2,
			// 0, 1, and each tick turns off the garland lit before.
			int lastIndex = 0;
			int garlandPointer = 1;
			collect = ApplicationEvents.secondsPassed.Listen(() =>
			{
				if (garlandPointer >= dynamicGarlands.Length)
				{
					garlandPointer = 0;
				}

				if (lastIndex >= dynamicGarlands.Length)
				{
					lastIndex = 0;
				}

				dynamicGarlands[lastIndex++].gameObject.SetActive(false);
				dynamicGarlands[garlandPointer++].gameObject.SetActive(true);
			});
		}
	}
}

/*
 * CheckHoles walks every Hole in order. Each Hole shows its slot object when the card manager
 * finds user card data for its card id, and hides it otherwise.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Tutor.Addons
{
	// hide dummy card slots in deck, if no cards in deck
	public class TutorHolesChecker : MonoBehaviour
	{
		[SerializeField] private Hole[] _holes;

		public void CheckHoles()
		{
			for (int i = 0; i < _holes.Length; i++)
			{
				_holes[i].CheckHole();
			}
		}
	}

	[Serializable]
	class Hole
	{
		[SerializeField] private GameObject _hole;
		[SerializeField] private CardIdEnum _cardId;

		public void CheckHole()
		{
			// A Hole with no object assigned is skipped without a lookup.
			if (_hole != null)
			{
				var card = GameCore.Instance.CardManager.GetUserCardDataById(_cardId);
				_hole.SetActive(card != null);
			}
		}
	}
}

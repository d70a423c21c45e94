/*
 * Reveals the league's cards one at a time after the section's open animation, waiting 0.05s
 * between cards. Init must receive the list of cards before the reveal starts. A speed-up while
 * cards are being revealed shows all remaining cards at once. A speed-up that comes earlier sets a
 * flag, and the reveal is then skipped entirely when the open animation ends. Both paths end in
 * OnFinished.
 */
using System.Collections.Generic;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
	public class AnimatedPartCards : AnimatedPart
	{
		#region Vars
		
		private List<LeagueInfoCard> _cards;

		private const float _cardShowDelay = 0.05f;
		/// <summary>
		/// Time gathered since the last card was shown. It is reset to zero after each card, so
		/// every card waits at least one full delay.
		/// </summary>
		private float _currentTime;
		/// <summary>
		/// Index of the next card to reveal. InstantlyShowCards starts from it, so cards already
		/// shown are not shown again.
		/// </summary>
		private int _currentCard;
		private bool _openCards;
		private bool _speedIncreased;

		#endregion


		#region Unity Methods

		private void Update()
		{
			if (_openCards)
			{
				if (_currentTime < _cardShowDelay)
				{
					_currentTime += Time.deltaTime;
					return;
				}
				
				// When the index passes the last card, the branch falls through to Finish; an
				// empty list finishes after the first delay.
				if (_currentCard >= 0 && _currentCard < _cards.Count)
				{
					_currentTime = 0f;
					_cards[_currentCard].ShowIcons();
					_currentCard++;
				}
				else
				{
					Finish();
				}
			}
		}

		#endregion

		
		#region Setup Methods

		public override void Init(object sender)
		{
			// The cast yields null if the argument is not a list of LeagueInfoCard.
			_cards = sender as List<LeagueInfoCard>;
		}

		#endregion
		
		
		#region Open Close

		public override void Open()
		{
			PlayAnimationOpen();
		}

		protected override void ProtectedIncreaseSpeed()
		{
			if (_openCards)
			{
				InstantlyShowCards();
			}
			else
			{
				// The open animation has not finished yet, so the flag is remembered and the
				// reveal is skipped once the animation ends.
				_speedIncreased = true;
			}
		}

		protected override void OnAnimationOpenFinished()
		{
			if (_speedIncreased)
			{
				InstantlyShowCards();
			}
			else
			{
				_openCards = true;
			}
		}

		private void InstantlyShowCards()
		{
			for (int i = _currentCard; i < _cards.Count; i++)
			{
				_cards[i].ShowIcons();
			}

			_openCards = false;
			OnFinished();
		}
		
		private void Finish()
		{
			_openCards = false;
			OnFinished();
		}
		
		#endregion
	}
}

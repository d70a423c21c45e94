/*
 * Slides the row of league buttons with DOTween so the chosen league's button lands at x = 0, with
 * each neighbour one Step further out.
 */
using UnityEngine;
using DG.Tweening;
 
namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    public class LeagueButtonsController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform[] _buttons;
 
        [SerializeField]
        private float _moveTime;
 
        private int _currentLeagueNumber;
 
        private const float Step = 75f;
 
        public void LeagueButtonClick(int leagueNumber)
        {
            if (_currentLeagueNumber == leagueNumber)
            {
                return;
            }
 
            MoveLeagueButtons(leagueNumber);
        }
        private void MoveLeagueButtons(int leagueNumber)
        {
            // Tweens carry this GameObject as their id, so killing by that id stops any slide
            // still running before the new ones start.
            DOTween.Kill(gameObject);
 
            for (int i = 0; i < _buttons.Length; i++)
            {
                // Equals ((i + 1) - leagueNumber) * 75: for league 3, index 2 goes to 0, index 0
                // goes to -150 and index 4 goes to 150.
                Vector2 newPosition = new Vector2(-(leagueNumber * Step - (i + 1) * Step), 0f);
                RectTransform button = _buttons[i];
                DOTween.To(() => { return button.anchoredPosition; },
                    x => { button.anchoredPosition = x; }, newPosition, _moveTime).SetId(gameObject);
            }
        }
    }
}

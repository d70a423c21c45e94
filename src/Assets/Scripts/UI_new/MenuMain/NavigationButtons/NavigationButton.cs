/*
 * Passes its click to the NavigationButtonManager and shows its selected state through the
 * Animator's Selected bool, which the manager also sets as menus become visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.MenuMain.NavigationButtons
{
    public class NavigationButton : MonoBehaviour
    {
        private const string AnimatorSelectKey = "Selected";

        [SerializeField] private Animator _animator = default;
        [SerializeField] private NavigationButtonManager _manager = default;

        [SerializeField] public Image badge;

        public void Init() { }

        public void ScrollToMenuChild()
        {
            _manager.OnNavigationButtonClick(this);
        }

        public void SetActive(bool isActive)
        {
            _animator.SetBool(AnimatorSelectKey, isActive);
        }
    }
}

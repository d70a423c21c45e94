/*
 * Each LateUpdate, after UI layout has moved, places the assigned transform at the UI target's
 * world position; it also runs in the editor.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    [ExecuteInEditMode]
    public class ParticleFollower : MonoBehaviour
    {
        [SerializeField]
        private Transform _transform;
        [SerializeField]
        private RectTransform _target;

        private void LateUpdate()
        {
            _transform.position = _target.position;
        }
    }
}

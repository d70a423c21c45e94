/*
 * Animates one resource icon from a start point to a target pivot. x and y are tweened as separate
 * floats over the same second, x with a random ease and y with InCubic, so the path curves
 * differently for each particle. The x tween's update writes both values into the position, and
 * its completion raises MoveCompleted. Scale grows from zero to one in 0.5 s, then shrinks to half
 * over the next 0.5 s.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.TakeResourcesFromShop
{
    public class ResourceParticle : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Image _icon;
        private RectTransform _targetPivot;
        private RectTransform _rectTransform;
        private const float MoveTime = 1f;
        
        private float _posX;
        private float _posY;

        public event EventHandler MoveCompleted;
        private List<Ease> _eases;

        public void Init(Sprite sprite, Vector3 startPos, RectTransform targetPivot)
        {
            _rectTransform = GetComponent<RectTransform>();
            InitEasesList();
            _icon.sprite = sprite;
            _targetPivot = targetPivot;
            _rectTransform.position = startPos;
            _posX = startPos.x;
            _posY = startPos.y;
            _rectTransform.localScale = Vector3.zero;
        }

        public void MoveToTargetPivot()
        {
            DOTween.To(() => _posX, x => { _posX = x; }, _targetPivot.position.x, MoveTime)
                .OnComplete(OnMoveComplete)
                .SetEase(GetEase()).OnUpdate(OnDotWeenUpdate);
            DOTween.To(()=> _posY, x=> { _posY = x; }, _targetPivot.position.y,MoveTime)
                .SetEase(Ease.InCubic);
            DOTween.To(()=> _rectTransform.localScale, x=> { _rectTransform.localScale = x; }, Vector3.one, .5f)
                .OnComplete(OnSizeIncreased)
                .SetEase(Ease.Linear);
        }

        /// <summary>
        /// Runs only from the x tween's update and applies the current y value as well.
        /// </summary>
        private void OnDotWeenUpdate()
        {
            _rectTransform.position = new Vector3(_posX,_posY);
        }

        private void OnMoveComplete()
        {
            MoveCompleted?.Invoke(this,null);
        }

        private void OnSizeIncreased()
        {
            DOTween.To(()=> _rectTransform.localScale, x=> { _rectTransform.localScale = x; }, new Vector3(.5f,.5f), .5f)
                .SetEase(Ease.Linear);
        }

        private void InitEasesList()
        {
            _eases = new List<Ease>
            {
                Ease.InSine,
                Ease.OutSine,
                Ease.InOutSine,
                Ease.InQuad,
                Ease.OutQuad,
                Ease.InOutQuad
            };
        }

        private Ease GetEase()
        {
            return _eases[UnityEngine.Random.Range(0, _eases.Count)];
        }
    }
}

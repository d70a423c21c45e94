/*
 * Inspector settings for one card move: which transform to tween, the destination world position,
 * the duration, delay and ease, the Animator state to play when the move starts, and whether high
 * speed may shorten it.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Assets.Scripts.UI_new.RewardingSystem {
    [Serializable]
    internal class RewardMoveProperties {
        [SerializeField] private RectTransform _movableTransform;
        [SerializeField] private Vector2 _worldPosition;
        [SerializeField] private AnimationClip _animationClip;
        /// <summary>
        /// The default of -1 tells MoveCard to use the animation clip's length instead.
        /// </summary>
        [SerializeField] private float _time = -1;
        [SerializeField] private float _delay;
        [SerializeField] private Ease _ease;
        [SerializeField] private string _trigger;
        [SerializeField] private bool _canIncreaseSpeed;

        public RectTransform MovableTransform => _movableTransform;
        /// <summary>
        /// The stored Vector2 is widened to a Vector3 with z = 0 for the position tween.
        /// </summary>
        public Vector3 WorldPosition => _worldPosition;
        public AnimationClip AnimationClip => _animationClip;
        public float Time => _time;
        public float Delay => _delay;
        public Ease Ease => _ease;
        public string Trigger => _trigger;
        public bool CanIncreaseSpeed => _canIncreaseSpeed;
    }
}

using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Table view animations: a new view slides in from the right to its slot, and a removed view
/// slides out to the left before it is destroyed.
/// </summary>
public class CreateFromRightDestroyToLeft : MonoBehaviour
{
    [SerializeField] private float _distance = 1000f;
    [SerializeField] private float _duration = 0.3f;

    public void OnCreate(ReusableView view)
    {
        var rect = view.rectTransform;
        // The slot is read when the tween starts, after the table has placed the new view.
        float slotX = 0;
        DOTween.To(() => _distance, shift => rect.anchoredPosition = new Vector2(slotX + shift, rect.anchoredPosition.y), 0f, _duration)
            .OnStart(() => slotX = rect.anchoredPosition.x)
            .SetTarget(rect);
    }

    public void DestroyView(ReusableView view, Action destroyView)
    {
        view.rectTransform.DOAnchorPosX(-_distance, _duration).SetRelative(true).OnComplete(() => destroyView());
    }
}

/*
 * Splits one fill value in the 0–1 range across several Image parts, giving each part a share
 * proportional to its rect width, and optionally moves a handle along the bar. Awake computes the
 * shares, so fill must not be set before Awake has run. The fill property can be set directly or
 * tweened with SetFillAnimated.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class MultiSpriteFill : MonoBehaviour {

    public List<Image> sprites;
    public RectTransform handle;
    public float handleFillVisibilityThresholdLeft = 0.05f;
    public float handleFillVisibilityThresholdRight = 0.95f;

    private float[] fillParts_;
    private RectTransform transform_;
    private float currFill = 0;


    private void Awake()
    {
        // Widths are turned into fractions of their total. Example: widths 100 and 300 give shares
        // 0.25 and 0.75.
        float sum = 0;
        fillParts_ = new float[sprites.Count];
        for (int i = 0; i < sprites.Count; ++i) {
            Image sprite = sprites[i];
            fillParts_[i] = sprite.GetComponent<RectTransform>().rect.width;
            sum += fillParts_[i];
        }

        for (int i = 0; i < sprites.Count; ++i) {
            fillParts_[i] /= sum;
        }

        transform_ = GetComponent<RectTransform>();

    }


    public void SetFillAnimated(float newFill, float duration = 0.5f)
    {
        DOTween.To(() => fill, SetFillValue, newFill, duration);
    }

    private void SetFillValue(float val)
    {
        fill = val;
    }

    public float fill
    {
        get { return currFill; }
        set
        {
            currFill = value;

            float sum = 0;
            for (int i = 0; i < sprites.Count; ++i)
            {
                Image sprite = sprites[i];
                float partFill = fillParts_[i];

                // Each part fills over its own slice of the range. With shares 0.25 and 0.75 and a
                // value of 0.5, the first part gets InverseLerp(0, 0.25, 0.5) = 1 and the second
                // gets InverseLerp(0.25, 1, 0.5) = 1/3.
                sprite.fillAmount = Mathf.InverseLerp(sum, sum + partFill, value);

                sum += partFill;
            }

            if (handle != null)
            {
                // The handle's x is the fill value times the bar width, measured from its anchors.
                handle.anchoredPosition = new Vector2(transform_.rect.width * value, 0);

                // Near either end the handle's alpha is set to 0 to hide it, while its position
                // keeps updating.
                var handleVisible = value > handleFillVisibilityThresholdLeft && value < handleFillVisibilityThresholdRight;

                handle.GetComponent<Image>().color = new Color(1,1,1, handleVisible ? 1 : 0);
            }
        }
    }

}

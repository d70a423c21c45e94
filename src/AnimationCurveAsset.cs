/*
 * Stores one AnimationCurve inside a ScriptableObject so the curve can be kept as an asset.
 */
using UnityEngine;


public class AnimationCurveAsset : ScriptableObject
{
    public AnimationCurve curve;
}

/*
 * Serializable group of references for one HUD resource display, set inline in the Inspector.
 */
using LorbeRen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class HudResourceIcon
{
    public ParticleSystem changedPrefabSpawn;
    public TextMeshProUGUI count;
    public RectTransform iconTransform;
    public GameObject plusButton;
}

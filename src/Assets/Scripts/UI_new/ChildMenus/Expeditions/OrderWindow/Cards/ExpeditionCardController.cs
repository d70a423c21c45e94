/*
 * Shows one card slot's drop chance. Init activates the slot and prints the probability rounded to
 * one decimal with a percent sign (for example, 12.34 becomes "12.3%"), and Disable hides the
 * slot.
 */
using System;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow.Cards
{


    [RequireComponent(typeof(RectTransform))]
    public class ExpeditionCardController : MonoBehaviour, IExpeditionCardController
    {
        [Header("Probability")]
        [SerializeField]
        private TextMeshProUGUI _textProbabilytyValue;
        
        public void Init(float probability)
        {
            gameObject.SetActive(true);
            _textProbabilytyValue.text = Math.Round((double)probability, 1) + "%";
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}

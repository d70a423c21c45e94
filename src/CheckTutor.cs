/*
 * Shows a tutorial choice panel; a button click stores the choice in the static IsTutorActive,
 * hides the panel and sets decisionMade.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckTutor : MonoBehaviour
{
    [HideInInspector] public bool decisionMade = false;

    public static bool IsTutorActive = true;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void OnButtonClick(bool tutorIsActive)
    {
        IsTutorActive = tutorIsActive;
        gameObject.SetActive(false);
        decisionMade = true;
    }
}

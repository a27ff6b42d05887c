using UnityEngine;

/// <summary>
/// The main menu's root. Intro plays the menu's opening animation.
/// </summary>
public class MainMenuHolder : MonoBehaviour
{
    [SerializeField] private Animator menuAnimator;

    public void Intro()
    {
        menuAnimator.SetTrigger("Intro");
    }
}

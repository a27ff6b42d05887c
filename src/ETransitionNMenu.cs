/// <summary>
/// State of the cloud transition between the game and the main menu. None is 0, so a transition
/// that was never started is not taken for a return to the menu.
/// </summary>
public enum ETransitionNMenu
{
    None,
    ReturningToMenu
}

/// <summary>
/// Declares an empty static class that has no members, state or behaviour.
/// </summary>
public static class AfterDayCycle { }

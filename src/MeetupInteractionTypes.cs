/// <summary>
/// Two meetup interactions: Talking is 0 and Highfive is 1.
/// </summary>
public enum MeetupInteractionTypes
{
    Talking,
    Highfive
}

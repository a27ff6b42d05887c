/// <summary>
/// Task kinds, where NoTask at 0 is the default value of the enum.
/// </summary>
public enum TasksToAccomplish
{
    NoTask,
    Water,
    Plant,
    Harvest,
    Weed,
    GoToBuilding,
    Carry,
    Fishing,
    Supply,
    Wander,
    FillCan,
    Interact,
    Sit,
    Meetup,
}

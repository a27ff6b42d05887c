using System.Collections.Generic;

/// <summary>
/// Reuses the plant shakers, so a shake does not allocate a new one. Get hands out a free shaker
/// (a new one when none is free); Release resets it and returns it to the pool.
/// </summary>
public static class PlantShakerPool
{
    private static readonly Stack<Manager.PlantShaker> free = new Stack<Manager.PlantShaker>();

    public static Manager.PlantShaker Get()
    {
        return free.Count > 0 ? free.Pop() : new Manager.PlantShaker();
    }

    public static void Release(Manager.PlantShaker shaker)
    {
        shaker.Reset();
        free.Push(shaker);
    }
}

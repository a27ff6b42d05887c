using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ticks every running plant shake once a frame and hands each finished shaker back to the pool.
/// </summary>
public class PlantShakeRunner : MonoBehaviour
{
    public static PlantShakeRunner Instance;

    private readonly List<Manager.PlantShaker> running = new List<Manager.PlantShaker>();

    private void Awake()
    {
        Instance = this;
    }

    public void Enqueue(Manager.PlantShaker shaker)
    {
        running.Add(shaker);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // Backwards, so a finished shaker can be removed without skipping the next one.
        for (int i = running.Count - 1; i >= 0; i--)
        {
            Manager.PlantShaker shaker = running[i];
            if (shaker.Tick(dt))
            {
                running.RemoveAt(i);
                PlantShakerPool.Release(shaker);
            }
        }
    }
}

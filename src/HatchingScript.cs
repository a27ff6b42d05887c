using UnityEngine;

/// <summary>
/// An egg delivered for a hatchable animal. Once the player has placed it, it hatches after
/// hatchTime seconds into the animal prefab, which is then sent to the naming popup.
/// </summary>
public class HatchingScript : MonoBehaviour
{
    [ReadOnly, SerializeField] private float hatchTime;
    [ReadOnly, SerializeField] private GameObject animalPrefab;
    [ReadOnly, SerializeField] private bool placed;
    private float timer;

    public void SetStart(float hatchTimeInSeconds, GameObject prefabAnimal)
    {
        hatchTime = hatchTimeInSeconds;
        animalPrefab = prefabAnimal;
    }

    /// <summary>
    /// Starts the countdown; picking the egg up again and re-placing it keeps the time already
    /// passed.
    /// </summary>
    public void PlaceEgg()
    {
        placed = true;
    }

    private void Update()
    {
        if (!placed) return;

        timer += Time.deltaTime;
        if (timer < hatchTime) return;

        placed = false;
        GameObject newAnimal = Instantiate(animalPrefab, transform.position, Quaternion.identity);
        Manager manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        manager.RequestAnimalNamePopup(newAnimal.GetComponent<Animal>());
        Destroy(gameObject);
    }
}

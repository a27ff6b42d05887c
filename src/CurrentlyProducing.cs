using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hover panel of a production building: what it makes and needs, how many are left and how far
/// the current batch has come. While the routine runs, the progress follows the building's timer.
/// </summary>
public class CurrentlyProducing : MonoBehaviour
{
    public Image producedImage;
    public Image requirementImage;
    public Image requirementImage2;

    /// <summary>
    /// Shown while the batch runs.
    /// </summary>
    [SerializeField] private GameObject producingGroup;
    /// <summary>
    /// Shown while the building still waits for ingredients (requirementImage2 cycles them).
    /// </summary>
    [SerializeField] private GameObject waitingGroup;
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private Slider progressBar;

    private bool producing;
    private int amount;
    private bool infinite;
    private float timer;
    private float totalTime;
    private MonoBehaviour building;
    private Coroutine productionRoutine;

    public void SetType(bool waiting)
    {
        waitingGroup.SetActive(waiting);
        producingGroup.SetActive(!waiting);
    }

    public void Production(bool isProducing, int amountLeft = 0, float currentTime = 0, float productionTime = 0, MonoBehaviour source = null, bool produceInfinite = false)
    {
        producing = isProducing;
        amount = amountLeft;
        timer = currentTime;
        totalTime = productionTime;
        building = source;
        infinite = produceInfinite;
        Refresh();
    }

    public void StartProductionRoutine(bool enable)
    {
        if (productionRoutine != null)
        {
            StopCoroutine(productionRoutine);
            productionRoutine = null;
        }
        // The panel is hidden when disabled, and a coroutine cannot run on an inactive object.
        if (enable && gameObject.activeInHierarchy)
            productionRoutine = StartCoroutine(ProductionRoutine());
    }

    private IEnumerator ProductionRoutine()
    {
        while (true)
        {
            ReadBuilding();
            Refresh();
            yield return YieldCache._waitForSeconds0_2;
        }
    }

    /// <summary>
    /// Every production building keeps its batch in public timer and juiceTime fields.
    /// </summary>
    private void ReadBuilding()
    {
        switch (building)
        {
            case Oven b: timer = b.timer; totalTime = b.juiceTime; break;
            case CookingPot b: timer = b.timer; totalTime = b.juiceTime; break;
            case JuiceBarrel b: timer = b.timer; totalTime = b.juiceTime; break;
            case FermentationRock b: timer = b.timer; totalTime = b.juiceTime; break;
            case UsefulBarrel b: timer = b.timer; totalTime = b.juiceTime; break;
            case Windmill b: timer = b.timer; totalTime = b.juiceTime; break;
        }
    }

    private void Refresh()
    {
        amountText.SetText(!producing ? "" : infinite ? "∞" : "x" + amount);
        progressBar.value = producing && totalTime > 0 ? Mathf.Clamp01(timer / totalTime) : 0f;
    }
}

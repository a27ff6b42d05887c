/*
 * Fills a tree tap over a fixed stretch of game time, plays drip animations along the way, and
 * reports the full state to the manager's harvest registry. FixedUpdate advances the timers every
 * tenth fixed step. When the fill time is reached it marks the tap full, shows the popup and
 * filled visuals, and calls CheckHarvestableObject so the manager's entry becomes available.
 * HarvestTap spawns the item set by SetProduceItem and empties the tap again. While
 * SetWaitingForTree(true) is in effect, nothing fills and the tap sprite stays semi-transparent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TreeTapController : MonoBehaviour
{
    [ReadOnly] public bool waitingForTreeToGrow;

    /// <summary>
    /// Last filled value FixedUpdate acted on; comparing it with filled makes the popup and filled
    /// object toggle once per change.
    /// </summary>
    bool currentFill;
    /// <summary>
    /// Fill duration, counted in seconds of accumulated game time.
    /// </summary>
    public static readonly float tapFillTime = 900f;
    [ReadOnly, SerializeField]
    bool filled;
    /// <summary>
    /// Setting through this property toggles the renderers at once. FixedUpdate and HarvestTap
    /// write the field directly and rely on the currentFill comparison to update popupMain and
    /// filledOb.
    /// </summary>
    public bool Filled
    {
        get { return filled;}
        set {
            filled = value; 
            filledRenderer.gameObject.SetActive(value);
            dripRenderer.gameObject.SetActive(!value);
        }
    }

    [Space(20)]
    public Sprite bucketEmptySprite;
    public Sprite bucketFullSprite;
    [SerializeField, ReadOnly]
    Sprite iconOfItemToProduce;

    [ReadOnly]
    public Item produceItemRef;

    public SpriteRenderer spriteRenderer;

    [SerializeField]
    GameObject popupMain;
    [SerializeField]
    UnityEngine.UI.Image popupIcon;

    [SerializeField]
    Animator dripAnim;
    [SerializeField]
    SpriteRenderer dripRenderer;
    [SerializeField]
    SpriteRenderer filledRenderer;
    [SerializeField]
    GameObject dripOb;
    [SerializeField]
    GameObject filledOb;


    [SerializeField] 
    private Manager manager;

    float dripTimer;
    float targetDripTime;
    public float timer;

    /// <summary>
    /// Counts fixed steps so the main logic runs only on every frameCheck-th step.
    /// </summary>
    int frame;
    const int frameCheck = 10;

    /// <summary>
    /// Set once the final drip before filling has played, so it fires once per fill cycle; cleared
    /// when the tap fills.
    /// </summary>
    bool lastDrip = false;

    float targetWaitingAlpha = 0.65f;

    void Start()
    {
        // Falls back to the renderers' own GameObjects when these aren't assigned, since DoTapDrip
        // and FixedUpdate use dripOb and filledOb.
        if (dripOb == null)
        {
            dripOb = dripRenderer.gameObject;
        }

        if (filledOb == null)
        {
            filledOb = filledRenderer.gameObject;
        }
        
        // Picks the first random drip interval so dripTimer has a target from the start.
        DripTimeSet();
    }

    private void FixedUpdate()
    {
        frame++;
        if (frame < frameCheck)
        {
            return;
        }
        frame = 0;

        // While waiting, the fill timer doesn't advance, and alpha is reapplied only when it
        // differs from the waiting value.
        if (waitingForTreeToGrow)
        {
            if (spriteRenderer.color.a != targetWaitingAlpha)
            {
                SetColorOfTapRenderer();
            }
            return;
        }

        if (currentFill != filled)
        {
            currentFill = filled;
            if (filled)
            {
                popupMain.SetActive(true);

                filledOb.SetActive(true);
            }
            else
            {
                popupMain.SetActive(false);

                filledOb.SetActive(false);
            }
        }

        if (!filled)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so multiplying by frameCheck
            // covers the skipped steps. At a 0.02 s step that is 0.2 s per check, so 900 s takes
            // 4500 checks.
            var delta = Time.deltaTime * frameCheck;
            timer += delta;

            dripTimer += delta;

            // Forces one drip within the last second before the tap fills, apart from the random
            // drip schedule.
            if (timer >= tapFillTime - 1f && !lastDrip)
            {
                lastDrip = true;
                DoTapDrip();
            }

            // Resetting the timer and refreshing the registry makes the tap harvestable. The popup
            // and filled visuals follow on the next check, through currentFill.
            if (timer >= tapFillTime)
            {
                timer = 0f;
                filled = true;
                CheckHarvestableObject();
                lastDrip = false;
            }

            if (dripTimer >= targetDripTime)
            {
                DoTapDrip();
            }
        }
    }

    void DoTapDrip()
    {
        // Restarting dripTimer and picking a new target spaces the next random drip from this one.
        dripTimer = 0f;
        DripTimeSet();

        if (!dripAnim.enabled)
        {
            dripAnim.enabled = true;
        }
    
        // The animation plays on layer 0 only while the drip object is active.
        if (dripOb.activeSelf)
        {
            dripAnim.Play("TreeTapDrip", 0);
        }
    }

    void DripTimeSet()
    {
        // Random wait of 5 to 45 seconds until the next drip.
        targetDripTime = Random.Range(5f, 45f);
    }

    public void SetProduceItem(Item produce)
    {
        produceItemRef = produce;

        var tempCol = produce.usableColor;

        dripRenderer.color = tempCol;
        filledRenderer.color = tempCol;

        dripOb.SetActive(true);

        // Prefers the UI sprite for the popup icon and falls back to the display sprite when none
        // is set.
        iconOfItemToProduce = produce.displaySpriteUI != null ? produce.displaySpriteUI : produce.displaySprite;
        popupIcon.sprite = iconOfItemToProduce;
    }

    public void HarvestTap()
    {
        // Drops the item at the tap's position with a random value between 0.15 and 0.25. It then
        // empties the tap and marks its registry entry unavailable, so FixedUpdate starts filling
        // again.
        Manager.instance.SpawnItemWithBounce(0f, transform.position, Random.Range(0.15f, 0.25f), null, produceItemRef);

        filled = false;

        CheckHarvestableObject();
    }

    /// <summary>
    /// Harvesting is blocked if a tree is not placed
    /// </summary>
    public void SetWaitingForTree(bool waiting, bool fromStart = false)
    {
        // The alpha is applied at once here; FixedUpdate only keeps it in place while waiting.
        waitingForTreeToGrow = waiting;
        SetColorOfTapRenderer(); 
    }

    void SetColorOfTapRenderer()
    {
        var tempCol = spriteRenderer.color;
        tempCol.a = waitingForTreeToGrow ? targetWaitingAlpha : 1f;
        spriteRenderer.color = tempCol;
    }

    /// <summary>
    /// Resolves the manager lazily: first the serialized reference, then Manager.instance, then a
    /// scene search. On the first call for this GameObject it creates an entry, appends it to
    /// brain_HarvestableObjects and maps the GameObject to it in findHarvestableObject. Later calls
    /// set availableForHarvest on the mapped entry to match filled.
    /// </summary>
    public void CheckHarvestableObject()
    {
        if(manager == null)
        {
            Manager m = Manager.instance;
            manager = m != null ? m : FindAnyObjectByType<Manager>();
        }

        GameObject gob = this.gameObject;

        // Creates the registry collections when they are null, so the first tap to register
        // doesn't fail.
        if(manager.findHarvestableObject == null)
        {
            manager.findHarvestableObject = new();
        }
        if (manager.brain_HarvestableObjects == null)
        {
            manager.brain_HarvestableObjects = new();
        }


        if (!manager.findHarvestableObject.TryGetValue(gob, out var HO))
        {
            Manager.HarvestableObject hO = new();

            hO.scriptToAccess = this;
            hO.objectRef = gob;
            hO.transformRef = transform;
            hO.availableForHarvest = filled;
            hO.currentlyTargeted = false;

            manager.brain_HarvestableObjects.Add(hO);

            manager.findHarvestableObject.Add(gob, manager.brain_HarvestableObjects[manager.brain_HarvestableObjects.Count - 1]);
            return;
        }

        HO.availableForHarvest = filled;
    }
}

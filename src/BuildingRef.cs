/*
 * Tracks one building's state and animates its scale, with a continuous squash while producing and
 * a one-off vertical bounce when interacted with. FixedUpdate does nothing until isPlaced is set.
 * It restores unit scale once after production and interaction end. When isSelectedForMove becomes
 * true, it hands this building to the manager's move UI, which it positions and shows.
 * StartProduction begins the production squash, and Interact is ignored while producing.
 */
using UnityEngine;

public class BuildingRef : MonoBehaviour
{
    [ReadOnly]
    public Vector3 currentPos;

    [ReadOnly]
    public bool isSelectedForMove;

    private bool currentSelect;

    [ReadOnly]
    public bool isPlaced;

    [ReadOnly]
    public bool isInteracted;

    [ReadOnly]
    public bool isProducing;

    /// <summary>
    /// The squash phase is measured from here, so each production starts at scale (1, 1.1).
    /// </summary>
    public float productionStartTime;

    public BuildingData dataRef;

    public Transform holderTrans;

    private Manager manager;

    private SpriteRenderer render;

    private Transform tTransform;

    public void StartProduction()
    {
        productionStartTime = Time.time;
        isProducing = true;
    }

    /// <summary>
    /// Fills manager from the static instance or a scene search when empty; returns true only when
    /// it had to look it up.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    private void Awake()
    {
        tTransform = transform;
        currentPos = tTransform.position;
    }

    // wiggles the building if its active.
    private float growSpeed = 3f;

    /// <summary>
    /// Makes the unit-scale reset happen once per idle period rather than every tick, and only once
    /// no interaction bounce is running.
    /// </summary>
    bool reset = false;
    private void FixedUpdate()
    {
        if (!isPlaced)
            return;

        if (isProducing == true)
        {
            float t = (Time.time - productionStartTime) * growSpeed;
            // Each axis swings between 0.9 and 1.1, a quarter-cycle apart; one full cycle takes
            // 2π/3, about 2.1 s.
            float x = 1f + Mathf.Sin(t) * 0.1f;
            float y = 1f + Mathf.Cos(t) * 0.1f;

            tTransform.localScale = new Vector3(x, y, 1f);
            reset = false;
        }
        else
        {
            if (isInteracted == false && reset == false)
            {
                tTransform.localScale = Vector3.one;
                reset = true;
            }
        }


        // Comparing with the last seen value sets up the move UI once per selection; deselecting
        // only records the change.
        if (isSelectedForMove != currentSelect)
        {
            currentSelect = isSelectedForMove;
            if (isSelectedForMove == true)
            {
                ManagerNullCheck();
                if (manager.buildMoveUI_Target != this)
                {
                    manager.buildMoveUI_Target = this;
                    if (render == null)
                        render = GetComponent<SpriteRenderer>();

                    manager.buildMoveUI_Transform.position = tTransform.position;
                    manager.buildMoveUI_Ob.SetActive(true);
                }
            }
        }
    }

    public void Interact()
    {
        if (isProducing == true)
            return;

        // A second Interact during a bounce starts no new coroutine; it restarts the grow phase
        // from zero.
        if (interactRoutine == null)
        {
            interactRoutine = StartCoroutine(Bounce());
            isInteracted = true;
        }
        else
        {
            ResetInteract();
        }
    }

    private void ResetInteract()
    {
        shrinking = false;
        interactValue = 0f;
    }

    private float interactValue = 0f;

    private bool shrinking = false;
    [SerializeField]
    private Coroutine interactRoutine;

    //bounce towards normal at half way, then shrink back to normal.
    private System.Collections.IEnumerator Bounce()
    {
        shrinking = false;
        // 11.25 per second with a 0.02 step adds 0.225 per step, so Y scale reaches 1.1 in five
        // steps and shrinks back over about five more.
        float speed = growSpeed * 3.75f;
        while (true)
        {
            float delta = 0.02f;
            yield return YieldCache._waitForSeconds0_02;

            if (shrinking)
            {
                interactValue -= delta * speed;
                float scaleY = 1f + interactValue * 0.1f;
                tTransform.localScale = new Vector3(1f, scaleY, 1f);

                if (interactValue <= 0f)
                {
                    ResetInteract();
                    isInteracted = false;
                    // Clearing the handle lets the next Interact start a fresh bounce.
                    StopCoroutine(interactRoutine);
                    interactRoutine = null;
                }
            }
            else
            {
                interactValue += delta * speed;
                float scaleY = 1f + interactValue * 0.1f;
                tTransform.localScale = new Vector3(1f, scaleY, 1f);

                if (interactValue >= 1f)
                {
                    interactValue = 1f;
                    shrinking = true;
                }
            }
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tree of the forest. It grows through its states as days pass: currentTreeStat goes from 0
/// (sapling) to GrownTreeStat, one state every daysPerTreeStat days, and treeStates holds the
/// object shown for each state. A star tree also checks, while checkingForStars, that it is still
/// among Manager's living trees.
/// </summary>
public class LifeForm : MonoBehaviour
{
    public const int GrownTreeStat = 3;

    public Rigidbody2D lf_Rigidbody2D;
    public Transform treeParentRef;
    public Transform animalSlot;
    public Vector3 pointofuse_position;
    public List<GameObject> treeStates = new List<GameObject>();
    public int daysPerTreeStat = 1;

    [ReadOnly] public Vector2Int rootPosInt;
    [ReadOnly] public Vector2Int gridPos;
    [ReadOnly] public int currentDay;
    [ReadOnly] public int currentTreeStat;
    [ReadOnly] public int coolIdentifier;
    [ReadOnly] public bool uniqueIdentSet;
    [ReadOnly] public bool checkingForStars;
    public bool dontShakeOnStart;
    public bool allowedToWalk;
    public bool forrestGuy;

    /// <summary>
    /// Gets the tree's body (adding one if the prefab has none) and takes its grid position from
    /// its root.
    /// </summary>
    public void LifeStart()
    {
        if (lf_Rigidbody2D == null && !TryGetComponent(out lf_Rigidbody2D))
        {
            lf_Rigidbody2D = gameObject.AddComponent<Rigidbody2D>();
        }
        if (treeParentRef == null)
        {
            treeParentRef = transform;
        }
        gridPos = rootPosInt;
    }

    /// <summary>
    /// Adds days to the tree's age. With updateStat the state follows the age, and with applyState
    /// the state is shown.
    /// </summary>
    public void GrowLife(int days, bool updateStat, bool applyState)
    {
        currentDay += days;
        if (updateStat)
        {
            currentTreeStat = Mathf.Clamp(currentDay / Mathf.Max(1, daysPerTreeStat), 0, GrownTreeStat);
        }
        if (applyState)
        {
            HandleTreeState();
        }
    }

    /// <summary>
    /// The start of a tree that only stands in the forest: it shows its state, and nothing of a
    /// farm plant (tile data, watering) is set up.
    /// </summary>
    public void MinimalStart()
    {
        HandleTreeState();
    }

    /// <summary>
    /// Shows the object of the current state and hides the others.
    /// </summary>
    public void HandleTreeState()
    {
        for (int i = 0; i < treeStates.Count; i++)
        {
            if (treeStates[i] != null)
            {
                treeStates[i].SetActive(i == currentTreeStat);
            }
        }
    }

    /// <summary>
    /// Sets up a tree that starts grown, as old as day.
    /// </summary>
    public void InitialSetupForGrown(int day)
    {
        currentDay = Mathf.Max(day, GrownTreeStat * Mathf.Max(1, daysPerTreeStat));
        currentTreeStat = GrownTreeStat;
        HandleTreeState();
    }

    /// <summary>
    /// Every interval seconds, while checkingForStars, looks for the tree's grid position among
    /// Manager's living trees; once it is gone, the tree stops checking and leaves the star trees.
    /// </summary>
    public IEnumerator StarTreeChecker(float interval)
    {
        WaitForSeconds wait = new WaitForSeconds(interval);
        while (checkingForStars)
        {
            yield return wait;
            Manager man = Manager.instance;
            if (man != null && !man.treesThatAreAlive.Contains(gridPos))
            {
                checkingForStars = false;
                man.starTrees.Remove(this);
            }
        }
    }
}

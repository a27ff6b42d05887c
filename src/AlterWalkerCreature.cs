using UnityEngine;

/// <summary>
/// A creature that walks about its tree. While canMove is set it wanders to random points within
/// walkRange of where it started, at walkSpeed; a forest creature (isForestGuy) roams twice as far.
/// </summary>
public class AlterWalkerCreature : MonoBehaviour
{
    public TreeWalkingDetails treeDetails;
    public bool isForestGuy;
    public bool canMove;

    public float walkSpeed = 0.5f;
    public float walkRange = 1f;

    bool homeSet;
    Vector3 home;
    Vector3 target;

    private void Update()
    {
        if (!canMove)
        {
            return;
        }

        if (!homeSet)
        {
            homeSet = true;
            home = transform.localPosition;
            target = home;
        }

        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, walkSpeed * Time.deltaTime);

        if (transform.localPosition == target)
        {
            float range = isForestGuy ? walkRange * 2f : walkRange;
            target = home + (Vector3)(Random.insideUnitCircle * range);
        }
    }
}

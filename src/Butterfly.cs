/*
 * Flies a butterfly between target tiles chosen by the manager, pollinating the tile it arrives on
 * and then picking another. Each instance moves on only one in three physics ticks, staggered by
 * its instance ID, so butterflies spread their work across ticks. Targets come from the manager's
 * menu forest bounds for menu butterflies and from a random plot point otherwise. Each target is
 * offset to its tile centre.
 */
using UnityEngine;

public class Butterfly : MonoBehaviour
{
    public Vector3Int targetPos;

    public Vector3 targetPosRounded;

    public float animTime;

    public float moveSpeed;

    private Manager manager;

    private Transform trans;

    [SerializeField]
    private Animator anim;

    [SerializeField]
    private int instanceID;

    public static readonly int ButterflyType = Animator.StringToHash("type");

    [SerializeField]
    private int fixedUpdateCount;

    [HideInInspector]
    public bool menuButter;

    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    private void Start()
    {
        instanceID = Mathf.Abs(GetInstanceID());
        ManagerNullCheck();
        moveSpeed = Random.Range(0.45f, 0.7f);
        trans = transform;
        StartPath();

        int min = 0;
        int max = 1;
        // Both bounds are ints, so the max is excluded and this picks 0 or 1.
        anim.SetInteger(ButterflyType, Mathf.RoundToInt(Random.Range(min, max+1)));
    }
    private void FixedUpdate()
    {
        fixedUpdateCount++;
        // An ID of 7 leaves remainder 1, so this butterfly moves on counts 1, 4, 7 and so on.
        if (fixedUpdateCount % 3 != instanceID % 3)
            return;

        Vector3 current = trans.position;
        // deltaTime is tripled to cover the three ticks between moves.
        current = Vector3.MoveTowards(current, targetPosRounded, moveSpeed * (Time.deltaTime * 3f));

        // MoveTowards lands exactly on the target once it is within a step, so arrival is
        // detected.
        if (current ==  targetPosRounded)
        {
            manager.PollinatePlant(new Vector2Int(Mathf.FloorToInt(current.x), Mathf.FloorToInt(current.y)));
            StartPath();
        }  

        trans.position = current;
    }

    public void StartPath()
    {
        GrabPlantNCheck(true);
    }

    private bool GrabPlantNCheck(bool close)
    {
        // StartPath discards the result, so the butterfly flies to the chosen tile whether or not
        // it is planted.
        bool valid = false;
        Vector3 plot = trans.position;
        Vector3Int plotInt = new Vector3Int(Mathf.FloorToInt(plot.x), Mathf.FloorToInt(plot.y), 0);
        targetPos = menuButter ? manager.MenuForestBounds() : manager.GetRandomPointInPlotArea(true, plotInt);
        // The +0.5 aims at the tile centre, and on arrival FloorToInt maps it back to the same
        // tile: target (3, -3) becomes (3.5, -2.5), which floors to (3, -3).
        targetPosRounded = new Vector3(targetPos.x + 0.5f, targetPos.y + 0.5f, 0f);

        Manager.FarmTileData farmTile = manager.GetFarmTileAt(targetPos.x, targetPos.y);
        if (farmTile != null)
        {
           if (farmTile.isPlanted == true)
                valid = true;
        }

        return valid;
    }

    public void WingFlapSound()
    {
        // Returns silently until an audio manager is set; menu butterflies play at about half the
        // volume.
        if (Manager.audioManagerSet == false)
            return;
        AudioClip[] blips = Manager.audioManager.blips;
        Manager.audioManager.PlayAudio_SoundEffect(blips[Random.Range(0, blips.Length)], menuButter ? 0.07f : 0.15f, "butterfly_flap", this.gameObject);
    }
}

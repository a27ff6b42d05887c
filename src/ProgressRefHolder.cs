/*
 * Slides a progress panel between local x 0 (closed) and x −327 (open). OpenProgress toggles the
 * state and starts MoveMenu on a repeating invoke, which moves quickly and stops itself on
 * arrival. Update also eases toward the same target every frame, aiming 20 units past it while
 * sliding is set. ForceCloseProgress stops any slide and snaps the panel shut.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressRefHolder : MonoBehaviour
{
    /// <summary>
    /// Image and text for one requirement or reward row.
    /// </summary>
    [Serializable]
    public class Slot
    {
        public Image displayImage;
        public TMP_Text progressText;
    }

    public List<Slot> requirements = new List<Slot>();
    public List<Slot> rewards = new List<Slot>();
    private bool open = false;

    Vector3 targetIn = Vector3.zero;
    Vector3 targetOut = new Vector3(-327, 0, 0);
    public bool sliding = false;

    Manager manager;
    void Start()
    {
        manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
    }

    public void Update()
    {
        // At 300 / 1.5 with a 0.02 s step, Update moves 4 units per frame, slow next to MoveMenu,
        // so it mostly holds the panel on target and applies the sliding offset.
        float speed = 300;
        if (open)
        {
            if (sliding)
            {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetOut + new Vector3(20, 0, 0), speed * Time.fixedDeltaTime);
                return;
            }
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetOut, speed / 1.5f * Time.fixedDeltaTime);
            return;
        }
        if (sliding)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetIn - new Vector3(20, 0, 0), speed * Time.fixedDeltaTime);
            return;
        }
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetIn, speed / 1.5f * Time.fixedDeltaTime);

    }

    public void OpenProgress()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        }
        open = !open;
        if (open)
        {
            // Only the first opening sets hasEverOpenedProgressButton and hides the shimmer.
            if (!manager.hasEverOpenedProgressButton)
            {
                manager.hasEverOpenedProgressButton = true;
                manager.shimmerProgress.SetActive(false);
            }
        }
        
        // A running invoke is not restarted; it reads open on every call, so toggling mid-slide
        // just reverses direction.
        if (!IsInvoking("MoveMenu"))
        {
            InvokeRepeating("MoveMenu", 0, Time.fixedDeltaTime);
        }

    }

    public void ForceCloseProgress()
    {
        
        if (IsInvoking("MoveMenu"))
        {
            CancelInvoke("MoveMenu");
        }
        open = false;
        sliding = false;
        // Snapping ends the slide at once instead of animating it.
        transform.localPosition = targetIn;
        
    }

    private void MoveMenu()
    {
        if (open)
        {
            SlideTowardsTarget(targetOut);
            return;
        }
        SlideTowardsTarget(targetIn);
    }

    private void SlideTowardsTarget(Vector3 target)
    {
        // Opening runs at 1800 and closing at 2700 units per second. With a 0.02 s step that is 36
        // and 54 units per call, so the 327-unit trip takes 10 calls to open and 7 to close.
        float speed = open ? 1800 : 2700;
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.fixedDeltaTime);

        // MoveTowards lands exactly on the target, so this check ends the repeat.
        if (transform.localPosition == target)
        {
            CancelInvoke("MoveMenu");
        }
    }
}

/*
 * Shows short-lived cards for received items or translated messages, at most four at a time,
 * stacked by their slot in spawnedPopups. RecieveItem either refreshes the card already showing
 * the same item or instantiates a prefab, attaches a Popup component and pushes it to the front
 * through AddPopup, which destroys whatever falls off the fourth slot. Each Popup animates itself:
 * Update swings the card on a spring, PingPong pulses the item image through InvokeRepeating, and
 * BounceDisplay runs a short scale bounce. LateUpdate ages the cards, destroys those older than 15
 * seconds, closes gaps and lays the cards out 110 units apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupController : MonoBehaviour
{
    /// <summary>
    /// Per-card state and animation. RecieveItem adds these components to popupUIParent rather than
    /// to the card, so popupOb is the only link to the visible UI.
    /// </summary>
    [Serializable]
    public class Popup : MonoBehaviour
    {
        public GameObject popupOb;
        public Transform itemSpriteRef;
        public Item itemRef;

        public float aliveTime;
        public int quantity;

        /// <summary>
        /// Spring state for the card's Z rotation; while it is null, Update leaves the card alone.
        /// </summary>
        public Manager.SpringValue spring;
        /// <summary>
        /// Seconds since the current swing began; up to 0.105 the spring aims right, after that it
        /// aims back to zero.
        /// </summary>
        public float sp_timer;
        /// <summary>
        /// Random extra degrees added to the swing target, so repeated cards don't swing
        /// identically.
        /// </summary>
        public float randomAdd;

        public bool grow = true;
        private float targetValue = 5f;
                
        //used for the grow and shrink effect on the popup item image
        public void PingPong()
        {
            // Runs from InvokeRepeating every fixed step: it grows the image to 1.2 on x and y at
            // 1.5 per second, then shrinks it to 1 at 1 per second and cancels its own repeat.
            // With a 0.02 s step, each growing call moves the scale 0.03 toward the target.
            float speed = 1.5f;
            if (grow)
            {
                Vector3 target = new Vector3(1.2f, 1.2f, 1f);
                itemSpriteRef.transform.localScale = Vector3.MoveTowards(itemSpriteRef.transform.localScale, target, speed * Time.fixedDeltaTime);
                // MoveTowards returns the target itself once it is within one step, so this check
                // is reached instead of stopping just short.
                if (itemSpriteRef.transform.localScale == target)
                {
                    grow = false;
                }
                return;
            }
            speed = 1f;

            Vector3 target2 = Vector3.one;
            itemSpriteRef.transform.localScale = Vector3.MoveTowards(itemSpriteRef.transform.localScale, target2, speed * Time.fixedDeltaTime);
            if (itemSpriteRef.transform.localScale == target2)
            {
                grow = true;
                // grow is already back to true, so the next InvokeRepeating starts with a fresh
                // grow phase.
                CancelInvoke("PingPong");
            }

            
        }


        /// <summary>
        /// Each frame it aims the spring at 4.8 + randomAdd degrees for 0.105 s after sp_timer
        /// resets, then at 0. It passes that target and 0.020 to Manager.SpringCalculation and uses
        /// spring.currentValue as the Z angle. Resetting sp_timer and currentValue in RecieveItem
        /// replays the swing.
        /// </summary>
        private void Update()
        {
            if (spring != null)
            {
                // Update the timer
                sp_timer += Time.deltaTime;

                // Change target value after 0.105 seconds
                if (sp_timer <= 0.105f)
                {
                    targetValue = 4.8f + randomAdd; // Start swinging to the right
                }
                else
                {
                    targetValue = 0f; // Then swing back
                }

                // Update the spring calculation

                Manager.SpringCalculation(spring, targetValue, 0.020f);

                // Apply the new rotation
                popupOb.transform.localEulerAngles = new Vector3(0, 0, spring.currentValue);
            }
        }

        public IEnumerator BounceDisplay() //bounce the popup item up and down a few times to gather attention
        {
            // Scales the whole card up to 1.035 and back to 1 once, one step per
            // YieldCache._waitForSeconds0_02 wait, then ends. Steps are 0.044 up and 0.03 down
            // along the vector, and the 0.035-per-axis gap is about 0.061 long, so from scale 1 it
            // takes two steps up and three down.
            float delta = 0.02f;
            bool growing = true;
            while (true)
            {
                yield return YieldCache._waitForSeconds0_02;
                if (growing)
                {
                    Vector3 grow = Vector3.one * 1.035f;
                    popupOb.transform.localScale = Vector3.MoveTowards(popupOb.transform.localScale, grow, delta * 2.2f);
                    if (popupOb.transform.localScale == grow)
                    {
                        growing = false;
                    }
                }
                else
                {
                    Vector3 grow = Vector3.one;
                    popupOb.transform.localScale = Vector3.MoveTowards(popupOb.transform.localScale, grow, delta * 1.5f);
                    if (popupOb.transform.localScale == grow)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Slots ordered newest first; the index sets the card's height in LateUpdate. AddPopup,
    /// AddPopupToList and ResortPopups index slots 0–3 directly, so the list must hold four
    /// entries, with null for empty slots, before they run.
    /// </summary>
    public List<Popup> spawnedPopups = new List<Popup>(4);

    public RectTransform popupUIParent;
    public GameObject prefabPopup;
    public GameObject prefabMessage;

    /// <summary>
    /// Assigned in Awake; the last instance to wake is the one kept.
    /// </summary>
    public static PopupController instance;

    Manager manager;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Falls back to a scene search when Manager.instance is null.
        manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
    }
    /// <summary>
    /// Scratch array reused by AddPopup to build the reordered list; ToList copies it, so later
    /// writes to temp don't reach spawnedPopups.
    /// </summary>
    private Popup[] temp = new Popup[4];

    void LateUpdate()
    {
        // Call aliveTime from popup every frame, deleting them after 15 seconds
        int listCount = spawnedPopups.Count;
        // Count is read once. A card destroyed here stays in its slot for the rest of this frame;
        // after Unity finishes destroying it, it compares equal to null and ResortPopups moves it
        // back on a later frame.
        for (int i = 0; i < listCount; i++)
        {
            Popup item = spawnedPopups[i];
            if (item != null)
            {
                item.aliveTime += Time.deltaTime;

                if (item.aliveTime >= 15f)
                {
                    DestroyPopup(item);
                }
            }
           
        }

        // Pushes one empty slot to the end before layout, so the remaining cards close the gap.
        ResortPopups();

        for (int i = 0; i < listCount; i++)
        {
            Popup item = spawnedPopups[i];
            if(item != null)
            {
                float start = 0;
                float spacing = 110;
                // Slot i sits i × 110 units above the parent's origin, so slot 2 is at y 220 and
                // the newest card in slot 0 is lowest.
                item.popupOb.transform.localPosition = new Vector3(0, start + i * spacing, 0);
            }
        }
    }

    /// <summary>
    /// Shows an item card when item is set, otherwise a message card for the translation key
    /// messageText; while normal notifications are disabled, only messages get through. A repeat
    /// call for the same item refreshes its card instead of adding one. Message cards have a null
    /// itemRef, so a new message also reuses an existing message card and retranslates its title.
    /// </summary>
    public void RecieveItem(Item item, int quantity, string messageText = null)
    {
        if(manager.normalNotificationsDisabled && item != null) { return; }

        if(spawnedPopups.Count > 0)
        {
            // Check for an existing popup
            Popup existingPopup = spawnedPopups.Find(x => x != null && x.itemRef == item);
            if (existingPopup != null)
            {
                Transform popUIOb = existingPopup.popupOb.transform;
                // On this path the count goes up by one per call; the quantity argument is only
                // used for new cards.
                existingPopup.quantity++;
                // Together with the spring reset below, this restarts the 15-second lifetime and
                // replays the swing from an upright card.
                existingPopup.aliveTime = 0f;  // Extend time

                existingPopup.sp_timer = 0f;
                existingPopup.spring.currentValue = 0f;

                popUIOb.localEulerAngles = new Vector3(0, 0, existingPopup.spring.currentValue);

                // Draws the refreshed card above its siblings.
                popUIOb.SetAsLastSibling();
                existingPopup.randomAdd = UnityEngine.Random.Range(-0.3f, 0.6f);

                popUIOb.Find("Quantity").GetComponent<TMP_Text>()?.SetText(existingPopup.quantity.ToString());

                TMP_Text text = popUIOb.Find("Title").GetComponent<TMP_Text>();
                if (text != null)
                {
                    if (item != null)
                    {
                        text.SetText(Manager.instance.ReturnItem(item, text, out Translator translator));
                        translator.ReloadKey();
                    }
                    else
                    {
                        text.SetText(Manager.instance.ReturnKeyTranslation(messageText, text, out Translator translator));
                        translator.ReloadKey();
                    }
                }

                // Moves the card to slot 0 without dropping any other card.
                AddPopup(existingPopup, true);
                // Avoids stacking a second repeating PingPong on the same component, which would
                // double the pulse speed.
                if (!existingPopup.IsInvoking("PingPong"))
                {
                    existingPopup.InvokeRepeating("PingPong", 0, Time.fixedDeltaTime);
                    
                }
                // Stopping first keeps two bounces from fighting over the card's scale.
                existingPopup.StopAllCoroutines();
                existingPopup.StartCoroutine(existingPopup.BounceDisplay());
                return;
            }
        }

       
        // Item and message cards come from different prefabs; both must have ItemSprite and Title
        // children, because both are looked up below with no null check.
        GameObject spawnedOb = item != null ? Instantiate(prefabPopup, popupUIParent) : Instantiate(prefabMessage, popupUIParent);
        RectTransform popUI = spawnedOb.GetComponent<RectTransform>();

        popUI.anchoredPosition = Vector2.zero;

        // Cache references
        Image itemImage = popUI.Find("ItemSprite").GetComponent<Image>();
        TMP_Text messageTxt = popUI.Find("Title").GetComponent<TMP_Text>();

        if (item != null)
        {
            // Prefers displaySpriteUI and falls back to displaySprite.
            itemImage.sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;
            messageTxt.text = Manager.instance.ReturnItem(item, messageTxt, out _);
        }
        else
        {
            messageTxt.text = Manager.instance.ReturnKeyTranslation(messageText, messageTxt, out _);
        }
        

        //Modify popup ob items
        Popup popupComponent = popupUIParent.gameObject.AddComponent<Popup>();
        // Each live card puts one more Popup on popupUIParent; DestroyPopup removes the component
        // together with its card. Stiffness 2510 with damping drawn from 15–19 gives each card a
        // slightly different settle.
        popupComponent.sp_timer = 0;
        popupComponent.spring = new Manager.SpringValue { stiffness = 2510f, damping = UnityEngine.Random.Range(15f, 19f) };
        popupComponent.randomAdd = UnityEngine.Random.Range(-0.1f, 0.4f);

        if (popupComponent != null)
        {
            popupComponent.popupOb = spawnedOb;
            popupComponent.itemRef = item;
            popupComponent.itemSpriteRef = itemImage.transform;
            popupComponent.quantity = quantity;

            if (popupComponent.itemSpriteRef != null)
            {
                // The image pulse only starts when an image transform was found.
                popupComponent.InvokeRepeating("PingPong", 0, Time.fixedDeltaTime);
            }
            popupComponent.StopAllCoroutines();
            popupComponent.StartCoroutine(popupComponent.BounceDisplay());
            // contains is false here: the card either fills an empty front slot or shifts the
            // others down and drops the oldest.
            AddPopup(popupComponent, false);
            
            return;
        }

        Debug.LogError("failed to add popup component");
    }

    /// <summary>
    /// Puts popup in slot 0. With contains true, the popup leaves its old slot and the rest shift
    /// down, so refreshing C in [A,B,C,D] gives [C,A,B,D] and nothing is dropped. Otherwise an
    /// empty slot 0 is filled in place; if it is occupied, [A,B,C,D] plus E becomes [E,A,B,C] and D
    /// is destroyed.
    /// </summary>
    void AddPopup(Popup popup, bool contains)
    {
        int original;
        if (contains)
        {
            // After RemoveAt the list holds three entries, so indices 0–2 below are the remaining
            // cards in order.
            original = spawnedPopups.IndexOf(popup);
            spawnedPopups.RemoveAt(original);
            temp[3] = spawnedPopups[2];
            temp[2] = spawnedPopups[1];
            temp[1] = spawnedPopups[0];
            temp[0] = popup;
            spawnedPopups = temp.ToList();
                
                return;
        }
        // Filling an empty front slot in place keeps the list at four entries.
        if (spawnedPopups[0] == null)
        {
            spawnedPopups[0] = popup;
            return;
        }
        // Read before the shift, because the rebuilt list no longer holds the old last card.
        Popup ob  = spawnedPopups[3];
        temp[3] = spawnedPopups[2];
        temp[2] = spawnedPopups[1];
        temp[1] = spawnedPopups[0];
        temp[0] = popup;
        spawnedPopups = temp.ToList();

        if (ob != null)
        {
            spawnedPopups.Remove(ob);
            DestroyPopup(ob);
        }
    }

    /// <summary>
    /// Shifts in place instead of going through temp: an empty slot 0 is filled directly, otherwise
    /// each slot moves down one, popup takes slot 0 and the entry that was last is destroyed.
    /// removee and temps are the same list as spawnedPopups, so the last entry is read before the
    /// shift overwrites it.
    /// </summary>
    void AddPopupToList(Popup popup)
    {
        if (spawnedPopups[0] == null)
        {
            spawnedPopups[0] = popup;
            return;
        }

        if (spawnedPopups.Contains(popup))
        {
            // If it's already in the list, move it to the front
            List<Popup> removee = spawnedPopups;
            Popup temp = removee[removee.Count - 1];

            // When the popup is already listed, only non-null slots take their neighbour's card.
            if (spawnedPopups[3] != null)
            {
                spawnedPopups[3] = spawnedPopups[2];
            }
            if (spawnedPopups[2] != null)
            {
                spawnedPopups[2] = spawnedPopups[1];
            }
            if (spawnedPopups[1] != null)
            {
                spawnedPopups[1] = spawnedPopups[0];
            }
            spawnedPopups[0] = popup;

            if (temp != null)
            {
                DestroyPopup(temp);
            }
            return;
        }

        // Shift the items down and destroy the one pushed off the end
        
        List<Popup> temps = spawnedPopups;
        Popup temp2 = temps[temps.Count - 1];

        spawnedPopups[3] = spawnedPopups[2];
        spawnedPopups[2] = spawnedPopups[1];
        spawnedPopups[1] = spawnedPopups[0];
        spawnedPopups[0] = popup;

        if (temp2 != null)
        {
            DestroyPopup(temp2);
        }
        
    }

    /// <summary>
    /// Removes both the card and its Popup component; Unity destroys them at the end of the frame,
    /// so both stay reachable until then.
    /// </summary>
    void DestroyPopup(Popup popup)
    {
        Destroy(popup.popupOb);
        Destroy(popup);
    }

    /// <summary>
    /// Finds the first null slot, removes it and appends a null, so the list keeps its length and
    /// the cards behind it move forward one. condition is never set, so one null moves per call:
    /// [A,null,null,B] becomes [A,null,B,null], then [A,B,null,null] on the next frame.
    /// </summary>
    void ResortPopups()
    {
        bool condition = false;
        do
        {
            condition = false;
            int count = spawnedPopups.Count;
            for (int i = 0; i < count; i++)
            {
                if(spawnedPopups[i] == null)
                {
                    spawnedPopups.RemoveAt(i);
                    spawnedPopups.Add(null);
                    break;
                }

            }
        } while (condition);
    }
}

/*
 * Keeps the list of delivery slots and hands out free ones. It stacks the filled slots vertically
 * and enables or disables the animal purchase buttons depending on how many slots are busy or have
 * arrivals waiting. The static instance is set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeliveryHolder : MonoBehaviour
{
    public List<DeliverUI> deliverySlots = new List<DeliverUI>();

    [SerializeField, Space(15)] private List<Button> allAnimalButtons = new List<Button>();
    public GameObject notifRef;

    public static DeliveryHolder instance;
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Starts the first unfilled slot and returns it, or returns null when every slot is filled.
    /// count is the number of filled slots ahead of the chosen one. With slots one and two filled,
    /// the third is taken and the buttons are disabled; having no free slot also disables them.
    /// </summary>
    public DeliverUI DeliveryAvailable()
    {
        int count = 0;
        DeliverUI slot = null;

        for (int i = 0; i < deliverySlots.Count; i++)
        {
            DeliverUI b = deliverySlots[i];
            if (b.filled == false)
            {
                slot = b;
                b.StartProgress();
                break;
            }
            count++;
        }

        if(slot == null || count >=2)
        {
            foreach(Button b in allAnimalButtons)
            {
                b.interactable = false;
            }
            
        }

        return slot;
    }

    public void SortSlots()
    {
        int count = 0;

        // Filled slots are placed top-down at y 55.75, 0, -55.75 and so on, while empty slots keep
        // their position.
        Vector2 startPos = new (0, 55.75f);
        float offset = -55.75f;
        for (int i = 0; i < deliverySlots.Count; i++)
        {
            DeliverUI b = deliverySlots[i];
            if (b.filled)
            {
                b.transform.localPosition = startPos + new Vector2(0, offset * count);
                count++;
            }
        }
    }

    public void NotificationCheck()
    {
        bool notif = false;
        int microCount = 0;
        for (int i = 0; i < deliverySlots.Count; i++)
        {
            if (deliverySlots[i].notification.activeSelf)
            {
                notif = true;
                microCount++;
            }
        }

        // Fewer than three slots waiting for pickup re-enables the buttons; three or more disables
        // them.
        if(microCount < 3)
        {
            foreach (Button b in allAnimalButtons)
            {
                b.interactable = true;
            }
        }
        else
        {
            foreach (Button b in allAnimalButtons)
            {
                b.interactable = false;
            }
        }

        notifRef.SetActive(notif);
    }
}

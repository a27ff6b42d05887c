/*
 * One delivery slot in the UI: a slider for arrival progress, a countdown label and a notification
 * marker. DeliveryMan drives it through StartProgress, UpdateProgress and ItemWasRecieved. Each
 * step asks DeliveryHolder to re-sort the slots or re-check notifications.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeliverUI : MonoBehaviour
{
    [ReadOnly]
    public float holdProgressForSave = -1;
    [ReadOnly]
    public AnimalPurchaseData purchaseDataSave;
    [ReadOnly]
    public bool filled;
    public GameObject notification;
    public Slider slideRef;
    public TMP_Text text;

    private void Update()
    {
        if (holdProgressForSave >= 0)
        {
            float totalSecs = holdProgressForSave;
            double maxSecs = System.TimeSpan.MaxValue.TotalSeconds;
            // Clamping to TimeSpan's largest value keeps FromSeconds from overflowing; for
            // example, 125 seconds displays as 2m 5s.
            System.TimeSpan ts = System.TimeSpan.FromSeconds(totalSecs < maxSecs ? totalSecs : maxSecs); // convert to TimeSpan

            // 3) Format
            text.SetText($"{ts.Minutes}m {ts.Seconds}s");
        }
        else text.gameObject.SetActive(false);
    }

    public void StartProgress()
    {
        slideRef.value = 0;
        // filled is set before SortSlots runs, so this slot is included in the layout.
        filled = true;

        DeliveryHolder dhRef = DeliveryHolder.instance != null ? DeliveryHolder.instance : FindAnyObjectByType<DeliveryHolder>(FindObjectsInactive.Include);

        dhRef.SortSlots();
    }

    public void UpdateProgress(float progress)
    {
        filled = true;

        float clamped = Mathf.Clamp01(progress);
        slideRef.value = clamped;
        holdProgressForSave = clamped;

        // After clamping, this is true for any progress of 1 or more, which raises the
        // notification.
        if (clamped == 1)
        {
            notification.SetActive(true);
            DeliveryHolder.instance.NotificationCheck();
        }
    }

    public void ItemWasRecieved()
    {
        holdProgressForSave = -1;
        filled = false;
        notification.SetActive(false);
        gameObject.SetActive(false);

        // Re-enabled so the label shows again the next time this slot is used; Update hid it while
        // the value was negative.
        text.gameObject.SetActive(true);
    }
}

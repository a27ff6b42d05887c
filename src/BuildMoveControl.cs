/*
 * Fires downEvent when the pointer presses this element, then fires upEvent on the frame the left
 * mouse button is released, but only while the manager reports a build move in progress.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BuildMoveControl : MonoBehaviour, IPointerDownHandler
{
    public UnityEvent downEvent;
    public UnityEvent upEvent;

    public Manager manager;

    public void OnPointerDown(PointerEventData eventData)
    {
        downEvent.Invoke();
    }

    private void LateUpdate()
    {
        if (manager == null)
            return;
        if (manager.buildMove_IsMoving == true)
        {
            if (Input.GetMouseButtonUp(0))
            {
                upEvent.Invoke();
            }
        }
    }
}

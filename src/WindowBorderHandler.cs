/*
 * Tells the Manager when the pointer is over a window border that moves or resizes the window, and
 * for a resize border, which side it is.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowBorderHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	Manager manager;

	public bool windowMover, windowResizer;
	public SideGrabbed sideOfResize;

	CursorHandler cursor;


	public void OnPointerEnter(PointerEventData eventData){

		// The Manager is looked up on the first enter and then reused. Exit uses it without a
		// lookup, so it relies on an enter having come first.
		if(manager == null){
			manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
		}

		if(cursor == null){
			cursor = CursorHandler.instance == null ? FindFirstObjectByType<CursorHandler>() : CursorHandler.instance;
		}
		
		if(windowMover){
			manager.mouseOverWindowBorder_Move = true;
		}
		if(windowResizer){
			manager.mouseOverWindowBorder_Resize = true;
			manager.resizeSideGrabbed = sideOfResize;
		}
		
	}
	
	public void OnPointerExit(PointerEventData eventData){
		if(windowMover){
			manager.mouseOverWindowBorder_Move = false;
		}
		if(windowResizer){
			// resizeSideGrabbed keeps its last value on exit.
			manager.mouseOverWindowBorder_Resize = false;
		}
	}

}

/*
 * Marks a UI element as hovered or not, and records the height of every sibling so that the parent
 * layout can animate from those heights. Pointer enter and exit set the currentlyTargeted and
 * forcedSize flags that UIHeightAdjustedElements reads each frame. They also zero that class's
 * shared static timer so its easing restarts, and copy each sibling fitter's current height into
 * currentHeight as the start point of the lerp. baseSize is captured once in Start and is the
 * reference height for hover growth.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ContentFitter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public bool currentlyTargeted;
	public bool forcedSize;
	[ReadOnly] public RectTransform rectTransform;
	/// <summary>
	/// The hover target height is baseSize.y * sizeMultOnHover: a base of 100 with a multiplier of
	/// 1.5 grows toward 150.
	/// </summary>
	public float sizeMultOnHover = 1f;
	[ReadOnly] public float currentMult = 1f;
	[ReadOnly] public Vector2 baseSize;
	[ReadOnly][SerializeField] bool adjusting;

	int direction;

	[ReadOnly] public float currentHeight;

    private void Start(){
        rectTransform = GetComponent<RectTransform>();
        baseSize = rectTransform.sizeDelta;
        currentMult = 1f;
    }

    public void OnPointerEnter(PointerEventData eventData){
		currentlyTargeted = true;
		direction = 1;
		forcedSize = true;
		UIHeightAdjustedElements.timer = 0f;
		SetHeightsOfAllFittersUnderThisParent();
	}

	public void OnPointerExit(PointerEventData eventData){
		currentlyTargeted = false;
		direction = -1;
		forcedSize = false;
		UIHeightAdjustedElements.timer = 0f;
		SetHeightsOfAllFittersUnderThisParent();
	}

	/// <summary>
	/// Walks every child of this element's parent, this one included, and skips children that have
	/// no RectTransform or no ContentFitter.
	/// </summary>
	void SetHeightsOfAllFittersUnderThisParent(){
		//Set current heights of all fitters
		int childCount = transform.parent.childCount;
		for(int i = 0; i < childCount; i++){
			RectTransform child = transform.parent.GetChild(i) as RectTransform;
			ContentFitter fitter = child != null ? child.GetComponent<ContentFitter>() : null;
			if(fitter != null){
				fitter.currentHeight = child.sizeDelta.y;
			}
		}
	}

	IEnumerator AdjustSize() {
		adjusting = true;
		
		float delta = 0.02f;

		//Size up
		while (true) {
			
			yield return new WaitForSeconds(delta);
			if(direction > 0){
				currentMult = Mathf.MoveTowards(currentMult, sizeMultOnHover, 2f * delta);
				rectTransform.sizeDelta = new Vector2(baseSize.x, baseSize.y * currentMult);
				if(currentMult == sizeMultOnHover){
					adjusting = false;
					yield break;
				}
				continue;
			}
			
			//Size Down
			currentMult = Mathf.MoveTowards(currentMult, 1f, 1f * delta);
			rectTransform.sizeDelta = new Vector2(baseSize.x, baseSize.y * currentMult);
			if(currentMult == 1f){
				break;
			}	
		}
		adjusting = false;
		forcedSize = false;
		yield break;
	}

}

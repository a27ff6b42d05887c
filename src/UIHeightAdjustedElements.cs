/*
 * Stacks a fixed list of child UI elements from top to bottom inside this RectTransform and
 * animates their heights every frame. Start collects the active children once and gives each one a
 * ContentFitter. Update then places the children downward from anchored position (0,0), each one
 * below the previous by its height plus spacing. While any fitter has forcedSize set, those
 * children ease toward their base or hovered height and the rest share whatever height is left;
 * otherwise all children share the height equally. The easing progress is the static timer, which
 * ContentFitter pointer events reset to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIHeightAdjustedElements : MonoBehaviour {

    [SerializeField] float spacing = 10f;
    [ReadOnly][SerializeField] RectTransform rectTransform;
    [ReadOnly][SerializeField]List<RectTransform> childUI = new List<RectTransform>();


    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        GetChildren();
    }

    private void Update()
    {
        CalculateAndAdjustChildren();
    }

    /// <summary>
    /// Children that are inactive at Start are left out for good, because the list is never
    /// rebuilt.
    /// </summary>
    void GetChildren(){
        for (int i = 0; i < rectTransform.childCount; i++)
        {
            // Access the RectTransform component
            RectTransform childRect = rectTransform.GetChild(i) as RectTransform;
        
            // Ensure the child has a RectTransform component
            if (childRect == null)
            {
                continue;
            }

            if(!childRect.gameObject.activeInHierarchy){
                continue;
            }
            
            childUI.Add(childRect);

            if(childRect.GetComponent<ContentFitter>() == null){
                childRect.gameObject.AddComponent<ContentFitter>();
            }
        }
    }

    /// <summary>
    /// Static, so every instance shares one value. It counts up to 1 second and is clamped there.
    /// </summary>
    [ReadOnly] public static float timer;
    public void CalculateAndAdjustChildren()
    {
        
        int childCount = childUI.Count;    
        bool resized = false;        
        float sizeOccupied = 0;
        int fixedCount = 0;

        Vector2 startPos = Vector2.zero;

        //Calculate space taken up
        foreach (var child in childUI)
        {
            ContentFitter fit = child.GetComponent<ContentFitter>();
            if(fit == null){
                continue;
            }
            if(!fit.forcedSize){
                continue;
            }

            resized = true;
            sizeOccupied += child.sizeDelta.y;
            fixedCount += 1;
        }

        float parentHeight = rectTransform.sizeDelta.y;

        if(resized){

            //Calculate Space remaining from this
            float remaningHeightForNonForced = (parentHeight - sizeOccupied - (childCount-1) * spacing) / (childCount-fixedCount);

            //Calculate Spacing based on all children and desired spacing
            //unforced resizing

            if(timer < 1f){
                timer += Time.deltaTime;
            }
            if(timer > 1f){
                timer = 1f;
            }
            
            // Dividing by 0.3 makes the ease input reach 1 about 0.3 seconds after a pointer
            // event. The unforced children below multiply it by 1.3, so they reach 1 sooner.
            float neweaseVal = timer/0.3f;
            Vector2 childPosition = startPos;

            for (int i = 0; i < childCount; i++){
                
                RectTransform child = childUI[i];
                ContentFitter fit = child.GetComponent<ContentFitter>();

                if(!fit.forcedSize){
                    
                    //Lerp Sizes
                    float mult = remaningHeightForNonForced / fit.baseSize.y;
                    fit.currentMult = Mathf.MoveTowards(fit.currentMult, mult, Time.deltaTime);
                    
                    Vector2 newSize = child.sizeDelta;
                    // Lerps from the height ContentFitter recorded at the last pointer event, not
                    // from the current height, so each animation restarts from where the child was
                    // at that moment.
                    newSize.y = Mathf.Lerp(fit.currentHeight, remaningHeightForNonForced, Manager.EaseOutCubic(neweaseVal * 1.3f));
                    child.sizeDelta = newSize;
                    
                    //Set Child Position
                    child.anchoredPosition = childPosition;
                    childPosition.y -= (newSize.y + spacing);
    
                    continue;
                }
                
                //we are forced
                if(fit.currentlyTargeted){
                    fit.currentMult = Mathf.MoveTowards(fit.currentMult, fit.sizeMultOnHover, Time.deltaTime);
                } else {
                    fit.currentMult = Mathf.MoveTowards(fit.currentMult, 1f, Time.deltaTime);
                }
                // A hovered child aims for base height times sizeMultOnHover; any other forced
                // child returns to its base height.
                float heightToAdd = fit.currentlyTargeted ? fit.baseSize.y * fit.sizeMultOnHover : fit.baseSize.y;
                child.sizeDelta = fit.currentlyTargeted ? 
                    new Vector2(child.sizeDelta.x, Mathf.Lerp(fit.currentHeight, heightToAdd, Manager.EaseOutCubic(neweaseVal))) : 
                    new Vector2(child.sizeDelta.x, Mathf.Lerp(fit.currentHeight, heightToAdd, Manager.EaseOutCubic(neweaseVal)));


                if(!fit.currentlyTargeted){
                    // Once a non-hovered forced child is exactly back at its base height, it
                    // rejoins the equal-share group on the next frame.
                    if(child.sizeDelta.y == heightToAdd){
                        fit.forcedSize = false;
                    }
                }
                //Set Child Position
                child.anchoredPosition = childPosition;
                childPosition.y -= (child.sizeDelta.y + spacing);
            }
            
            return;
        }
        
        //Resize all to fit with no forced greater children
        
        //Calculate Spacing based on all children and desired spacing
        float remaningHeight = (parentHeight - (childCount-1) * spacing) / childCount;
        
        if(timer < 1f){
            timer += Time.deltaTime;
        }
        if(timer > 1f){
            timer = 1f;
        }
        
        float easeVal = timer/0.3f;
        Vector2 startVector = startPos;

        for(int i = 0; i < childCount; i++){

            RectTransform child = childUI[i];
            ContentFitter fit = child.GetComponent<ContentFitter>();

            //Lerp Sizes
            float mult = remaningHeight / fit.baseSize.y;
            fit.currentMult = Mathf.MoveTowards(fit.currentMult, mult, Time.deltaTime);
            
            Vector2 newSize = child.sizeDelta;
            
            // Here the lerp starts from the current height each frame, so the height closes a
            // share of the remaining gap each frame instead of following one fixed curve.
            newSize.y = Mathf.Lerp(newSize.y, remaningHeight, Manager.EaseOutCubic(easeVal));
            child.sizeDelta = newSize;
            
            //Set Child Position
            child.anchoredPosition = startVector;
            startVector.y -= (newSize.y + spacing);
        }

    }
    
}

/*
 * Adds idle motion and a one-off wobble to a transform. Start records the starting rotation, scale
 * and time, then schedules one rotation loop and one scale loop to run every 0.02 seconds. Each
 * loop sets its value from elapsed time rather than adding to it, so the motion does not drift.
 * DoWobble runs a spring-driven tilt on the z angle. While it runs, the wobbling flag makes the
 * idle loops skip their ticks, so the two never write the transform at the same time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEnhancements : MonoBehaviour {

    public float speedRot, speedSize;
    public float scaleRot, scaleSize;

    public bool rotateCirc, rotateBackNForth, scaleVertical, scaleHorizontal;

    bool wobbling;

    Vector3 startRot, startScale;
    float startTime;

    bool routining;
    Coroutine wobbleRoutine;

    Manager.SpringValue spring;

    private void Start(){
        startTime = Time.time;
        startScale = transform.localScale;
        startRot =  transform.localEulerAngles;

        float tick = 0.02f;

        // Circular rotation takes priority over back-and-forth, and horizontal scaling takes
        // priority over vertical, so at most one loop of each kind runs.
        if(rotateCirc){
            InvokeRepeating("RotateCirc", 0, tick);
        } 
        else if (rotateBackNForth){
            InvokeRepeating("RotateBackNForth", 0, tick);
        }
        
        if (scaleHorizontal){
            InvokeRepeating("ScaleHorizontal", 0, tick);
        } 
        
        else if (scaleVertical){
            InvokeRepeating("ScaleVertical", 0, tick);
        }

    }

    void RotateCirc(){
        if(wobbling){
            return;
        }    
        float time = (Time.time - startTime) * speedRot;
        // Sine on x and cosine on y trace a circle of radius scaleRot degrees. At time zero, y is
        // already offset by the full scaleRot.
        transform.localEulerAngles = new Vector3(startRot.x + Mathf.Sin(time) * scaleRot, startRot.y + Mathf.Cos(time) * scaleRot, startRot.z);
    }

    void RotateBackNForth(){
        if(wobbling){
            return;
        }    
        float time = (Time.time - startTime) * speedRot;
        transform.localEulerAngles = new Vector3(startRot.x, startRot.y, startRot.z + Mathf.Sin(time) * scaleRot);
    }

    void ScaleHorizontal(){
        if(wobbling){
            return;
        }   
        float time = (Time.time - startTime) * speedSize;
        transform.localScale = new Vector3(startScale.x + Mathf.Sin(time) * scaleSize, startScale.y, startScale.z);
    }

    void ScaleVertical(){
        if(wobbling){
            return;
        }   
        float time = (Time.time - startTime) * speedSize;
        transform.localScale = new Vector3(startScale.x, startScale.y + Mathf.Sin(time) * scaleSize, startScale.z);
    }

    private void OnDisable(){
        // A wobble cut off by deactivation never clears its flags, so the loops would stay
        // stopped after the object is shown again.
        wobbling = false;
        routining = false;
    }

    public void DoWobble(float scale = 4f){
        // Stopping the running wobble skips its closing flag resets, but the new Wobble sets both
        // flags again at once. The spring object is kept, so a restart begins from its current
        // value and velocity.
        if(routining && wobbleRoutine != null){
            StopCoroutine(wobbleRoutine);
        }
        wobbleRoutine = StartCoroutine(Wobble(scale));
    }

    public IEnumerator Wobble(float scale) {
        routining = true;
        wobbling = true;

        float currentTarget = -1f;
        float timer = 0f;
        
        float delta = 0.02f;     
        bool done = false;
        
        Vector3 baseRot = transform.eulerAngles;
        float scaleHold = scale;

        // The short-circuit on !done keeps the still-null spring from being read on the first
        // check. After that, the loop continues until the spring is at rest.
        while(!done || (spring.currentValue != 0f || spring.currentVelocity > 0.0001f)){
            
            yield return YieldCache._waitForSeconds0_02;

            if(spring == null){
                spring = new Manager.SpringValue(){
                    stiffness = 1200, 
                    damping = 18,
                    currentValue = 0f
                };
            }

            timer += delta;
            // With 0.02-second steps, the timer passes 0.05 on the third step. The target is
            // -scale for two steps, then +scale for three more, then 0, which ends the schedule.
            if(!done && timer >= 0.05f){
                timer = 0f;
                if (currentTarget == 0f) {
                    currentTarget = 1f;
                } else if (currentTarget == -1f){ 
                    currentTarget = 1f;
                }else if (currentTarget == 1f) {
                    currentTarget = 0f;
                    done = true;
                }
            }
            
            Manager.SpringCalculation(spring, currentTarget * scaleHold, 0.02f);
            float val = spring.currentValue;

            // The spring value becomes the absolute world z angle. With the default scale of 4,
            // the targets swing between -4 and 4 degrees before settling at 0.
            transform.eulerAngles = new Vector3(baseRot.x, baseRot.y, val);

        }
        
        routining = false;
        wobbling = false;

    }

}

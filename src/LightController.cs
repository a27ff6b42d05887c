/*
 * Drives the Light2D on the first child. Fire lights ignore turn-on and turn-off requests. Each
 * FixedUpdate they move intensity and radii on sine waves, and they show or hide particles to
 * match SettingsHolder.Particles. Other lights get a random delay from TurnOnLight or TurnOffLight
 * before StartLightFlicker or StopLightFlicker runs. That method starts the LightFlicker
 * coroutine, which fades intensity. flickering stops a second coroutine from starting, and turnOn
 * records the last request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightController : MonoBehaviour
{
    [ReadOnly] public bool flickering;
    [ReadOnly] public bool turnOn;
    public bool fire;

    private float intensityBase;
    private float intensityTarget;
    private float intensityCurrent;
    private float startTime;
    private float fireSpeed;

    private float outRadBase;
    private float inRadBase;

    private int flickerCount;
    private float flickerTime;

    private Light2D lighty;

    public bool hasParticles;
    public GameObject particleObject;
    public void Awake()
    {
        // There must be a Light2D on child 0. Its intensity and radii are captured once here as
        // the bases for every later change.
        lighty = transform.GetChild(0).GetComponent<Light2D>();
        intensityBase = lighty.intensity;
        startTime = Time.time;
        // A random rate per light keeps neighbouring fires out of step.
        fireSpeed = Random.Range(0.8f, 1.2f);
        outRadBase = lighty.pointLightOuterRadius;
        inRadBase = lighty.pointLightInnerRadius;
        if (fire)
        {
            // Only fire lights that also have an AudioSource are added to
            // AudioManager.manualAddedFade.
            if (TryGetComponent(out AudioSource src))
            {
                AudioManager.manualAddedFade.Add(gameObject);
            }
        }
    }
    private void FixedUpdate()
    {
        if (!fire) return;
        float newTime = (Time.time - startTime) * fireSpeed;
        // With intensityBase 1, the intensity swings between 0.8 and 1.2. The radius wave is also
        // scaled by intensityBase, so the outer radius moves ±0.1 and the inner ±0.15.
        lighty.intensity = intensityBase + (((float)System.Math.Sin(newTime)) * (intensityBase * 0.2f));
        float flamSin = ((float)System.Math.Sin(newTime * 0.32f)) * intensityBase;
        lighty.pointLightOuterRadius = outRadBase + (flamSin * 0.1f);
        lighty.pointLightInnerRadius = inRadBase + (flamSin * 0.15f);

        if (!hasParticles) return;
        // The particle object is toggled only when its state differs from the setting, so
        // SetActive is not called every step.
        if (!SettingsHolder.Particles && particleObject.activeSelf)
        {
            particleObject.SetActive(false);
        }
        else if (SettingsHolder.Particles && !particleObject.activeSelf)
        {
            particleObject.SetActive(true);
        }
    }

    public void TurnOnLight()
    {
        if (fire) return;
        // The delay is between 1 and 90/frameRate seconds, so at 30 fps it is 1 to 3 seconds.
        // Invoke finds the method by its string name, so renaming StartLightFlicker breaks this
        // call.
        float frameRate = DayNightHandler.instance.dayNightClip.frameRate;
        float inv = Random.Range(1f, 90 / frameRate);
        Invoke("StartLightFlicker", inv);
    }
    public void TurnOffLight()
    {
        if (fire) return;
        float frameRate = DayNightHandler.instance.dayNightClip.frameRate;
        // Same as above with 70/frameRate, which gives 1 to about 2.33 seconds at 30 fps.
        float inv = Random.Range(1f, 70 / frameRate);
        Invoke("StopLightFlicker", inv);
    }

    public void StartLightFlicker()
    {
        turnOn = true;
        // While a fade is running, only turnOn changes here. The running coroutine keeps the
        // target it started with.
        if (!flickering)
        {
            intensityTarget = intensityBase;
            intensityCurrent = 0;
            lighty.intensity = intensityCurrent;
            flickerCount = 4;
            flickerTime = 0.4f;
            lighty.enabled = true;
            StartCoroutine(LightFlicker());
        }
    }
    public void StopLightFlicker()
    {
        turnOn = false;
        if (!flickering)
        {
            intensityTarget = 0;
            intensityCurrent = intensityBase;
            lighty.intensity = intensityCurrent;
            flickerCount = 2;
            flickerTime = 0.2f;
            lighty.enabled = true;
            StartCoroutine(LightFlicker());
        }
    }

    IEnumerator LightFlicker()
    {
        flickering = true;
        // speed assumes each wait lasts 0.02 s, which gives 0.01 per step, or 0.5 intensity per
        // second. With a base of 1, a full fade takes 100 steps, about 2 seconds.
        float deltaTime = 0.02f;
        float speed = 0.5f * deltaTime;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            // The two branches change intensity in the same way. Both leave through flickering =
            // false, one directly and one after the loop.
            if (turnOn)
            {
                intensityCurrent = Mathf.MoveTowards(intensityCurrent, intensityTarget, speed);
                lighty.intensity = intensityCurrent;
                if (intensityCurrent == intensityTarget)
                {
                    flickering = false;
                    yield break;
                }
            }
            else
            {

                intensityCurrent = Mathf.MoveTowards(intensityCurrent, intensityTarget, speed);
                lighty.intensity = intensityCurrent;
                if (intensityCurrent == intensityTarget)
                {
                    break;
                }
            }
        }
        flickering = false;
    }

}

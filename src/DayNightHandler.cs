/*
 * Runs the night-time side of the scene. It tints rain particles by the sun light, animates a
 * pooled set of fireflies, waters farm tiles at random intervals, and switches scene lights and
 * audio. StartLights and StopLights flip the shared nightTime flag. Update reads that flag each
 * frame: by day it fades fireflies out, and by night it grows them, waters tiles and spawns more.
 * Fireflies live in spawnedFireflies: GrabAFirefly reuses an inactive entry or instantiates a new
 * one, and Update deactivates flies to hand them back. The lazily found Manager supplies the
 * tiles, the watering and the spawn area.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class DayNightHandler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake overwrites it.
    /// </summary>
    public static DayNightHandler instance;

    [System.Serializable]
    private class Firefly
    {
        public GameObject ob;
        public Transform tRef;
        public float size;
        public Light2D lightRef;
        public float rot;
        public float sineAdd;
        public float moveSpeed = 1;
    }

    /// <summary>
    /// Every firefly ever spawned. The shown code never removes entries; it only deactivates and
    /// reactivates them.
    /// </summary>
    private List<Firefly> spawnedFireflies = new List<Firefly>();

    public AnimationClip dayNightClip;
    [ReadOnly] public bool nightTime;
    public GameObject fireflyPrefab;
    public Light2D theSunRef;

    public List<ParticleSystem> rainParticleSystems = new();
    [ReadOnly]
    public List<Color> startColors = new();

    /// <summary>
    /// Seconds since the last watering check. It only counts up at night and is compared against
    /// waterTime.
    /// </summary>
    private float w_Timer;
    private float waterTime;

    /// <summary>
    /// Seconds since the last firefly spawn, compared against fireflyTime and reset by StopLights.
    /// </summary>
    private float f_Timer;
    private float fireflyTime;

    public Animator anim;
    private Manager manager;
    /// <summary>
    /// Fills manager from the singleton or a scene search when it is null. It returns true only on
    /// calls that did the lookup, and if both lookups come back empty it tries again on the next
    /// call.
    /// </summary>
    private bool ManagerNullCheck()
        {
            if (manager == null)
            {
                manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
                return true;
            }

            return false;
        }

    /// <summary>
    /// FixedUpdate only does its work when frame reaches frameCount, so with 2 the rain tint is
    /// refreshed on every second fixed step.
    /// </summary>
    private int frameCount = 2;
    private int frame;

    private void Awake()
    {
        // Replaces any Animator assigned in the inspector with the one on this object.
        anim = GetComponent<Animator>();
        instance = this;
        SetRandomWaterCheckTimer();
        // The first firefly waits the long 4 to 6 second interval; each later spawn uses the short
        // one.
        SetRandomFireflySpawnTimer(false);

        foreach (ParticleSystem p in rainParticleSystems)
        {
            startColors.Add(p.main.startColor.color);
        }
    }

    private void FixedUpdate()
    {
        frame++;
        if (frame < frameCount) return;
        frame = 0;

        Color sunColor = theSunRef.color;
        float rainFade = 1f - theSunRef.intensity; // 0 = bright, 1 = dark

        int count = rainParticleSystems.Count;
        for (int i = 0; i < count; i++)
        {
            // main is a struct, but setting startColor through it still updates the particle
            // system.
            var main = rainParticleSystems[i].main;

            // base color from start
            Color baseCol = startColors[i];

            // modulate by sun
            Color modulated = baseCol * sunColor;

            // lean back toward stock color a bit (prevents over-saturation)
            Color col = Color.Lerp(
                baseCol,
                modulated,
                0.42f // 0 = no tint, 1 = full tint
            );

            // The colour multiply above also scaled alpha, so alpha is rebuilt from the base
            // value. With base alpha 1 and sun intensity 0.2, rainFade is 0.8 and alpha becomes 1
            // - 0.44 = 0.56. Darker skies or a low base alpha bottom out at 0.1. For the tint
            // itself, a base channel of 1 under a sun channel of 0.5 blends to 0.79.
            col.a = Mathf.Max(baseCol.a - rainFade * 0.55f, 0.1f);

            main.startColor = col;
        }
    }

    // Update is called once per frame
    void Update()
    {
        float tDeltaT = Time.deltaTime;

        // The return value is ignored; the call only ensures manager is set before the watering
        // and spawning code below uses it.
        ManagerNullCheck();
        // Day branch: fireflies drift and fade out. The method then returns before reaching the
        // watering and spawn timers, so those only advance at night.
        if (nightTime == false)
        {
            if (spawnedFireflies.Count > 0)
            {
                // One shared sway value in the range ±2.5 for every fly this frame; each fly
                // scales it by its own sineAdd and size.
                float sin = Mathf.Sin(Time.time * 2) * 2.5f;

                foreach (Firefly fly in spawnedFireflies)
                {
                    if (fly.ob.activeSelf)
                    {
                        Transform tRef = fly.tRef;
                        Light2D lightRef = fly.lightRef;
                        float currentScale = tRef.localScale.x;

                        float targetScale = 0;
                        bool destroy = false;
                        // Integer Random.Range excludes its upper bound, so this is true on about
                        // one frame in five, which staggers the shrink. On other frames the fly
                        // only keeps moving.
                        if (Random.Range(0, 5) == 0)
                        {

                            if (currentScale != targetScale)
                            {
                                tRef.localScale = Vector3.one * Mathf.MoveTowards(currentScale, targetScale, tDeltaT);
                                lightRef.intensity = Mathf.MoveTowards(lightRef.intensity, targetScale, tDeltaT);

                                // MoveTowards stops exactly at its target, so both values do reach
                                // zero. Only then is the fly deactivated, which frees it for
                                // reuse.
                                if (tRef.localScale == Vector3.zero && lightRef.intensity == 0)
                                {
                                    if (fly.ob.activeSelf)
                                    {
                                        fly.ob.SetActive(false);
                                    }
                                    // destroy only skips this frame's movement below; no object is
                                    // destroyed.
                                    destroy = true;
                                }
                            }
                            else
                            {
                                if (fly.ob.activeSelf)
                                {
                                    fly.ob.SetActive(false);
                                }
                                destroy = true;
                            }
                        }



                        if (destroy == false)
                        {
                            // The heading is the spawn angle plus sway. For example, rot -5,
                            // sineAdd 4, size 1.5 and sin 2.5 give -5 + 15 = 10 degrees, and the
                            // next line moves along the rotated up vector.
                            tRef.eulerAngles = new Vector3(0, 0, fly.rot + sin * fly.sineAdd * fly.size);
                            tRef.position += tDeltaT * fly.moveSpeed * tRef.up;

                            // A fly that climbs to world y 24 is deactivated and becomes free for
                            // reuse.
                            if (tRef.position.y >= 24)
                            {
                                fly.ob.SetActive(false);
                            }
                        }
                    }
                }
            }

            return;
        }

        if (spawnedFireflies != null && spawnedFireflies.Count > 0)
        {
            float sin = Mathf.Sin(Time.time * 2) * 2.5f;

            foreach (Firefly fly in spawnedFireflies)
            {
                if (fly.ob.activeSelf)
                {
                    Transform tRef = fly.tRef;
                    Light2D lightRef = fly.lightRef;
                    float currentScale = tRef.localScale.x;

                    // Scale and light intensity both approach size at one unit per second,
                    // starting from the 0.01 that GrabAFirefly sets. Once the scale matches, this
                    // block stops running, so intensity and radius also stop being adjusted.
                    float targetScale = 1 * fly.size;
                    if (currentScale != targetScale)
                    {
                        tRef.localScale = Vector3.one * Mathf.MoveTowards(currentScale, targetScale, tDeltaT);
                        lightRef.intensity = Mathf.MoveTowards(lightRef.intensity, targetScale, tDeltaT);
                        lightRef.pointLightOuterRadius = Mathf.MoveTowards(lightRef.pointLightOuterRadius, 0.83f * fly.size, tDeltaT);
                    }

                    tRef.eulerAngles = new Vector3(0, 0, fly.rot + sin * fly.sineAdd * fly.size);
                    tRef.position += tDeltaT * fly.moveSpeed * tRef.up;

                    if (tRef.position.y >= 24)
                    {
                        fly.ob.SetActive(false);
                    }
                }
            }
        }

        w_Timer += tDeltaT;

        // Each due check waters every tile returned by GetAnyUnwateredTile(1). The interval is
        // re-rolled only when a list comes back, so a null result repeats the check after the same
        // delay.
        if (w_Timer >= waterTime)
        {
            w_Timer = 0;
            List<Manager.FarmTileData> checkList = manager.GetAnyUnwateredTile(1);
            if (checkList != null)
            {
                foreach (Manager.FarmTileData tData in checkList)
                {
                    if (tData != null)
                    {
                        manager.WaterTile(tData);
                    }
                }

                SetRandomWaterCheckTimer();
            }
        }

        f_Timer += tDeltaT;

        if (f_Timer >= fireflyTime)
        {
            f_Timer = 0;
            // GrabAFirefly re-rolls fireflyTime to the short interval.
            GrabAFirefly();
        }
    }

    /// <summary>
    /// Activates the first inactive pooled fly, or instantiates a new one when all are active. It
    /// then re-randomises the fly and places it below a random point of the terrace area, at scale
    /// and intensity 0.01, so the night branch of Update grows it in.
    /// </summary>
    private void GrabAFirefly()
    {
        Firefly ff = null;
        foreach (Firefly fly in spawnedFireflies)
        {
            if (fly.ob.activeSelf == false)
            {
                ff = fly;
                fly.ob.SetActive(true);
                break;
            }
        }

        // Tilts between 20 degrees one way and 10 the other. Because flies move along their up
        // vector, this sets the drift direction.
        float randomRot = Random.Range(-20f, 10f);
        Quaternion rot = Quaternion.Euler(0, 0, randomRot);
        float randomX = Random.Range(-1f, 1f);

        // x varies by up to one unit either side, and y lies 3 to 15 units below the terrace
        // point.
        Vector3 randomPos = manager.GetRandomPointInTerraceArea() + new Vector3(randomX, Random.Range(-15f, -3f), 0);

        //Will Need to Make if theres no asset left;
        if (ff == null)
        {
            GameObject instance = Instantiate(fireflyPrefab, randomPos, rot);
            Transform tRef = instance.transform;
            ff = new Firefly
            {
                ob = instance,
                tRef = tRef,
                lightRef = instance.GetComponentInChildren<Light2D>(),

            };

            spawnedFireflies.Add(ff);
        }
        // Stored as sineAdd, the sway multiplier, between 2 and 8.
        float circlerSize = Random.Range(2f, 8f);

        ff.size = Random.Range(0.8f, 1.8f);
        ff.moveSpeed = Random.Range(0.6f, 1.2f);
        ff.rot = randomRot;
        ff.sineAdd = circlerSize;
        ff.lightRef.intensity = 0.01f;
        ff.tRef.rotation = rot;
        ff.tRef.localScale = Vector3.one * 0.01f;
        ff.tRef.position = randomPos;

        SetRandomFireflySpawnTimer(true);
    }

    private void SetRandomWaterCheckTimer()
    {
        // With a float argument the float overload applies, so the interval is anywhere from 0.6
        // to 7 seconds.
        waterTime = Random.Range(0.6f, 7);
    }

    private void SetRandomFireflySpawnTimer(bool small)
    {
        // 0.25 to 0.85 seconds between spawns once spawning has begun, and 4 to 6 seconds before
        // the first one after Awake.
        fireflyTime = small ? Random.Range(0.25f, 0.85f) : Random.Range(4f, 6f);
    }

    /// <summary>
    /// Switches to night. nightTime is set first because it is passed to the audio calls; then
    /// every LightController that is off and not flickering is turned on.
    /// </summary>
    public void StartLights()
    {
        nightTime = true;

        // Prefers the audio manager cached on Manager, then the AudioManager singleton, then a
        // scene search.
        AudioManager aManager = Manager.audioManagerSet ?
                                Manager.audioManager :
                                AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();

        aManager.StartPlayingSong(nightTime, Manager.currentWeather);
        aManager.DayNightAmbientSwap(nightTime);

        LightController[] allLights = FindObjectsByType<LightController>(FindObjectsSortMode.None);

        foreach (LightController l in allLights)
        {
            if (l != null && l.turnOn == false && l.flickering == false)
            {
                l.TurnOnLight();
            }
        }

    }

    /// <summary>
    /// Repeats StartLights' switch-on pass without touching audio, and does nothing while nightTime
    /// is false.
    /// </summary>
    public void CheckLights()
    {
        LightController[] allLights = FindObjectsByType<LightController>(FindObjectsSortMode.None);

        foreach (LightController l in allLights)
        {
            if (l != null && nightTime == true && l.turnOn == false && l.flickering == false)
            {
                l.TurnOnLight();
            }
        }
    }

    /// <summary>
    /// Resets the spawn timer to a short interval so the next night's first firefly comes quickly.
    /// It clears nightTime so Update takes the day branch, and turns off lights that are on and not
    /// flickering. Audio is swapped only when Manager's audio manager is set.
    /// </summary>
    public void StopLights()
    {
        f_Timer = 0;
        SetRandomFireflySpawnTimer(true);
        nightTime = false;
        if (Manager.audioManagerSet)
            Manager.audioManager.DayNightAmbientSwap(nightTime);

        LightController[] allLights = FindObjectsByType<LightController>(FindObjectsSortMode.None);

        foreach (LightController l in allLights)
        {
            if (l != null && l.turnOn == true && l.flickering == false)
            {
                l.TurnOffLight();
            }
        }
    }
}

/*
 * Keeps the wind, particle, water-quality and render-scale settings on one static instance and
 * pushes them onto scene objects and the settings UI. CheckSettings re-applies the stored values:
 * it refreshes the toggle sprites, swaps the water tilemap materials and moves both sliders to
 * match the fields. Float entry points convert values into an enum level or a clamped render scale
 * before applying them.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using MessagePack;
using TMPro;
using Unity.Burst.Intrinsics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class SettingsHolder : MonoBehaviour
{
    public static SettingsHolder instance;
    public bool wind;
    public bool particles;
    public float renderResolutionScale = 1;
    public QualityLevel waterQuality;
    [Serializable] public class WaterQualityHolder
    {
        public QualityLevel qualityLevel;
        public Material pondWater;
        public Material waterFieldWater;
        public Material riverWater;
        public Material undergroundWater;
    }
    public enum QualityLevel {Low, Medium, High}
    [SerializeField] private List<WaterQualityHolder> waterQualityHolder = new List<WaterQualityHolder>();
    [SerializeField] private Image windSettingButtonImage;
    [SerializeField] private Image particlesSettingButtonImage;
    [SerializeField] private Slider waterQualitySlider;
    [SerializeField] private UnityEngine.Tilemaps.TilemapRenderer pondTilemap;
    [SerializeField] private UnityEngine.Tilemaps.TilemapRenderer waterfieldTilemap;
    [SerializeField] private UnityEngine.Tilemaps.TilemapRenderer riverTilemap;
    [SerializeField] private UnityEngine.Tilemaps.TilemapRenderer undergroundTilemap;
    [SerializeField] private UniversalRenderPipelineAsset renderAsset;
    [SerializeField] private Slider renderScaleSlider;
    /// <summary>
    /// These read through instance, so they need Awake to have assigned it first.
    /// </summary>
    public static bool Wind => instance.wind;
    public static bool Particles => instance.particles;

    void Awake()
    {
        // Only the first instance is kept; later ones run but are not reachable through instance.
        if (instance == null)
            instance = this;
    }

    public void CheckSettings()
    {
        CheckWindSetting();
        CheckParticlesSetting();
        // Materials are applied from the stored level before the slider is synced to it.
        ChangeWaterQuality((int)waterQuality);
        CheckWaterQualitySetting();
        CheckResolutionScaleSetting();
    }

    public void ChangeWaterQuality(float value)
    {
        // Rounds to the nearest level, e.g. 1.6 becomes 2, which is High.
        waterQuality = (QualityLevel)Mathf.RoundToInt(value);
        // Find returns the first matching entry; when none matches, the tilemaps keep their
        // current materials.
        var holder = waterQualityHolder.Find(x => x.qualityLevel == waterQuality);

        if (holder != null)
        {
            pondTilemap.material = holder.pondWater;
            riverTilemap.material = holder.riverWater;
            undergroundTilemap.material = holder.undergroundWater;
            waterfieldTilemap.material = holder.waterFieldWater;
        }
    }

    void CheckWaterQualitySetting()
    {
        waterQualitySlider.value = (int)waterQuality;
    }

    public void ChangeResolutionScale(float value)
    {
        // Bounded by the slider range, e.g. 1.3 becomes 1 when the slider's maximum is 1.
        renderResolutionScale = Mathf.Clamp(value, renderScaleSlider.minValue, renderScaleSlider.maxValue);
        renderAsset.renderScale = renderResolutionScale;
    }

    void CheckResolutionScaleSetting()
    {
        renderScaleSlider.value = renderResolutionScale;
    }

    public void SetWindSetting()
    {
        wind = !wind;
        CheckWindSetting();
    }
    void CheckWindSetting()
    {
        // Sprite index 1 shows the enabled state and 0 the disabled state.
        windSettingButtonImage.sprite = Manager.instance.focusButtonCheckBoxes[wind ? 1 : 0];
    }

    public void SetParticlesSetting()
    {
        particles = !particles;
        CheckParticlesSetting();
    }

    void CheckParticlesSetting()
    {
        particlesSettingButtonImage.sprite = Manager.instance.focusButtonCheckBoxes[particles ? 1 : 0];

        // Falls back to a scene search when the static handle is unset; particles are cleared on
        // every check, whatever the new value.
        var particleHandler = ParticleHandler.instance != null ? ParticleHandler.instance : FindAnyObjectByType<ParticleHandler>();

        if (particleHandler != null)
            particleHandler.DisableAllParticles();
    }
}

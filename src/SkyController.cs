/*
 * Drives a sky material from the sun animator's progress, in edit mode as well as in play.
 * LateUpdate turns the animator's layer-0 normalized time into the day phase time01. Update sends
 * the sun elevation and the sunrise and sunset weights for that phase to skyMat. Update runs
 * before LateUpdate, so the material always uses the previous frame's phase.
 */
using UnityEngine;

[ExecuteAlways]
public class SkyController : MonoBehaviour
{
    [Range(0f, 1f)] public float time01;          // 0..1 day phase
    [Header("Windows")]
    public Vector2 sunriseWindow = new Vector2(0.20f, 0.29f);
    public Vector2 sunsetWindow  = new Vector2(0.70f, 0.79f);

    public Material skyMat;
    public Animator sunAnim;
    void Update()
    {
        if (!skyMat) return;

        // This maps the phase onto a sine wave: t=0 gives -1, t=0.25 gives 0, and t=0.5 gives 1.
        float elev = Mathf.Sin(time01 * Mathf.PI * 2f - Mathf.PI / 2f);
        float sunrise = SmoothWindow(time01, sunriseWindow.x, sunriseWindow.y);
        float sunset  = SmoothWindow(time01, sunsetWindow.x,  sunsetWindow.y);

        skyMat.SetFloat("_SunElevation", elev);
        skyMat.SetFloat("_Sunrise01", sunrise);
        skyMat.SetFloat("_Sunset01", sunset);
    }

    private void LateUpdate()
    {
        // The offset is added and whole cycles are removed. For example, 1.8 becomes 2.121, then
        // 0.121.
        var normalizedTime = 0.321f + sunAnim.GetCurrentAnimatorStateInfo(0).normalizedTime;
        while(normalizedTime > 1f)
            normalizedTime--;
        time01 = normalizedTime;
    }

    /// <summary>
    /// Returns a smoothed bump, 0 at both window edges and 1 at the midpoint. With 0.20..0.29 and
    /// t=0.2225: x=0.25, min·2=0.5, smoothstep 0.5. It also returns 0 outside the window or when
    /// the bounds are inverted.
    /// </summary>
    static float SmoothWindow(float t, float a, float b)
    {
        a = a < 0 ? 0 : a;
        b = b > 1 ? 1 : b;
        if (b <= a) return 0f;
        if(t < a) return 0;
        if(t > b) return 0;
        var x = Mathf.InverseLerp(a, b, t);
        return Mathf.SmoothStep(0f, 1f, Mathf.Min(x, 1f-x)*2f);
    }
}

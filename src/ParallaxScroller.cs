/*
 * Scrolls a renderer's main texture every frame, in edit mode too, by adding a UV offset that
 * grows steadily with time to an offset proportional to the followed camera's position. The
 * texture drifts on its own and also shifts as the view moves.
 */
using UnityEngine;

[ExecuteAlways]
public class ParallaxScroller : MonoBehaviour
{
    public Vector2 uvSpeed = new Vector2(0.02f, 0f);
    [Range(0f, 1f)]
    public float parallax = 0.2f;
    public Renderer targetRenderer;
    public Transform followCamera;

    private Vector2 uvOffset;

    void Reset()
    {
        targetRenderer = GetComponent<Renderer>();
        if (!followCamera && Manager.mainCamera)
        {
            followCamera = Manager.mainCamera.transform;
        }
    }

    void Update()
    {
        if (!targetRenderer || !targetRenderer.sharedMaterial) return;


        uvOffset += uvSpeed * Time.deltaTime;
        Vector3 camPos = followCamera ? followCamera.position : Vector3.zero;
        // Example: a camera at x 10 with parallax 0.2 shifts the texture by 10 * 0.2 * 0.02 = 0.04
        // in U.
        Vector2 parallaxOffset = new Vector2(camPos.x, camPos.y) * parallax * 0.02f;
        Material mat = Application.isPlaying ? targetRenderer.material : targetRenderer.sharedMaterial;

        mat.mainTextureOffset = uvOffset + parallaxOffset;
        mat.mainTextureScale = Vector2.one;
    }
}

// Stand-in for the Unity engine's Camera, Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility: an orthographic projection from the camera's transform, orthographicSize and the screen size; canvases hold their settings and draw nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled camera tagged "MainCamera", as in Unity.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The game is 2D: its cameras are orthographic.
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        // World units per screen pixel: the view is 2 * orthographicSize high.
        float UnitsPerPixel => 2f * orthographicSize / pixelRect.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Rect r = pixelRect;
            return new Vector3(r.center.x + (position.x - cam.x) / UnitsPerPixel, r.center.y + (position.y - cam.y) / UnitsPerPixel, position.z - cam.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Rect r = pixelRect;
            return new Vector3(cam.x + (position.x - r.center.x) * UnitsPerPixel, cam.y + (position.y - r.center.y) * UnitsPerPixel, cam.z + position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(WorldToScreenPoint(position));
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        public bool cull { get; set; }
    }

    public static class RectTransformUtility
    {
        // A null camera means a Screen Space Overlay canvas, whose world positions are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        static Vector3 ScreenToWorld(Camera cam, Vector2 screenPoint) => cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local = rect.InverseTransformPoint(ScreenToWorld(null, screenPoint));
            return rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenToWorld(cam, screenPoint));
            return true;
        }
    }
}

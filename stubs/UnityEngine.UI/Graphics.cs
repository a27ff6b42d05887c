// Stand-in for UnityEngine.UI graphics (Unity UI package): Graphic, MaskableGraphic, Image, RawImage and the legacy Text; they draw nothing and hold what the code sets.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        Material m_Material;
        /// <summary>
        /// With none set this gives null, where Unity UI falls back to the graphic's default
        /// material.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual Material materialForRendering => material;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum FillMethod { Horizontal, Radial360 }
        public enum OriginHorizontal { Left }
        public enum Origin360 { Top }

        public Sprite sprite { get; set; }
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public bool useSpriteMesh { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        // Sizes the rect to the sprite's pixel size.
        public void SetNativeSize()
        {
            // Uses the raw pixel rect and ignores pixelsPerUnitMultiplier; Unity divides the size
            // by the sprite's pixels per unit relative to the canvas.
            if (sprite != null && rectTransform != null)
                rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }
}

namespace UnityEngine
{
    public enum FontStyle { Normal }
}

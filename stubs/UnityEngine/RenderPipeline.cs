// Stand-in for UnityEngine.Rendering (SortingGroup, CompareFunction) and the Universal Render Pipeline's UnityEngine.Rendering.Universal (Light2D, UniversalRenderPipelineAsset): they hold the values the code sets and light nothing.
namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
        public bool sortAtRoot { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
    }

    public class UniversalRenderPipelineAsset : Object
    {
        public float renderScale { get; set; } = 1f;
    }
}

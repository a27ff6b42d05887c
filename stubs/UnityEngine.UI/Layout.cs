// Stand-in for UnityEngine.UI canvas and layout components (Unity UI package): named by the scripts but laid out by no code here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    public class GridLayoutGroup : UIBehaviour
    {
    }
}

using TMPro;
using UnityEngine;

/// <summary>
/// Keeps the text shading right after the window or UI scale changes: every active text rebuilds
/// its mesh, which recomputes the font shader's scale for the new size.
/// </summary>
public class FontManager : MonoBehaviour
{
    public static FontManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void ForceShaderAdjustForText()
    {
        TMP_Text[] texts = FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].ForceMeshUpdate();
        }
    }
}

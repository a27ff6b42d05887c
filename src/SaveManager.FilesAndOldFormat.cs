using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Tilemaps;

public partial class SaveManager : MonoBehaviour
{
    // The save file name is the lower-cased scene name plus this, e.g. "farmsavefile.txt"; the
    // binary save swaps ".txt" for "En.dat".
    [SerializeField]
    string baseSaveTxt = "savefile.txt";
    public string currentSaveTxt;
    int currentSaveSlotSelected;
    // Load progress shown on the loading slider, out of loadMax.
    public static int loadPercentage;
    public static float loadMax = 100f;
    // Static so it outlives the scene reload that ResetMap starts.
    public static bool resetingMap;

    // Scene references, set in the inspector. The fixed indexes into allTiles are the farm's tiles.
    public List<TileBase> allTiles;
    public List<FertilizerHolder> fertilizerHolders = new List<FertilizerHolder>();
    public List<AnimalData> allAnimals = new List<AnimalData>();
    public List<AnimalPurchaseData> animalPurchaseDatas = new List<AnimalPurchaseData>();
    public List<LittleGuyRequirements> allLittleGuyTypes = new List<LittleGuyRequirements>();
    public List<GameObject> saveSlotsRef = new List<GameObject>();
    public List<Tutorials> tutorials = new List<Tutorials>();
    public List<AchieveStat> achievementStatsToTrack = new List<AchieveStat>();
    // The achievements read from the loaded save, kept so a save does not shrink them.
    public List<SaveAchievementsInfo> achievementInfosLoaded = new List<SaveAchievementsInfo>();

    /// <summary>Every GameObject, active or not, whose layer is the given one.</summary>
    public static GameObject[] FindGameObjectsWithLayer(int layer)
    {
        GameObject[] all = FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        return Array.FindAll(all, go => go.layer == layer);
    }

    #region Old ".txt" save format: hex of Base64 of the rotated JSON
    public static bool IsValidHexForHexToBase64(string hex)
    {
        if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            return false;
        foreach (char c in hex)
        {
            if (!Uri.IsHexDigit(c))
                return false;
        }
        return true;
    }

    public static string HexToBase64(string hex) => Convert.ToBase64String(Convert.FromHexString(hex));

    public static string Base64Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    // Letters rotated by 13 within their case; everything else is kept.
    public static string Rot13(string text)
    {
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            char c = chars[i];
            if (c >= 'a' && c <= 'z')
                chars[i] = (char)('a' + (c - 'a' + 13) % 26);
            else if (c >= 'A' && c <= 'Z')
                chars[i] = (char)('A' + (c - 'A' + 13) % 26);
        }
        return new string(chars);
    }

    public static string Rot47(string text) => RotPrintable(text, 47);

    public static string Rot39(string text) => RotPrintable(text, 39);

    // Printable ASCII '!' (33) to '~' (126), 94 characters, rotated by the given amount; everything
    // else is kept. A rotation by 47 is its own inverse; one by 39 is undone by one by 55.
    static string RotPrintable(string text, int amount)
    {
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            char c = chars[i];
            if (c >= '!' && c <= '~')
                chars[i] = (char)('!' + (c - '!' + amount) % 94);
        }
        return new string(chars);
    }
    #endregion
}

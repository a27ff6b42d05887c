using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Looks up the text shown to the player by key. Each language is a file of "key=value" lines,
/// Lang/&lt;LanguageType&gt;.txt beside the program. A key missing from the current language falls
/// back to English, and one missing there to the key itself.
/// </summary>
public class LanguageHandler : MonoBehaviour
{
    public static LanguageHandler Instance;

    /// <summary>
    /// The chosen language as its LanguageType number; 0 (Null) until one is chosen, which reads
    /// as English.
    /// </summary>
    public int currentLanguageNum;
    public LanguageType CurrentLanguageType => (LanguageType)currentLanguageNum;

    private const string LanguagePrefKey = "language";

    private Dictionary<string, string> english;
    private Dictionary<string, string> current;
    private Dictionary<string, string> keyByEnglishText;

    private Dictionary<string, string> English => english ??= LoadLanguage(LanguageType.English);
    private Dictionary<string, string> Current => current ??= LoadLanguage(CurrentLanguageType);

    private void Awake()
    {
        Instance = this;
        SelectLanguage();
    }

    /// <summary>
    /// Applies the language chosen before (ChangeLanguage keeps it); 0 when none was chosen.
    /// </summary>
    public void SelectLanguage()
    {
        ApplyLanguage(PlayerPrefs.GetInt(LanguagePrefKey));
    }

    /// <summary>
    /// Switches to the language with this LanguageType number, keeps the choice for later runs and
    /// rewrites every text on screen.
    /// </summary>
    public void ChangeLanguage(int languageNum)
    {
        PlayerPrefs.SetInt(LanguagePrefKey, languageNum);
        ApplyLanguage(languageNum);
    }

    private void ApplyLanguage(int languageNum)
    {
        currentLanguageNum = languageNum;
        current = LoadLanguage(CurrentLanguageType);

        Translator[] translators = FindObjectsByType<Translator>(FindObjectsSortMode.None);
        foreach (Translator translator in translators)
            translator.ReloadKey();
    }

    public string GetTranslation(string key)
    {
        if (string.IsNullOrEmpty(key))
            return "";
        if (Current.TryGetValue(key, out string text) || English.TryGetValue(key, out text))
            return text;
        return key;
    }

    public bool IsKey(string key)
    {
        return !string.IsNullOrEmpty(key) && (English.ContainsKey(key) || Current.ContainsKey(key));
    }

    /// <summary>
    /// The key whose English text is englishText, e.g. a data name; the text itself when no key
    /// has it.
    /// </summary>
    public string GetKey(string englishText)
    {
        if (string.IsNullOrEmpty(englishText))
            return "";
        if (keyByEnglishText == null)
        {
            keyByEnglishText = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> entry in English)
                keyByEnglishText.TryAdd(entry.Value, entry.Key);
        }
        return keyByEnglishText.TryGetValue(englishText, out string key) ? key : englishText;
    }

    /// <summary>
    /// The item key of a crop's name, cut from the asset name between the first and second
    /// underscore: "Seed_AppleTree_Big" gives "item.apple". "tree" and spaces are dropped,
    /// habanero names drop "pepper", and coffee gets "bean".
    /// </summary>
    public static string GetCropNameID(PlantData plant)
    {
        string name = plant.name;
        int first = name.IndexOf('_');
        string part = first < 0 ? name : name.Substring(first + 1);
        int second = part.IndexOf('_');
        part = (second >= 0 ? part.Substring(0, second) : part).ToLower();
        string cleaned = part.Replace("tree", "").Replace(" ", "");
        if (part.Contains("habanero"))
            cleaned = cleaned.Replace("pepper", "");
        return "item." + cleaned + (cleaned.Contains("coffee") ? "bean" : "");
    }

    /// <summary>
    /// An empty table when the language has no file, so its lookups fall back to English.
    /// </summary>
    private static Dictionary<string, string> LoadLanguage(LanguageType language)
    {
        Dictionary<string, string> table = new Dictionary<string, string>();
        string path = Path.Combine(AppContext.BaseDirectory, "Lang", language + ".txt");
        if (!File.Exists(path))
            return table;

        foreach (string line in File.ReadAllLines(path))
        {
            int split = line.IndexOf('=');
            if (split <= 0 || line.StartsWith("#"))
                continue;
            table[line.Substring(0, split).Trim()] = line.Substring(split + 1);
        }
        return table;
    }
}

/*
 * Translates the text of one UI element from two lookup keys once it starts, and again on demand.
 * The result is written into a hover tooltip, a legacy Text, or a TextMeshPro text. LateStart runs
 * about 0.03 s after Start: it finds the target components and then builds the string. The string
 * is part one, then the optional part two, wrapped by prependedString and appendedString. A key is
 * shown in front when the hover has one bound. Keys that name a juice, jam or jelly have that
 * marker stripped, and a translated label is added at the end. Inventory and shop slots can also
 * get a copy of the result for searching.
 */
using UnityEngine;
using UnityEngine.Events;
using static Manager;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;


public class Translator : MonoBehaviour
{
    /// <summary>
    /// Found by GetReference on this same object only. Filled only when onlyHover is false.
    /// </summary>
    [ReadOnly]
    public UnityEngine.UI.Text textText;
    /// <summary>
    /// Taken from this object if present, else from the first child TMP_Text that is not tagged
    /// NotificationText.
    /// </summary>
    [ReadOnly]
    public TMPro.TMP_Text tmpText;
    /// <summary>
    /// Can be set in the Inspector. When left empty, GetReference looks on this object and then in
    /// its children.
    /// </summary>
    public ButtonHover hover;
    /// <summary>
    /// When true, GetReference skips the Text and TMP lookup, so only the hover text can be
    /// written.
    /// </summary>
    public bool onlyHover;
    /// <summary>
    /// With a hover, also writes the built string into tmpText. The hotkey prefix is not added
    /// there.
    /// </summary>
    public bool bothTextNHover;
    /// <summary>
    /// Forces the Text or TMP path even when a ButtonHover is present.
    /// </summary>
    public bool textOnly;

    /// <summary>
    /// Joins part one in bold at size 40, a line break, then part two. With no part-two key, part
    /// one is shown alone.
    /// </summary>
    public bool twoPartPopup;
    /// <summary>
    /// Makes ReplaceTextWithTranslatedText and ReloadKey return at once, leaving the text as it is.
    /// </summary>
    public bool ignore;
    /// <summary>
    /// Used only by ReloadKey, after it writes tmpText.
    /// </summary>
    public bool forceMeshUpdate;

    [Space(20)]

    public string prependedString;
    /// <summary>
    /// Not kept as set in the Inspector when the second key holds a juice, jam or jelly marker.
    /// Item preprocessing overwrites it with a space and the translated label.
    /// </summary>
    public string appendedString;
    
    /// <summary>
    /// Part-one key. When it is empty, part one becomes "" whatever GetTranslation returns.
    /// </summary>
    public string storeBaseKey;
    /// <summary>
    /// Item preprocessing may rewrite this in place. For example, "apple juice" becomes "apple".
    /// </summary>
    public string partTwoKey;
    /// <summary>
    /// Set this true after giving partTwoKey a new item key, so the next preprocessing takes a
    /// fresh snapshot of it.
    /// </summary>
    public bool itemWasChanged;

    /// <summary>
    /// Once the first preprocessing has run, this stays true.
    /// </summary>
    [SerializeField, ReadOnly] bool pretouchedSet;
    /// <summary>
    /// Copy of partTwoKey from before any stripping. Marker detection reads this copy, so a second
    /// translation pass still finds "juice" after the live key has become "apple".
    /// </summary>
    [SerializeField, ReadOnly] string pretouchedPartTwo;

    /// <summary>
    /// When true, inventoryItemRef gets the translated string without prependedString for
    /// searching. It must then be non-null.
    /// </summary>
    [ReadOnly] public bool inventoryItemAssigned;
    [ReadOnly] public InventoryItem inventoryItemRef;

    /// <summary>
    /// Same role as the inventory pair, but for a shop slot.
    /// </summary>
    [ReadOnly] public bool shopSlotAssigned;
    [ReadOnly] public SlotCheck shopSlotRef;

    private void Start()
    {
        // LateStart is called by its string name, so renaming that method stops it from being
        // called.
        Invoke("LateStart", 0.03f);
         
    }


    public void LateStart()
    {
        GetReference();
        ReplaceTextWithTranslatedText();
    }

    /// <summary>
    /// The Text and TMP lookups run again on each call and may set them to null. The hover is
    /// looked up only when it is still unassigned.
    /// </summary>
    public void GetReference()
    {
        if(!onlyHover)
        {
            textText = GetComponent<UnityEngine.UI.Text>();
            tmpText = GetComponent<TMP_Text>();

            if (tmpText == null)
            {
                // GetComponentsInChildren also includes this object. This object has no TMP_Text
                // here, so only children can match.
                var childrenWithTag = GetComponentsInChildren<TMP_Text>();

                if (childrenWithTag != null && childrenWithTag.Length > 0)
                {
                    foreach (var item in childrenWithTag)
                    {
                        if(!item.CompareTag("NotificationText"))
                        {
                            tmpText = item;
                            break;
                        }
                    }    
                }
            }
        }
        
        if (hover == null)
        {
            hover = GetComponent<ButtonHover>();

            if(hover == null)
            {
                hover = GetComponentInChildren<ButtonHover>();
            }
        }
       
    }

    /// <summary>
    /// Uses the legacy Text's content as the id. When there is no Text, it logs an error and
    /// returns a placeholder string.
    /// </summary>
    string GetStringID()
    {
        if (textText != null)
        {
            return textText.text;
        }
        else
        {
            Debug.LogError("Get stringID failed on the: " + this.gameObject.name + " GameObject. Expect errors in the UI Translations. Are you sure the given text is not empty?");
            return "error :(";
        }
    }

    /// <summary>
    /// Requires GetReference to have run. It does nothing if ignore is set or
    /// LanguageHandler.Instance is null.
    /// </summary>
    void ReplaceTextWithTranslatedText()
    {
        if (ignore)
            return;

        if (LanguageHandler.Instance != null)
        {
            // Chinese joins the two parts with no space. Every other language joins them with one
            // space.
            string space = LanguageHandler.Instance.CurrentLanguageType == LanguageType.Chinese ? "" : " ";
            string partOne = LanguageHandler.Instance.GetTranslation(storeBaseKey);
            partOne = partOne.Replace("\r", "");
            string partOnePretouched = !String.IsNullOrEmpty(storeBaseKey) ? partOne : "";
            // This must run before partTwoKey is translated, because it may strip the marker from
            // that key and set appendedString.
            PreprocessTranslationsForItems();


            string partTwo = LanguageHandler.Instance.GetTranslation(partTwoKey);
            partTwo = partTwo.Replace("\r", "");
            string partTwoPretouched = !String.IsNullOrEmpty(partTwoKey) ? space + partTwo : "";

            // The hover path wins over the Text and TMP paths unless textOnly is set. Between
            // those two, Text is tried before TMP.
            if (hover != null && !textOnly)
            {
                string textStore = hover.hoverText;;
                string huskKeyStoreString = "";

                //store husk key if exists
                if (hover.id != KeyID.none)
                {
                    // Reads a public field named "key_" plus the KeyID name from
                    // SaveManager.instance. SaveManager must declare such a field for each KeyID
                    // this code meets, or GetValue is called on a null FieldInfo.
                    HotKey itemKey = (HotKey)SaveManager.instance.GetType().GetField("key_" + hover.id).GetValue(SaveManager.instance);

                    if (itemKey != null)
                    {
                        huskKeyStoreString = "(" + itemKey.KeyName + ")";
                    }
                }

                if (huskKeyStoreString == "")
                {
                    string storeStringWithoutPrepends;
                    if (twoPartPopup)
                    {
                        if (string.IsNullOrEmpty(partTwoKey))
                        {
                            storeStringWithoutPrepends = partOnePretouched ?? "";
                        }
                        else
                        {
                            // Example: part one "Apple" and part two "Seed" give
                            // "<size=40><b>Apple</b></size> <br> Seed". The space before Seed
                            // comes from partTwoPretouched.
                            storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                        }
                    }
                    else
                    {
                        storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                    }

                    hover.hoverText = prependedString + storeStringWithoutPrepends + appendedString;
                    if (inventoryItemAssigned)
                    {
                        // The search copy leaves out prependedString but keeps appendedString,
                        // such as an item label.
                        inventoryItemRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                    }
                    if (shopSlotAssigned)
                        shopSlotRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                }
                else
                {
                    // The hotkey form ignores twoPartPopup. Example: key E gives "(E) Apple Seed".
                    string storeString = huskKeyStoreString + " " + partOnePretouched + partTwoPretouched;
                    
                    hover.hoverText = prependedString + storeString + appendedString;
                    if (inventoryItemAssigned)
                        inventoryItemRef.translatedStringForSearching = storeString + appendedString;
                    if (shopSlotAssigned)
                        shopSlotRef.translatedStringForSearching = storeString + appendedString;
                }

                // This overwrites the search strings set above with the plain form. When a hotkey
                // is bound, search therefore ends up without the "(E) " prefix.
                if (bothTextNHover && tmpText != null)
                {
                    string storeStringWithoutPrepends;
                    if (twoPartPopup)
                    {
                        if (string.IsNullOrEmpty(partTwoKey))
                        {
                            storeStringWithoutPrepends = partOnePretouched ?? "";
                        }
                        else
                        {
                            storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                        }
                    }
                    else
                    {
                        storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                    }

                    string storeString = tmpText.text;

                    tmpText.text = prependedString + storeStringWithoutPrepends + appendedString;
                    if (inventoryItemAssigned)
                        inventoryItemRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                    if (shopSlotAssigned)
                        shopSlotRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                }
            }
            else if (textText != null)
            {
                // The same three-way choice of layout is used for the legacy Text.
                string storeStringWithoutPrepends;
                if (twoPartPopup)
                {
                    if (string.IsNullOrEmpty(partTwoKey))
                    {
                        storeStringWithoutPrepends = partOnePretouched ?? "";
                    }
                    else
                    {
                        storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                    }
                }
                else
                {
                    storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                }

                string originalString = textText.text;
                textText.text = prependedString + storeStringWithoutPrepends + appendedString;
                if (inventoryItemAssigned)
                    inventoryItemRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                if (shopSlotAssigned)
                    shopSlotRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
            }
            else if (tmpText != null)
            {
                // TMP is used only when there is no legacy Text on this object.
                string storeStringWithoutPrepends;
                if (twoPartPopup)
                {
                    if (string.IsNullOrEmpty(partTwoKey))
                    {
                        storeStringWithoutPrepends = partOnePretouched ?? "";
                    }
                    else
                    {
                        storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                    }
                }
                else
                {
                    storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                }

                string originalString = tmpText.text;
                tmpText.text = prependedString + storeStringWithoutPrepends + appendedString;
                if (inventoryItemAssigned)
                    inventoryItemRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
                if (shopSlotAssigned)
                    shopSlotRef.translatedStringForSearching = storeStringWithoutPrepends + appendedString;
            }
        }
        
    }

    /// <summary>
    /// Builds the translated text without the item preprocessing and without the rich-text layout.
    /// Part one is used even when storeBaseKey is empty, and \r is stripped only after the parts
    /// are joined.
    /// </summary>
    public string ReturnKey()
    {
        if (LanguageHandler.Instance != null)
        {
            string space = LanguageHandler.Instance.CurrentLanguageType == LanguageType.Chinese ? "" : " ";
            string partOne = LanguageHandler.Instance.GetTranslation(storeBaseKey);

            string partTwo = !String.IsNullOrEmpty(partTwoKey) ? space + LanguageHandler.Instance.GetTranslation(partTwoKey) : "";

            string fullKey = partOne + partTwo;
            fullKey = fullKey.Replace("\r", "");

            return fullKey;
        }
        return "";
    }

    /// <summary>
    /// Rebuilds the text after a change of language or keys. Unlike the first pass, it does not
    /// update the inventory or shop search strings.
    /// </summary>
    public void ReloadKey()
    {
        if (ignore)
            return;

        // With both keys empty, the current text is left unchanged instead of being cleared.
        if (String.IsNullOrEmpty(storeBaseKey) && String.IsNullOrEmpty(partTwoKey))
            return;

        // References are looked up again only when all three are missing. If one is already set,
        // missing ones stay null.
        if (tmpText == null && textText == null && hover == null)
        {
            GetReference();
        }


        if (LanguageHandler.Instance != null)
        {
            string space = LanguageHandler.Instance.CurrentLanguageType == LanguageType.Chinese ? "" : " ";
            string partOne = LanguageHandler.Instance.GetTranslation(storeBaseKey);
            partOne = partOne.Replace("\r", "");
            string partOnePretouched = !String.IsNullOrEmpty(storeBaseKey) ? partOne : "";
            // The snapshot in pretouchedPartTwo lets a second call detect the marker again. The
            // already-stripped key passes the regex unchanged, and the label is set once more.
            PreprocessTranslationsForItems();

            string partTwo = LanguageHandler.Instance.GetTranslation(partTwoKey);
            partTwo = partTwo.Replace("\r", "");
            string partTwoPretouched = !String.IsNullOrEmpty(partTwoKey) ? space + partTwo : "";

            if (hover != null && !textOnly)
            {
                string huskKeyStoreString = "";

                if (hover.id != KeyID.none)
                {
                    HotKey itemKey = (HotKey)SaveManager.instance.GetType().GetField("key_" + hover.id).GetValue(SaveManager.instance);

                    if (itemKey != null)
                    {
                        huskKeyStoreString = "(" + itemKey.KeyName + ")";
                    }
                }

                if (huskKeyStoreString == "")
                {
                    string storeStringWithoutPrepends;
                    if (twoPartPopup)
                    {
                        if (string.IsNullOrEmpty(partTwoKey))
                        {
                            storeStringWithoutPrepends = partOnePretouched ?? "";
                        }
                        else
                        {
                            storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                        }
                    }
                    else
                    {
                        storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                    }

                    hover.hoverText = prependedString + storeStringWithoutPrepends + appendedString;
                }
                else
                {
                    string storeString = huskKeyStoreString + " " + partOnePretouched + partTwoPretouched;
                    hover.hoverText = prependedString + storeString + appendedString;
                }

                if (bothTextNHover && tmpText != null)
                {
                    string storeStringWithoutPrepends;
                    if (twoPartPopup)
                    {
                        if (string.IsNullOrEmpty(partTwoKey))
                        {
                            storeStringWithoutPrepends = partOnePretouched ?? "";
                        }
                        else
                        {
                            storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                        }
                    }
                    else
                    {
                        storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                    }


                    tmpText.text = prependedString + storeStringWithoutPrepends + appendedString;


                }
            }
            else if (textText != null)
            {
                string storeStringWithoutPrepends;
                if (twoPartPopup)
                {
                    if (string.IsNullOrEmpty(partTwoKey))
                    {
                        storeStringWithoutPrepends = partOnePretouched ?? "";
                    }
                    else
                    {
                        storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                    }
                }
                else
                {
                    storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                }

                textText.text = prependedString + storeStringWithoutPrepends + appendedString;
            }
            else if (tmpText != null)
            {
                string storeStringWithoutPrepends;
                if (twoPartPopup)
                {
                    if (string.IsNullOrEmpty(partTwoKey))
                    {
                        storeStringWithoutPrepends = partOnePretouched ?? "";
                    }
                    else
                    {
                        storeStringWithoutPrepends = "<size=40><b>" + partOnePretouched + "</b></size> <br>" + partTwoPretouched;
                    }
                }
                else
                {
                    storeStringWithoutPrepends = partOnePretouched + partTwoPretouched;
                }

                tmpText.text = prependedString + storeStringWithoutPrepends + appendedString;
            }

            // Rebuilds the TMP mesh at once, so code that reads its geometry sees the new text in
            // the same frame.
            if (forceMeshUpdate && tmpText != null)
                tmpText.ForceMeshUpdate();

        }
    }

    /// <summary>
    /// A static helper that needs no component. Part two is translated only when it is not a direct
    /// key and, after preprocessing, holds a juice, jam or jelly marker. A direct key takes the
    /// plain branch instead.
    /// </summary>
    public static string GetFullTranslationFromKeys(string baseKey, string secondaryKey, string appendedString = "")
    {
        LanguageHandler langShortcut = LanguageHandler.Instance;

        if (langShortcut != null)
        {
            string space = langShortcut.CurrentLanguageType == LanguageType.Chinese ? "" : " ";
            string partOne = langShortcut.GetTranslation(baseKey);
            partOne = partOne.Replace("\r", "");
            string partOnePretouched = !String.IsNullOrEmpty(baseKey) ? partOne : "";

            string partTwoPretouched;
            // For a non-key with no marker, preprocessing returns "" for the new part two. Part
            // two and the label are then both left out.
            if (!langShortcut.IsKey(secondaryKey))
            {
                string tempStoreAppendString;
                string tempStorePart2;
                PreprocessTranslationsForItems(secondaryKey, out tempStoreAppendString, out tempStorePart2);
                // The caller's appendedString is replaced here. It becomes "" when no marker is
                // found.
                appendedString = tempStoreAppendString;
                string partTwo = langShortcut.GetTranslation(tempStorePart2);
                partTwo = partTwo.Replace("\r", "");
                // Example: "apple juice" gives part two "apple" and appends " " plus the
                // translation of "label.juice".
                partTwoPretouched = !String.IsNullOrEmpty(tempStorePart2) ? space + partTwo : "";
            }
            else
            {
                // This always uses a plain space and skips the \r cleanup, even for Chinese.
                partTwoPretouched = " " + langShortcut.GetTranslation(secondaryKey);
            }
            return partOnePretouched + partTwoPretouched + appendedString;
        }
        return "";
    }


    /// <summary>
    /// 
    /// Strips the juice, jam or jelly marker from the second key and stores the matching translated label as the appended string.
    /// 
    /// </summary>
    void PreprocessTranslationsForItems()
    {
        // The snapshot is taken on the first call or after itemWasChanged. From then on
        // pretouchedSet stays true, so the checks below read pretouchedPartTwo.
        if (itemWasChanged || !pretouchedSet)
        {
            pretouchedSet = true;
            pretouchedPartTwo = partTwoKey;
            itemWasChanged = false;
        }
        

        if ((pretouchedSet && !string.IsNullOrEmpty(pretouchedPartTwo)) || ((!pretouchedSet) && !string.IsNullOrEmpty(partTwoKey)))
        {
            // Keys that already contain "label" are left alone.
            if ((pretouchedSet && !pretouchedPartTwo.Contains("label")) || ((!pretouchedSet) && !partTwoKey.Contains("label")))
            {
                string storeJuiceKey = "juice";
                string storeJamKey = "jam";
                string storeJamTartKey = "jam tart";
                string storeJellyKey = "jelly";

                bool containsJuiceKey = (!pretouchedSet) ? partTwoKey.Contains(storeJuiceKey) : pretouchedPartTwo.Contains(storeJuiceKey);
                // A key that contains "jam tart" does not count as a jam marker. The Contains
                // checks here are case-sensitive.
                bool containsJamKey = ((!pretouchedSet) ? partTwoKey.Contains(storeJamKey) && !partTwoKey.Contains(storeJamTartKey) : pretouchedPartTwo.Contains(storeJamKey) && !pretouchedPartTwo.Contains(storeJamTartKey));
                bool containsJellyKey = (!pretouchedSet) ? partTwoKey.Contains(storeJellyKey) : pretouchedPartTwo.Contains(storeJellyKey);

                if (containsJuiceKey || containsJamKey || containsJellyKey)
                {
                    //turn key into format it'll be in the lang folder
                    string outputReplacedKey = System.Text.RegularExpressions.Regex.Replace(partTwoKey, "seed|sapling|leaf| |jelly|jam(?!\\s*tart)|juice", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // The regex, which ignores case, removes seed, sapling, leaf, every space,
                    // jelly, juice, and any "jam" not followed by "tart". Example: "strawberry
                    // jam" becomes "strawberry".
                    partTwoKey = outputReplacedKey;

                    // If more than one marker is present, juice wins over jelly, and jelly wins
                    // over jam.
                    string labelKey = containsJuiceKey ? "label.juice" : containsJellyKey ? "label.jelly" : containsJamKey ? "label.jam" : "";
                    appendedString = " " + LanguageHandler.Instance.GetTranslation(labelKey);
                }
            }
        }
    }

    /// <summary>
    /// The stateless form of the same rules. Both outputs stay "" when the key is empty, contains
    /// "label", or has no marker.
    /// </summary>
    public static void PreprocessTranslationsForItems(string partTwoKey, out string appendedString, out string newPart2)
    {
        appendedString = "";
        newPart2 = "";

        if (!string.IsNullOrEmpty(partTwoKey) && !partTwoKey.Contains("label"))
        {
            string storeJuiceKey = "juice";
            string storeJamKey = "jam";
            string storeJamTartKey = "jam tart";
            string storeJellyKey = "jelly";

            bool containsJuiceKey = partTwoKey.Contains(storeJuiceKey);
            bool containsJamKey = partTwoKey.Contains(storeJamKey) && !partTwoKey.Contains(storeJamTartKey);
            bool containsJellyKey = partTwoKey.Contains(storeJellyKey);

            if (containsJuiceKey || containsJamKey || containsJellyKey)
            {
                //turn key into format it'll be in the lang folder
                string outputReplacedKey = System.Text.RegularExpressions.Regex.Replace(partTwoKey, "seed|sapling|leaf| |jelly|jam(?!\\s*tart)|juice", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Example: "blueberry jelly" gives newPart2 "blueberry" and appendedString " "
                // plus the translation of "label.jelly".
                newPart2 = outputReplacedKey;

                string labelKey = containsJuiceKey ? "label.juice" : containsJellyKey ? "label.jelly" : containsJamKey ? "label.jam" : "";
                appendedString = " " + LanguageHandler.Instance.GetTranslation(labelKey);
            }
        }
    }

}

/*
 * Lets the player rebind a hotkey by pressing the next key. StartChangeOfKey uses reflection to
 * find a HotKey field on SaveManager named "key_" plus a KeyID name. It makes that HotKey the
 * shared activeHotkey, sets hotKeyCheckActive and shows "_" in its label. LateUpdate then waits
 * for a key press, stores the key and writes a cleaned, capitalised name to the label. It then
 * clears both flags and calls Manager.CheckKeyInHoverString. SetKeyNameBasedOnKeyCode applies the
 * same naming to any HotKey without waiting for input, and Awake publishes the component through
 * the static instance.
 */
using System;
using UnityEngine;
using TMPro;

public class KeyBoardRebind : MonoBehaviour
{
    [ReadOnly] public bool hotKeyCheckActive;
    [ReadOnly] public HotKey activeHotkey; 

    [ReadOnly] [SerializeField] string currentName;   
    public static KeyBoardRebind instance;

    private void Awake()
    {
        instance = this;
    }

    private void LateUpdate()
    {
        if (!hotKeyCheckActive) return;
        if (!Input.anyKeyDown) return;

        // KeyCode values are scanned in enum order and the first one down this frame wins. KeyCode
        // also lists mouse buttons, so a click can become the binding. If nothing matches, the
        // previous keycode is kept and the capture still ends.
        foreach (KeyCode newKey in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(newKey))
            {
                activeHotkey.keycode = newKey;
                break;
            }
        }

        string str = activeHotkey.keycode.ToString();
        string str2 = str;
        string str3 = str;
        string str4 = str;

        // The name loses "Alpha", then "Keypad", then any spaces. For example, Alpha1 becomes "1",
        // Keypad5 becomes "5" and KeypadEnter becomes "Enter".
        if (str.Contains("Alpha"))
        {
            str2 = str.Replace("Alpha", "");
        }

        if (str2.Contains("Keypad"))
        {
            str3 = str2.Replace("Keypad", "");
        }
        else
        {
            str3 = str2;
        }

        if (str3.Contains(" "))
        {
            str4 = str3.Replace(" ", "");
        }
        else
        {
            str4 = str3;
        }
        activeHotkey.KeyName = str4;

        if (activeHotkey.textRef != null)
        {
            activeHotkey.textRef.SetText(FirstCharToUpperStringCreate(activeHotkey.KeyName));
        }

        // The capture state is cleared before the hover-text refresh, so that call sees no rebind
        // in progress.
        hotKeyCheckActive = false;
        activeHotkey = null;
        Manager.CheckKeyInHoverString();
    }

    public void StartChangeOfKey(int id)
    {
        SaveManager manager = SaveManager.instance == null ? FindFirstObjectByType<SaveManager>() : SaveManager.instance;
        // The call needs a public instance field named, for example, key_ plus the KeyID name. If
        // GetField finds nothing, it returns null and the GetValue call fails.
        var info = manager.GetType().GetField("key_" + ((KeyID)id).ToString());
        HotKey check = (HotKey)info.GetValue(manager);

        // If the field holds null, no capture starts and the current state stays as it is.
        if (check != null)
        {
            currentName = info.Name;
            activeHotkey = check;
            hotKeyCheckActive = true;
            SetTextRef("_", currentName);
        }
    }
    /// <summary>
    /// Writes the placeholder to the active hotkey's label, or logs the field name when no label is
    /// linked.
    /// </summary>
    void SetTextRef(string textValue, string name)
    {
        if (activeHotkey.textRef != null)
        {
            activeHotkey.textRef.text = textValue;
        }
        else
        {
            Debug.LogError("TextRef is null for " + name);
        }
    }
    /// <summary>
    /// Upper-cases only the first character and builds the result in one allocation. For example,
    /// "space" becomes "Space", and null or "" returns "".
    /// </summary>
    public static string FirstCharToUpperStringCreate(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        return string.Create(input.Length, input, (chars, str) =>
        {
            chars[0] = char.ToUpperInvariant(str[0]);
            str.AsSpan(1).CopyTo(chars.Slice(1));
        });
    }
    /// <summary>
    /// Gives a HotKey whose keycode was set elsewhere the same display name and label text that a
    /// live rebind produces.
    /// </summary>
    public static void SetKeyNameBasedOnKeyCode(HotKey key)
    {
        string str = key.keycode.ToString();
        string str2 = str;
        string str3 = str;
        string str4 = str;

        if (str.Contains("Alpha"))
        {
            str2 = str.Replace("Alpha", "");
        }

        if (str2.Contains("Keypad"))
        {
            str3 = str2.Replace("Keypad", "");
        }
        else
        {
            str3 = str2;
        }

        if (str3.Contains(" "))
        {
            str4 = str3.Replace(" ", "");
        }
        else
        {
            str4 = str3;
        }
        key.KeyName = str4;

        if (key.textRef != null)
        {
            key.textRef.SetText(FirstCharToUpperStringCreate(key.KeyName));
        }
    }
}
/// <summary>
/// Holds one binding. textRef is optional, and every writer checks it for null before use.
/// </summary>
[System.Serializable]
public class HotKey
{
    public TMP_Text textRef;
    public string KeyName;
    public KeyCode keycode;
}

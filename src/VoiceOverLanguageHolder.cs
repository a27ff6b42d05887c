using UnityEngine;

/// <summary>
/// The main menu voice line in each recorded language; SaveManager picks one by the current
/// language number and plays it on the AudioSource beside this component.
/// </summary>
public class VoiceOverLanguageHolder : MonoBehaviour
{
    public AudioClip voiceEnglish;
    public AudioClip voiceChineseTrad;
    public AudioClip voiceChineseSimpl;
    public AudioClip voiceGerman;
    public AudioClip voiceSpanish;
}

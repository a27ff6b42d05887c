// Stand-in for Steamworks.NET (Steam API bindings): Steam is not running here, so every call answers as it does without Steam (false, no effect).
using System;

namespace Steamworks
{
    public enum EFloatingGamepadTextInputMode
    {
        k_EFloatingGamepadTextInputModeModeSingleLine,
    }

    public struct FloatingGamepadTextInputDismissed_t
    {
    }

    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
        public static bool SetAchievement(string pchName) => false;
        public static bool StoreStats() => false;
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
        public static bool ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode eKeyboardMode, int nTextFieldXPosition, int nTextFieldYPosition, int nTextFieldWidth, int nTextFieldHeight) => false;
    }

    // A registered callback handler; with no Steam client, no callback ever arrives.
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T> { m_Func = func };

        public void Dispose() { m_Func = null; }
    }
}

// Stand-in for TMPro (TextMeshPro package): text components that hold their text and estimate its laid-out size, the input field and the dropdown.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }

    public struct TMP_CharacterInfo
    {
        public float aspectRatio;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo;
    }

    public class TMP_Text : MaskableGraphic
    {
        // No font is rendered here: each character is taken as half as wide as the font size, each line as tall.
        const float CharAspect = 0.5f;

        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public void SetText(string sourceText) { text = sourceText; }

        /// <summary>
        /// An empty body: in TextMeshPro this rebuilds the mesh and textInfo, while here textInfo
        /// is rebuilt on every read instead.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        public TMP_TextInfo textInfo
        {
            get
            {
                string visible = VisibleText();
                var info = new TMP_TextInfo { characterInfo = new TMP_CharacterInfo[Math.Max(8, visible.Length)] };
                for (int i = 0; i < visible.Length; i++) info.characterInfo[i].aspectRatio = CharAspect;
                return info;
            }
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in VisibleText().Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * CharAspect;
            }
        }

        public float preferredHeight => m_Text.Length == 0 ? 0f : VisibleText().Split('\n').Length * fontSize;

        public Vector2 GetRenderedValues() => new Vector2(preferredWidth, preferredHeight);
        /// <summary>
        /// The argument is ignored, so hidden characters count too.
        /// </summary>
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => GetRenderedValues();

        // The text without its rich-text tags (<color=...>, <sprite=0>, ...).
        string VisibleText() => Regex.Replace(m_Text, "<[^>]*>", "");
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();

        string m_Text = "";
        bool focused;

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string input) { m_Text = input ?? ""; }

        public override void Select()
        {
            base.Select();
            onSelect.Invoke(m_Text);
        }

        public void ActivateInputField() { focused = true; }

        // Ends editing: a focused field reports its text through onEndEdit.
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// A plain property: TextMeshPro's setter clamps to the option count and raises
        /// onValueChanged, and neither happens here.
        /// </summary>
        public int value { get; set; }
    }
}

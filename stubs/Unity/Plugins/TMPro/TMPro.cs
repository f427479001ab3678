// Stand-in for TextMesh Pro (namespace TMPro): text components, input field and dropdown as data
// holders. Nothing is rendered; line count and rendered height come from the text's lines.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Italic = 2
    }

    /// <summary>Layout facts of the text as last set.</summary>
    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = string.Empty;
        private readonly TMP_TextInfo _textInfo = new TMP_TextInfo();

        public virtual string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                UpdateTextInfo();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public int maxVisibleCharacters { get; set; } = 99999;

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; }

        /// <summary>Line count: one per line of the text; none for empty text.</summary>
        public TMP_TextInfo textInfo
        {
            get { return _textInfo; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>Height of the text: its lines at the font size.</summary>
        public float renderedHeight
        {
            get { return _textInfo.lineCount * fontSize; }
        }

        public void ForceMeshUpdate()
        {
            UpdateTextInfo();
        }

        private void UpdateTextInfo()
        {
            _textInfo.lineCount = _text.Length == 0 ? 0 : _text.Split('\n').Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string _text = string.Empty;

        /// <summary>The touch keyboard while one is open; none opens headless.</summary>
        protected TouchScreenKeyboard m_Keyboard;

        /// <summary>Longest text kept; 0 means no limit.</summary>
        public int characterLimit { get; set; }

        public string text
        {
            get { return _text; }
            set
            {
                string next = value ?? string.Empty;
                if (characterLimit > 0 && next.Length > characterLimit)
                {
                    next = next.Substring(0, characterLimit);
                }
                _text = next;
            }
        }

        protected virtual void LateUpdate()
        {
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        private readonly List<OptionData> _options = new List<OptionData>();
        private int _value;

        /// <summary>Index of the chosen option, kept within the options.</summary>
        public int value
        {
            get { return _value; }
            set { _value = Mathf.Clamp(value, 0, Mathf.Max(0, _options.Count - 1)); }
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
        }
    }
}

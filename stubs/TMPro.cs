// Stand-in for TextMesh Pro: texts are their fields; the focused TMP_InputField takes the text that
// the host types in a frame (onValueChanged) and, with Return or KeypadEnter down, submits it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize = 36;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        static TMP_InputField s_focused;

        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public TMP_Text textComponent;
        public ContentType contentType;
        public int caretPosition;
        public int selectionAnchorPosition;
        string m_text = "";

        public string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (m_text == value) return;
                m_text = value;
                if (textComponent) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => s_focused == this && isActiveAndEnabled;

        /// <summary>
        /// Focus moves at once here; TMP's own ActivateInputField only takes effect on the field's
        /// next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (s_focused && s_focused != this) s_focused.DeactivateInputField();
            s_focused = this;
        }

        public void DeactivateInputField()
        {
            if (s_focused == this) s_focused = null;
        }

        /// <summary>
        /// The shift argument is ignored and the anchor always follows the caret, where TMP keeps
        /// the anchor in place when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) => selectionAnchorPosition = caretPosition = m_text.Length;

        /// <summary>Called by EngineHost once a frame, before Update.</summary>
        internal static void ProcessInput()
        {
            var field = s_focused;
            if (!field || !field.isFocused || !field.interactable)
                return;
            if (Input.GetKeyDown(KeyCode.Backspace) && field.text.Length > 0)
                field.text = field.text.Substring(0, field.text.Length - 1);
            if (Input.inputString.Length > 0)
            {
                field.text += Input.inputString;
                field.MoveTextEnd(false);
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                field.DeactivateInputField();
                field.onSubmit.Invoke(field.text);
            }
        }
    }
}

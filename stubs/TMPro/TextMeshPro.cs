// Stand-in for TextMesh Pro (text renderer): the text components hold the text and alignment that are set; nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Right
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TextAlignmentOptions m_alignment;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    // Text on a canvas.
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // Text in the world.
    public class TextMeshPro : TMP_Text
    {
    }
}

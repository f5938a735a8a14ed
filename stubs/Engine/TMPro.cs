// Stand-in for TextMesh Pro (namespace TMPro): text components that keep their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>A blank font holds the printable ASCII characters.</summary>
        public bool HasCharacter(char character) { return character >= ' ' && character <= '~'; }
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
        public float fontSize = 36f;
        public TMP_FontAsset font;

        public void ForceMeshUpdate(bool ignoreActiveState = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }
}

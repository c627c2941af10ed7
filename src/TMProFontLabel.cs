using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace MIVEFEN.Localization
{
    /// <summary>
    /// A TextMesh Pro label whose currency tags, such as "[gold]" or "[vswh]", show as the sprites of
    /// the same name.
    /// </summary>
    public class TMProFontLabel : MonoBehaviour
    {
        private static readonly Regex SpriteTag = new Regex(@"\[([a-z]{4})\]");

        public TextMeshPro textMesh;

        public void SetLabelText(string text)
        {
            textMesh.text = SpriteTag.Replace(text, "<sprite name=\"$1\">");
        }
    }
}

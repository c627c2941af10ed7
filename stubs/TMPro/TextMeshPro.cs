// Stands in for TextMesh Pro's 3D text component (TMPro.TextMeshPro): holds its text and colour,
// and gives the bounds of the text laid out as plain lines.
using System;
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public float fontSize = 36f;

        /// <summary>Each line is fontSize/10 high and each character half as wide.</summary>
        public Bounds bounds
        {
            get
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                string[] lines = text.Split('\n');
                int longest = 0;
                foreach (string line in lines)
                {
                    longest = Math.Max(longest, line.Length);
                }
                float lineHeight = fontSize / 10f;
                return new Bounds(Vector3.zero, new Vector3(longest * lineHeight / 2f, lines.Length * lineHeight, 0f));
            }
        }
    }
}

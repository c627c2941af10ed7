using System.Text;
using UnityEngine;

/// <summary>
/// Text kept inside a box: words wrap onto new lines of at most lineLength characters.
/// </summary>
public class TextMeshBox : MonoBehaviour
{
    public TextMesh textMesh;
    public int lineLength = 16;

    public void SetText(string text)
    {
        StringBuilder wrapped = new StringBuilder();
        int currentLineLength = 0;
        foreach (string word in text.Split(' '))
        {
            if (currentLineLength > 0 && currentLineLength + 1 + word.Length > lineLength)
            {
                wrapped.Append('\n');
                currentLineLength = 0;
            }
            else if (currentLineLength > 0)
            {
                wrapped.Append(' ');
                currentLineLength++;
            }
            wrapped.Append(word);
            currentLineLength += word.Length;
        }
        textMesh.text = wrapped.ToString();
    }
}

using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Each line must begin with an integer code point before ':'; blank lines are skipped. The
/// characters read are kept in chars.
/// </summary>
public class FontUnicodeParser : MonoBehaviour {

    public TextAsset textAsset;
    public string chars;

    void Start () {
        string txt = textAsset.text;
        string[] lines = txt.Split('\n');

        List<int> codePoints = new List<int>();
        foreach (string line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            codePoints.Add(int.Parse(line.Split(':')[0]));
        }

        chars = string.Empty;

        foreach (int codePoint in codePoints)
        {
            chars += Char.ConvertFromUtf32(codePoint);
        }
    }
}

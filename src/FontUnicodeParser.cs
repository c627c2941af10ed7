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

        List<int> unicodeConverted = new List<int>();
        foreach (string item in lines)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                continue;
            }
            unicodeConverted.Add(int.Parse(item.Split(':')[0]));
        }

        chars = string.Empty;

        foreach (int item in unicodeConverted)
        {
            string newText =  Char.ConvertFromUtf32(item);

            chars += newText;
        }
    }
}

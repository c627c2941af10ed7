using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Each line must begin with an integer code point before ':'. A blank trailing line makes
/// int.Parse throw.
/// </summary>
public class FontUnicodeParser : MonoBehaviour {

    public TextAsset textAsset;

    void Start () {
        string txt = textAsset.text;
        string[] lines = txt.Split('\n');

        List<int> unicodeConverted = new List<int>();
        foreach (string item in lines)
        {
            unicodeConverted.Add(int.Parse(item.Split(':')[0]));
        }

        string chars = string.Empty;

        foreach (int item in unicodeConverted)
        {
            string newText =  Char.ConvertFromUtf32(item);

            chars += newText;
        }
    }
}

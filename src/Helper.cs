using System;
using System.Collections.Generic;
using System.Text;
using MIVEFEN.LitJson;

/// <summary>
/// Number and save-string helpers.
/// </summary>
public static class Helper
{
    private const char KeyValueSeparator = '=';

    /// <summary>
    /// The JSON saved under key, or a new T when there is none or it is broken, as the game's other
    /// JSON saves load.
    /// </summary>
    public static T LoadJson<T>(string key) where T : new()
    {
        string saveString = SaveManager.Instance.GetString(key);
        try
        {
            return string.IsNullOrEmpty(saveString) ? new T() : JsonMapper.ToObject<T>(saveString);
        }
        catch (Exception)
        {
            return new T();
        }
    }

    /// <summary>
    /// Wraps value around into min..max, e.g. with 0..9, 10 gives 0 and -1 gives 9.
    /// </summary>
    public static int ClampRepeat(int value, int min, int max)
    {
        int range = max - min + 1;
        return min + ((value - min) % range + range) % range;
    }

    /// <summary>
    /// Where value lies between min and max: 0 at min, 1 at max, unclamped.
    /// </summary>
    public static float ProgressWithinBounds(float value, float min, float max)
    {
        return (value - min) / (max - min);
    }

    /// <summary>
    /// The digit as a number, or null for any other character.
    /// </summary>
    public static int? ParseNullableInt(char digit)
    {
        return digit >= '0' && digit <= '9' ? digit - '0' : (int?) null;
    }

    /// <summary>
    /// "2.10.3" split by '.' gives [2, 10, 3]; a part that is not a number throws.
    /// </summary>
    public static int[] ParseStringToIntArray(string text, char separator)
    {
        string[] parts = text.Split(separator);
        int[] numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            numbers[i] = int.Parse(parts[i]);
        }
        return numbers;
    }

    /// <summary>
    /// "key=value" entries joined by separator. Keys may not hold '=' or the separator; values may
    /// hold '=' but not the separator.
    /// </summary>
    public static string DictionaryToString(Dictionary<string, string> dictionary, char separator)
    {
        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, string> pair in dictionary)
        {
            if (builder.Length > 0)
            {
                builder.Append(separator);
            }
            builder.Append(pair.Key).Append(KeyValueSeparator).Append(pair.Value);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Reads what DictionaryToString wrote; null or empty text gives an empty dictionary.
    /// </summary>
    public static Dictionary<string, string> ParseStringToDictionary(string text, char separator)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(text))
        {
            return dictionary;
        }
        foreach (string entry in text.Split(separator))
        {
            int split = entry.IndexOf(KeyValueSeparator);
            if (split >= 0)
            {
                dictionary[entry.Substring(0, split)] = entry.Substring(split + 1);
            }
        }
        return dictionary;
    }
}

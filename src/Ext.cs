/*
 * Stateless helpers. The Transform setters copy the vector out, change one component and assign it
 * back, because the property returns a copy whose fields cannot be set in place. The string and
 * StringBuilder helpers wrap framework calls as extension methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Small extensions of the engine's and the framework's types, and logging helpers.
/// </summary>
public static class Ext
{
    /// <summary>
    /// Logs the message with the given key and value pairs, e.g. ("Duplicate", "id", 5) gives
    /// "Duplicate (id: 5)".
    /// </summary>
    public static void LogWarning(string message, params object[] keyValuePairs)
    {
        StringBuilder builder = new StringBuilder(message);
        // Only whole pairs are appended; an odd last argument is dropped. For example, ("m", "k",
        // 1, "x") gives "m (k: 1)".
        for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
        {
            builder.Append(i == 0 ? " (" : ", ").Append(keyValuePairs[i]).Append(": ").Append(keyValuePairs[i + 1]);
        }
        // The closing bracket is added only when at least one pair was appended, matching the
        // opening one.
        if (keyValuePairs.Length > 1)
        {
            builder.Append(')');
        }
        Debug.LogWarning(builder.ToString());
    }

    public static List<TOut> Map<TIn, TOut>(IEnumerable<TIn> items, Func<TIn, TOut> selector)
    {
        return items.GetMappedList(selector);
    }

    public static int ToBit(this bool value)
    {
        return value ? 1 : 0;
    }

    public static string ToBitString(this bool value)
    {
        return value ? "1" : "0";
    }

    public static bool IsNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// The text cut to at most length characters.
    /// </summary>
    public static string ShortenTo(this string text, int length)
    {
        // Text shorter than length is returned as it is; a negative length makes Substring throw
        // ArgumentOutOfRangeException, and null text throws.
        return text.Length > length ? text.Substring(0, length) : text;
    }

    public static string Form(this string format, params object[] args)
    {
        // Throws FormatException when the format refers to more arguments than it is given.
        return string.Format(format, args);
    }

    /// <summary>
    /// Drops the last character, if there is one.
    /// </summary>
    public static StringBuilder RemoveLast(this StringBuilder builder)
    {
        if (builder.Length > 0)
        {
            // Shortening Length truncates in place; an empty builder is returned unchanged.
            builder.Length--;
        }
        return builder;
    }

    public static StringBuilder AppendExtended(this StringBuilder builder, IAppendable appendable)
    {
        // Lets an IAppendable join a chain of StringBuilder calls, returning what its AppendTo
        // returns.
        return appendable.AppendTo(builder);
    }

    public static void ResetLocal(this Transform transform)
    {
        // Sets the local position, rotation and scale to identity relative to the parent.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void SetLocalPositionX(this Transform transform, float x)
    {
        Vector3 position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void SetLocalPositionZ(this Transform transform, float z)
    {
        Vector3 position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }

    public static void SetScaleX(this Transform transform, float x)
    {
        Vector3 scale = transform.localScale;
        scale.x = x;
        transform.localScale = scale;
    }

    public static void SetPositionX(this Transform transform, float x)
    {
        Vector3 position = transform.position;
        position.x = x;
        transform.position = position;
    }

    /// <summary>
    /// Moves to x and y of the given point and keeps z.
    /// </summary>
    public static void SetPositionXY(this Transform transform, Vector2 xy)
    {
        // The z of the world position is kept, so depth ordering is unaffected.
        transform.position = new Vector3(xy.x, xy.y, transform.position.z);
    }

    public static void SetSpriteAlpha(this SpriteRenderer renderer, float alpha)
    {
        Color color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }

    public static void SetMaterialAlpha(this Renderer renderer, float alpha)
    {
        // Reading material gives this renderer its own material instance, so other renderers
        // sharing the material keep their alpha.
        Color color = renderer.material.color;
        color.a = alpha;
        renderer.material.color = color;
    }
}

/*
 * Static helpers shared by gameplay and networking. They round world positions to grid cells,
 * build a red-yellow-green colour ramp, load scenes asynchronously, check the local user's name,
 * and parse network coordinates and numbers in the invariant culture.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Utilities
{
    public static (int, int) WorldPosToGrid(Vector2 position)
    {
        // Mathf.RoundToInt sends halves to the even integer, so 2.5 maps to 2 and 3.5 maps to 4.
        return (Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    public static Vector2 WorldPosToGridVector(Vector2 position)
    {
        return new Vector2(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    public static Color RedToGreenLerp(float value)
    {
        // 0.25 gives the colour halfway from red to yellow, and 0.75 the colour halfway from
        // yellow to green. Color.Lerp clamps, so values below 0 give pure red and values above 1
        // give pure green.
        if (value < 0.5f)
        {
            // De rouge vers jaune (0.0 - 0.5)
            var t = value / 0.5f; // Normalisation de 0.0 à 1.0
            return Color.Lerp(Color.red, Color.yellow, t);
        }

        // De jaune vers vert (0.5 - 1.0)
        var s = (value - 0.5f) / 0.5f; // Normalisation de 0.0 à 1.0
        return Color.Lerp(Color.yellow, Color.green, s);
    }

    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadSceneAsync(sceneName);
    }

    public static bool IsOwner(string username)
    {
        return Equals(username, AccountManager.clientAccount.username);
    }

    public static bool TryParseCoordinates(string input, out Vector2 result)
    {
        result = Vector2.zero;

        // Diviser la chaîne au caractère ','
        var parts = input.Split(',');

        // Exactly one comma is required: 3.5,-2 yields (3.5, -2), while 3,4,5 fails and leaves
        // result at zero.
        if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
            float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
        {
            result = new Vector2(x, y);
            return true;
        }

        return false;
    }

    public static bool TryParseFloat(string input, out float result)
    {
        return float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }
}

/*
 * Builds gemstone items from wallet asset entries. The string traits in the attributes dictionary
 * are mapped to enums, a template is chosen from IXRATORGemstoneTemplates by shape and color and
 * copied, and the copy is given the NFT id and the traits. Each string mapper accepts only the
 * names it lists and throws ArgumentException on anything else. Carat is parsed as a number and
 * matched against fixed sizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IXRATORGemstoneConverter
{
    public static IXRATORGemstone ConvertToIXRATORGemstone(string key, Dictionary<string, object> gemFighter)
    {
        // Attributes are read with as string, so a value that is not a string becomes null, falls
        // to the mapper's default case and throws.
        var attributes = gemFighter["attributes"] as Dictionary<string, object>;
        var color = ConvertColor(attributes["Color"] as string);
        var shape = ConvertShape(attributes["Shape"] as string);

        IXRATORGemstone result = null;

        switch (shape)
        {
            case IXRATORGemstoneShape.Round:
                // Template lists are indexed by the element's integer value, so the list order
                // must match IXRATORElement.
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Round[(int)color];
                break;
            case IXRATORGemstoneShape.Princess:
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Princess[(int)color];
                break;
            case IXRATORGemstoneShape.Trillon:
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Trillon[(int)color];
                break;

        }
        // The copy keeps the template's other settings, the lines below overwrite its traits, and
        // the template asset itself is left unchanged.
        result = UnityEngine.Object.Instantiate(result);
        // The dictionary key must be an integer string such as "42"; int.Parse throws on anything
        // else.
        result.NFTID = int.Parse(key);
        result.Color = ConvertColor(attributes["Color"] as string);
        result.Shape = ConvertShape(attributes["Shape"] as string);
        result.Clarity = ConvertClarity(attributes["Clarity"] as string);
        result.Cut = ConvertCut(attributes["Cut"] as string);
        // InvariantCulture makes a value like "0.9" parse with a dot separator whatever the system
        // locale is.
        result.Carat = ConvertCarat(float.Parse(attributes["Carat"] as string, System.Globalization.CultureInfo.InvariantCulture));
        return result;
    }

    private static IXRATORElement ConvertColor(string color)
    {
        switch (color)
        {
            case "Fire": return IXRATORElement.Fire;
            case "Ice": return IXRATORElement.Ice;
            case "Wind": return IXRATORElement.Wind;
            case "Earth": return IXRATORElement.Earth;
            case "Thunder": return IXRATORElement.Thunder;
            case "Water": return IXRATORElement.Water;
            case "Light": return IXRATORElement.Light;
            case "Darkness": return IXRATORElement.Darkness;
            default: throw new ArgumentException("Unknown color: " + color);
        }
    }

    private static IXRATORGemstoneShape ConvertShape(string shape)
    {
        switch (shape)
        {
            case "Round": return IXRATORGemstoneShape.Round;
            case "Princess": return IXRATORGemstoneShape.Princess;
            case "Trillon": return IXRATORGemstoneShape.Trillon;
            default: throw new ArgumentException("Unknown shape: " + shape);
        }
    }

    private static IXRATORGemstoneClarity ConvertClarity(string clarity)
    {
        switch (clarity)
        {
            case "I": return IXRATORGemstoneClarity.I;
            case "SI": return IXRATORGemstoneClarity.SI;
            case "VSI": return IXRATORGemstoneClarity.VSI;
            case "VVSI": return IXRATORGemstoneClarity.VVSI;
            case "FL": return IXRATORGemstoneClarity.FL;
            default: throw new ArgumentException("Unknown clarity: " + clarity);
        }
    }

    private static IXRATORGemstoneCut ConvertCut(string cut)
    {
        switch (cut)
        {
            case "Poor": return IXRATORGemstoneCut.Poor;
            case "Fair": return IXRATORGemstoneCut.Fair;
            case "Good": return IXRATORGemstoneCut.Good;
            case "VeryGood": return IXRATORGemstoneCut.VeryGood;
            case "Excellent": return IXRATORGemstoneCut.Excellent;
            default: throw new ArgumentException("Unknown cut: " + cut);
        }
    }

    private static IXRATORGemstoneCarat ConvertCarat(float carat)
    {
        // The comparison is exact: "1.1" parses to the same float as 1.1f and gives Big, while any
        // other number, such as 1.25 or 0.8, gives VeryBig.
        if (carat.Equals(0.75f))
            return IXRATORGemstoneCarat.VerySmall;
        else if (carat.Equals(0.9f))
            return IXRATORGemstoneCarat.Small;
        else if (carat.Equals(1f))
            return IXRATORGemstoneCarat.Medium;
        else if (carat.Equals(1.1f))
            return IXRATORGemstoneCarat.Big;
        else
            return IXRATORGemstoneCarat.VeryBig;
    }
}

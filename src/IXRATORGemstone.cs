/*
 * Gemstone item that carries an NFT id and five enum traits, fills tooltip entries from them and
 * round-trips through JSON. Serialize writes the traits along with the assembly-qualified type
 * name. For loading, CreateInstanceForDeserialize picks a template from IXRATORGemstoneTemplates
 * by shape and color and instantiates it, and InternalDeserialize reads the traits back from the
 * same dictionary. Rarity is the sum of the clarity, cut and carat enum values.
 */
using System.Collections.Generic;
using UnityEngine;

public class IXRATORGemstone : Core
{
    public IXRATORElement Color;
    public IXRATORGemstoneShape Shape;
    public IXRATORGemstoneClarity Clarity;
    public IXRATORGemstoneCut Cut;
    public IXRATORGemstoneCarat Carat;
    /// <summary>
    /// Stays -1 until it is set, for example by the converter from the wallet key.
    /// </summary>
    public int NFTID = -1;
    /// <summary>
    /// Color and Shape do not count toward this sum; for example, Clarity 2, Cut 1 and Carat 4 give
    /// 7.
    /// </summary>
    public int Rarity => (int)Clarity + (int)Cut + (int)Carat;

    internal string GetKey()
    {
        // Shape and NFTID are not part of the key, so two gems that differ only in those produce
        // the same string.
        return "GEMSTONE_" + ID.ToString() + "_" + Color.ToString() + "_" + Clarity.ToString() + "_" + Cut.ToString() + "_" + Carat.ToString() + "_" + itemType.ToString();
    }

    public override void AdditionalInformation(Dictionary<string, string> tooltipInformation)
    {
        tooltipInformation["NFTID"] = "#" + NFTID.ToString();
        tooltipInformation["Color"] = Color.ToString();
        tooltipInformation["Shape"] = Shape.ToString();
        tooltipInformation["Clarity"] = Clarity.ToString();
        tooltipInformation["Cut"] = Cut.ToString();
        // This raw enum name is replaced further down by the numeric carat text.
        tooltipInformation["Carat"] = Carat.ToString();

        string clarityDescription = Clarity switch
        {
            IXRATORGemstoneClarity.I => "Included (I)",
            IXRATORGemstoneClarity.SI => "Slightly Included (SI)",
            IXRATORGemstoneClarity.VSI => "Very Slightly Included (VSI)",
            IXRATORGemstoneClarity.VVSI => "Very, Very Slightly Included (VVSI)",
            IXRATORGemstoneClarity.FL => "Flawless (FL)",
            _ => "Unknown clarity",
        };
        tooltipInformation["Clarity_Description"] = clarityDescription;

        // A carat outside the five listed cases leaves this blank in the tooltip.
        string caratDescription = "";
        switch (Carat)
        {
            case IXRATORGemstoneCarat.VerySmall:
                caratDescription = "0.75";
                break;
            case IXRATORGemstoneCarat.Small:
                caratDescription = "0.9";
                break;
            case IXRATORGemstoneCarat.Medium:
                caratDescription = "1";
                break;
            case IXRATORGemstoneCarat.Big:
                caratDescription = "1.1";
                break;
            case IXRATORGemstoneCarat.VeryBig:
                caratDescription = "1.25";
                break;
        }
        tooltipInformation["Carat"] = caratDescription;

        // The shown text differs from the enum name for Princess, shown as Square, and for
        // Trillon, shown as Triangle.
        string shapeDescription = Shape switch
        {
            IXRATORGemstoneShape.Round => "Round",
            IXRATORGemstoneShape.Princess => "Square",
            IXRATORGemstoneShape.Trillon => "Triangle",
            _ => "Unknown Shape",
        };
        tooltipInformation["Shape_Description"] = shapeDescription;
    }

    public override string Serialize()
    {
        var data = new Dictionary<string, object>();
        // Newtonsoft writes the enum values below as integers by default, and the type name tells
        // a loader which class to create.
        data.Add("itemType", GetType().AssemblyQualifiedName);
        data.Add("NFTID", NFTID);
        data.Add("Color", Color);
        data.Add("Shape", Shape);
        data.Add("Clarity", Clarity);
        data.Add("Cut", Cut);
        data.Add("Carat", Carat);
        return Newtonsoft.Json.JsonConvert.SerializeObject(data);
    }

    protected override void InternalDeserialize(Dictionary<string, object> json)
    {
        // Enum.Parse accepts numeric strings as well as names, so the integer values written by
        // Serialize parse back here.
        NFTID = System.Convert.ToInt32(json["NFTID"]);
        Color = (IXRATORElement)System.Enum.Parse(typeof(IXRATORElement), json["Color"].ToString());
        Shape = (IXRATORGemstoneShape)System.Enum.Parse(typeof(IXRATORGemstoneShape), json["Shape"].ToString());
        Clarity = (IXRATORGemstoneClarity)System.Enum.Parse(typeof(IXRATORGemstoneClarity), json["Clarity"].ToString());
        Cut = (IXRATORGemstoneCut)System.Enum.Parse(typeof(IXRATORGemstoneCut), json["Cut"].ToString());
        Carat = (IXRATORGemstoneCarat)System.Enum.Parse(typeof(IXRATORGemstoneCarat), json["Carat"].ToString());
    }

    protected override BasicItem CreateInstanceForDeserialize(Dictionary<string, object> json)
    {
        // Color is used as a template list index, so each template list must follow the
        // IXRATORElement order.
        var color = (IXRATORElement)System.Convert.ToInt32(json["Color"]);
        // Convert.ToInt32 expects the numeric form that Serialize writes for both Color and Shape.
        var shape = (IXRATORGemstoneShape)System.Convert.ToInt32(json["Shape"]);

        IXRATORGemstone result = null;

        switch (shape)
        {
            case IXRATORGemstoneShape.Round:
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Round[(int)color];
                break;
            case IXRATORGemstoneShape.Princess:
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Princess[(int)color];
                break;
            case IXRATORGemstoneShape.Trillon:
                result = IXRATORGemstoneTemplates.Instance.Gemstones_Trillon[(int)color];
                break;

        }
        // Instantiating makes a copy, so changes to the loaded gem do not alter the shared
        // template.
        return Instantiate(result);
    }
}

/*
 * Card UI that shows a gemstone's grading frame, shape, cut, clarity and color by indexing
 * serialized sprite and text arrays with the enum integer values. PreviewGemstone applies the
 * current fields. It runs in the editor from OnValidate when EnablePreview is set, and
 * IXRATORGemstoneObject copies its traits into the card and calls it after building a model. Every
 * array needs an entry for each value of the enum that indexes it.
 */
using Michsky.MUIP;
using I2.Loc;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IXRATORGemstoneCard : MonoBehaviour
{
    [HeaderAttribute("Preview")]
    public bool EnablePreview;
    public Image CardImage;
    public Sprite[] CardGradings;
    /// <summary>
    /// The loop reads one threshold per grading sprite, so this array needs at least as many
    /// entries as CardGradings.
    /// </summary>
    public int[] CardGradingsThreshold;
    public IXRATORElement Color;
    public IXRATORGemstoneShape Shape;
    public IXRATORGemstoneClarity Clarity;
    public IXRATORGemstoneCut Cut;
    public IXRATORGemstoneCarat Carat;

    public IXRATORColorInformation ColorSettings;
    public IXRATORShapeInformation ShapeSettings;
    public IXRATORInclusionInformation InclusionSettings;
    public IXRATORCutInformation CutSettings;
    public IXRATORCaratInformation CaratSettings;

    private void OnValidate()
    {
        if (EnablePreview)
        {
            PreviewGemstone();
        }
    }

    [System.Serializable]
    public class IXRATORInclusionInformation
    {
        /// <summary>
        /// Indexed by clarity.
        /// </summary>
        public string[] InclusionText;
        /// <summary>
        /// Each shape has its own array of symbols, one per clarity value, and the Shape field
        /// picks which array is used.
        /// </summary>
        public Sprite[] InclusionSymbols_Round;
        public Sprite[] InclusionSymbols_Princess;
        public Sprite[] InclusionSymbols_Trillon;

        public TextMeshProUGUI InclusionTextDisplay;
        public Image InclusionSymbolImage;
    }

    [System.Serializable]
    public class IXRATORCutInformation
    {
        public string[] CutText;
        public Sprite[] CutSymbols;
        /// <summary>
        /// One local scale per cut, applied to the cut symbol together with its sprite.
        /// </summary>
        public Vector3[] CutSymbolsScale;
        public TextMeshProUGUI CutTextDisplay;
        public Image CutSymbolImage;
    }

    [System.Serializable]
    public class IXRATORCaratInformation
    {
        public string[] CaratText;
        public TextMeshProUGUI CaratTextDisplay;
    }

    [System.Serializable]
    public class IXRATORShapeInformation
    {
        public Sprite[] ShapeSymbols;
        public Image ShapeSymbolImage;
    }

    [System.Serializable]
    public class IXRATORColorInformation
    {
        public string[] ColorText;
        /// <summary>
        /// Indexed by color, like ColorSymbols below.
        /// </summary>
        public TextMeshProUGUI ColorTextDisplay;
        public Sprite[] ColorSymbols;
        public Image ColorSymbolImage;
    }

    public void PreviewGemstone()
    {
        // Same sum as IXRATORGemstone.Rarity, e.g. 1 + 3 + 2 = 6 picks the first grading whose
        // threshold is 6 or more.
        int rarity = (int)Carat + (int)Cut + (int)Clarity;

        // If the rarity is above every threshold, nothing matches and the card keeps whatever
        // sprite it already had.
        for (int i = 0; i < CardGradings.Length; i++)
        {
            if (rarity <= CardGradingsThreshold[i])
            {
                CardImage.sprite = CardGradings[i];
                break;
            }
        }
        ShapeSettings.ShapeSymbolImage.sprite = ShapeSettings.ShapeSymbols[(int)Shape];
        CaratSettings.CaratTextDisplay.text = CaratSettings.CaratText[(int)Carat];
        CutSettings.CutTextDisplay.text = CutSettings.CutText[(int)Cut];
        CutSettings.CutSymbolImage.sprite = CutSettings.CutSymbols[(int)Cut];
        CutSettings.CutSymbolImage.transform.localScale = CutSettings.CutSymbolsScale[(int)Cut];
        InclusionSettings.InclusionTextDisplay.text = InclusionSettings.InclusionText[(int)Clarity];

        // A shape outside the three cases leaves the inclusion symbol as it was.
        switch (Shape)
        {
            case IXRATORGemstoneShape.Round:
                InclusionSettings.InclusionSymbolImage.sprite = InclusionSettings.InclusionSymbols_Round[(int)Clarity];
                break;
            case IXRATORGemstoneShape.Princess:
                InclusionSettings.InclusionSymbolImage.sprite = InclusionSettings.InclusionSymbols_Princess[(int)Clarity];
                break;
            case IXRATORGemstoneShape.Trillon:
                InclusionSettings.InclusionSymbolImage.sprite = InclusionSettings.InclusionSymbols_Trillon[(int)Clarity];
                break;
        }


        // Color indexes both arrays, so they must follow the IXRATORElement order.
        ColorSettings.ColorSymbolImage.sprite = ColorSettings.ColorSymbols[(int)Color];
        ColorSettings.ColorTextDisplay.text = ColorSettings.ColorText[(int)Color];
    }
}

/*
 * Shows the descriptions of ModifierEngine's active object modifiers in this object's TextMeshPro
 * label each time it is enabled, one per line under a heading, or a fallback message when none are
 * active.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ActiveModifierDisplay : MonoBehaviour
{
    public TextMeshProUGUI textMeshPro; // Reference to a UI TextMeshProUGUI element
    void OnEnable()
    {
        // The public field is overwritten here with this object's own component, so an inspector
        // assignment is replaced.
        textMeshPro = GetComponent<TextMeshProUGUI>();
        List<IModifierObjectElement> modifiers = ModifierEngine.Instance.activeObjectModifiers;

        if (textMeshPro != null)
        {
            string modifierText;
            if (modifiers.Count > 0)
            {
                modifierText = "Modifiers: \n\n" + string.Join("\n", modifiers.ConvertAll(mod => mod.Description));
            }
            else
            {
                modifierText = "No active modifiers.";
            }

            textMeshPro.text = modifierText;
        }
        else
        {
            Debug.LogWarning("TextMeshPro component is not set.");
        }
    }
}

/*
 * Formats one chat line into a TextMeshPro field as rich text, coloring the username and, in the
 * detailed overload, the message too. User-supplied text is escaped first so it cannot open tags
 * of its own. The ChatStyle overload only unpacks the struct into the detailed overload.
 */
using TMPro;
using UnityEngine;

public class ChatEntry : MonoBehaviour
{
    public TextMeshProUGUI MessageField;

    public void SetText(string username, string message, Color usernameColor)
    {
        // With no field assigned, the call silently does nothing.
        if (MessageField == null) return;

        // Convert color to hex
        var colorHex = ColorUtility.ToHtmlStringRGB(usernameColor);

        // Set up rich text formatting
        MessageField.text = $"<color=#{colorHex}><b>{EscapeRichText(username)}:</b></color> {EscapeRichText(message)}";
    }

    private static string EscapeRichText(string text)
    {
        // Wrapping each '<' in noparse tags makes TextMeshPro show it literally instead of parsing
        // the user's text as a tag. Null or empty text passes through unchanged.
        return string.IsNullOrEmpty(text) ? text : text.Replace("<", "<noparse><</noparse>");
    }

    public void SetText(string username, string message, ChatStyle style)
    {
        SetText(username, message, style.usernameColor, style.isUsernameBold, style.messageColor, style.fontSize);
    }

    public void SetText(string username, string message, Color usernameColor, bool isUsernameBold, Color messageColor, float fontSize = 0)
    {
        if (MessageField == null) return;

        // A size of zero or below, the default, keeps the field's current font size.
        if (fontSize > 0) MessageField.fontSize = fontSize;

        // ToHtmlStringRGB drops alpha, so transparency in either color has no effect.
        var usernameColorHex = ColorUtility.ToHtmlStringRGB(usernameColor);
        var usernameText = $"<color=#{usernameColorHex}>{EscapeRichText(username)}</color>";
        if (isUsernameBold) usernameText = $"<b>{usernameText}</b>";

        var messageColorHex = ColorUtility.ToHtmlStringRGB(messageColor);
        var messageText = $"<color=#{messageColorHex}>{EscapeRichText(message)}</color>";

        MessageField.text = $"{usernameText}: {messageText}";
    }

    [System.Serializable]
    public struct ChatStyle
    {
        public Color usernameColor;
        public bool isUsernameBold;
        public Color messageColor;
        public float fontSize;
    }
}

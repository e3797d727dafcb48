/*
 * Drives the on-screen chat window. Return toggles between an expanded, scrollable state with an
 * active input field and a compact state without the background or input area, sending the typed
 * text on the way out. Incoming messages arrive through ChatNetworkBridge's static event, and each
 * one becomes a new ChatEntry under the container. Player.BlockInputs goes up on open and down on
 * close, so the two must stay paired. isChatVisible is the shared flag that decides which way
 * Return goes.
 */
using System.Collections;
using Essentials.UI.UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ChatManager : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public Scrollbar Scrollbar;
    public Image Scrollbar_background;
    public Image ChatBackground;
    public RectTransform ChatWindow;

    public ChatEntry ChatEntryPrefab;
    public Transform ChatEntryContainer;
    public Button SendMessageButton;
    public TMP_InputField SendMessageField;
    public float CompactHeight = 220;
    public float ExpandedHeight = 450;

    public AlphaFade InputArea;

    private bool isChatVisible;

    private void Start()
    {
        SendMessageButton.onClick.AddListener(OnSendClicked);
        // The event is static, so OnDestroy must unsubscribe; otherwise the destroyed manager
        // would still receive messages.
        ChatNetworkBridge.OnChatMessageReceived += AddMessageToUI;

        // The window starts in its compact state.
        StartCoroutine(HideChat());
    }

    private void OnDestroy()
    {
        ChatNetworkBridge.OnChatMessageReceived -= AddMessageToUI;
    }

    private void OnSendClicked()
    {
        var messageInput = SendMessageField.text;
        if (string.IsNullOrWhiteSpace(messageInput)) return;

        // The message is not added locally here. It appears only when the server's broadcast comes
        // back through OnChatMessageReceived.
        ChatNetworkBridge.Instance.SendChatMessage(messageInput);
        SendMessageField.text = "";
    }

    public Color UsernameColor = Color.white;

    private void AddMessageToUI(string username, string message)
    {
        var newEntry = Instantiate(ChatEntryPrefab, ChatEntryContainer);
        newEntry.SetText(username, message, UsernameColor, true, Color.white);

        // Auto-scrolls only while compact, so an expanded window is not moved under the reader.
        if (!isChatVisible)
            ScrollRect.ScrollToBottom();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (isChatVisible)
            {
                OnSendClicked();
                // Closing always happens, even if OnSendClicked ignored blank input.
                StartCoroutine(HideChat());
                Player.BlockInputs--;
            }
            else
            {
                ShowChat();
                Player.BlockInputs++;
            }
        }
    }

    private void ShowChat()
    {
        isChatVisible = true;
        InputArea.Show();

        Scrollbar.interactable = true;
        ScrollRect.vertical = true;
        Scrollbar_background.enabled = true;
        ChatBackground.enabled = true;

        ChatWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ExpandedHeight);
        SendMessageField.ActivateInputField();
        SendMessageField.Select();
        ScrollRect.ScrollToBottom();
    }

    private IEnumerator HideChat()
    {
        isChatVisible = false;
        ChatWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CompactHeight);
        // Waiting one fixed step after the resize lets the layout take the new height before the
        // view is scrolled.
        yield return new WaitForFixedUpdate();
        ScrollRect.ScrollToBottom();

        ChatBackground.enabled = false;
        Scrollbar.interactable = false;
        Scrollbar_background.enabled = false;

        InputArea.Hide();

        SendMessageField.DeactivateInputField(false);
        SendMessageField.ReleaseSelection();
    }
}

/*
 * Implements a shared text whiteboard. While Game reports "whiteboard" mode, the lobby owner's key
 * presses edit the Text component. After each edit, the whole text is broadcast as
 * senderId|whiteboard_text|text. Other members replace their text with each message they receive.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Whiteboard : MonoBehaviour
{
    private Text text;
    private SteamP2PNetworkManager steamP2PNetworkManager;
    private bool selected;

    private void Start()
    {
        text = GetComponent<Text>();
        steamP2PNetworkManager = GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>();
        SteamMatchmaking.OnChatMessage += OnLobbyChatMessage;
        Game.OnChangedMode += OnChangedMode;
    }

    private void Update()
    {
        // only master client
        if (!steamP2PNetworkManager.lobby.Owner.IsMe)
        {
            return;
        }
        if (selected)
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Backspace on empty text still sends the unchanged text.
                if (text.text.Length > 0)
                    text.text = text.text.Remove(text.text.Length - 1);
                steamP2PNetworkManager.lobby.SendChatString(SteamClient.SteamId + "|whiteboard_text|" + text.text);
            }
            else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                text.text += Environment.NewLine;
                steamP2PNetworkManager.lobby.SendChatString(SteamClient.SteamId + "|whiteboard_text|" + text.text);
            }
            else if (selected && Input.anyKeyDown)
            {
                // Input.inputString holds this frame's typed characters; keys that produce none
                // add nothing but still trigger a send.
                text.text += Input.inputString;
                steamP2PNetworkManager.lobby.SendChatString(SteamClient.SteamId + "|whiteboard_text|" + text.text);
            }
        }

    }
    
    private void OnLobbyChatMessage(Lobby lobby, Friend friend, string message)
    {
        if (friend.Id == SteamClient.SteamId) return;
        string[] parts = message.Split('|');

        // whiteboard text
        if (parts[1] == "whiteboard_text")
        {
            // The whole text is replaced, so each message brings receivers up to the sender's
            // current state.
            text.text = parts[2];
        }
    }
    
    private void OnDestroy()
    {
        SteamMatchmaking.OnChatMessage -= OnLobbyChatMessage;
        Game.OnChangedMode -= OnChangedMode;
    }

    private void OnChangedMode(string mode)
    {
        // Any mode other than "whiteboard" clears selected and stops key capture.
        selected = mode == "whiteboard";
    }
}

// Stand-in for the game's Hud (the root the HUD's parts hang under) and MessageHud (the messages shown to the player).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    /// <summary>The last messages shown, as printed: "[Center] text".</summary>
    public static readonly List<string> Shown = new List<string>();
    public static event Action<string> Printed;

    public static void Show(MessageType type, string text)
    {
        string line = "[" + type + "] " + Localization.instance.Localize(text);
        Shown.Add(line);
        if (Shown.Count > 100) Shown.RemoveAt(0);
        Console.WriteLine(line);
        Printed?.Invoke(line);
    }
}

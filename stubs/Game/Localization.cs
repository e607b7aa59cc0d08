// Stand-in for the game's Localization: $words replaced by their text in the player's language.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();

    private static readonly Regex Word = new Regex(@"\$(\w+)");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key] = text;
    public void RemoveWord(string key) => m_translations.Remove(key);

    /// <summary>Each known $word becomes its text (a text may hold $words of its own); unknown words stay.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        for (int depth = 0; depth < 3; depth++)
        {
            string next = Word.Replace(text, m => m_translations.TryGetValue(m.Groups[1].Value, out var t) ? t : m.Value);
            if (next == text) break;
            text = next;
        }
        return text;
    }
}

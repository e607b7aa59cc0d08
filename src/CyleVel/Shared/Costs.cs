/*
 * Turns comma-separated "Prefab:amount" entries into a building piece's requirements, looking each
 * prefab up in the live ZNetScene and checking that it carries an ItemDrop. Every entry is checked
 * before anything is written. The requirements are gathered in a local list and assigned to
 * m_resources in one step, so a bad entry leaves the piece's cost unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Logging;

namespace CyleVel.Shared
{
    /// <summary>A piece's build cost read from text like "FineWood:6, Bronze:4".</summary>
    internal static class Costs
    {
        /// <summary>
        /// Sets piece.m_resources from cost and returns true. A mistake anywhere is logged, naming
        /// the entry, and leaves the piece with the cost it had.
        /// </summary>
        internal static bool Apply(Piece piece, string cost, ManualLogSource log)
        {
            var scene = ZNetScene.instance;
            if (piece == null || scene == null)
            {
                log.LogWarning("Cost \"" + cost + "\" not applied: no world to find its items in");
                return false;
            }
            if (string.IsNullOrWhiteSpace(cost))
            {
                log.LogWarning("Cost is empty: keeping the last good cost");
                return false;
            }

            var list = new List<Piece.Requirement>();
            foreach (string part in cost.Split(','))
            {
                string entry = part.Trim();
                int colon = entry.IndexOf(':');
                string error = null;
                int amount = 0;
                ItemDrop item = null;
                // Each entry is trimmed, then split at its first colon. "FineWood:6" gives the
                // name "FineWood" and the amount 6. "FineWood" has no colon and fails here.
                // "FineWood:0" and "FineWood:-2" fail the amount check, because NumberStyles.None
                // rejects a sign. A trailing comma, as in "FineWood:6,", leaves an empty entry,
                // which fails here too.
                if (colon < 0)
                    error = "is not Prefab:amount";
                else if (!int.TryParse(entry.Substring(colon + 1).Trim(), NumberStyles.None,
                             CultureInfo.InvariantCulture, out amount) || amount < 1)
                    error = "needs a whole amount above 0";
                else
                {
                    var prefab = scene.GetPrefab(entry.Substring(0, colon).Trim());
                    item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    if (prefab == null) error = "names no prefab";
                    else if (item == null) error = "names a prefab that is not an item";
                }
                if (error != null)
                {
                    log.LogWarning("Cost entry \"" + entry + "\" " + error + ": keeping the last good cost");
                    return false;
                }
                // A prefab named twice gives two separate requirements; nothing merges them.
                list.Add(new Piece.Requirement { m_resItem = item, m_amount = amount });
            }
            piece.m_resources = list.ToArray();
            return true;
        }
    }
}

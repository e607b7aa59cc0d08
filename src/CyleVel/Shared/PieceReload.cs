using System.Collections.Generic;
using UnityEngine;

namespace CyleVel.Shared
{
    /// <summary>
    /// A piece's way into the game and back out: its prefab into the scene and the building tool's
    /// table, the world's objects made from it taken away and made again, so the mod can be
    /// disabled and enabled while a world is loaded.
    /// </summary>
    internal static class PieceReload
    {
        /// <summary>
        /// The prefab into the scene (replacing an older one of the same name) and into the table, once:
        /// called again, it adds no second entry. table may be null.
        /// </summary>
        internal static void ReplacePrefab(ZNetScene scene, GameObject prefab, PieceTable table)
        {
            string name = prefab.name;
            scene.m_prefabs.RemoveAll(p => p != null && p != prefab && p.name == name);
            if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[name] = prefab;
            if (table == null) return;
            table.m_pieces.RemoveAll(p => p != null && p != prefab && p.name == name);
            if (!table.m_pieces.Contains(prefab)) table.m_pieces.Add(prefab);
        }

        /// <summary>
        /// Makes again, from this prefab, every object saved under its name that has no live object, on its
        /// own saved data (place, paint, rider). Returns how many were made.
        /// </summary>
        internal static int Reattach(ZNetScene scene, GameObject prefab)
        {
            if (ZDOMan.instance == null) return 0;
            var saved = new List<ZDO>();
            ZDOMan.instance.GetAllZDOsWithPrefab(prefab.name, saved);
            int made = 0;
            foreach (var zdo in saved)
            {
                if (scene.FindInstance(zdo) != null) continue;
                // The new object's network view takes this ZDO instead of making a fresh one.
                ZNetView.m_initZDO = zdo;
                try { Object.Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation()); }
                finally { ZNetView.m_initZDO = null; }
                if (scene.FindInstance(zdo) != null) made++;
            }
            return made;
        }

        /// <summary>
        /// The piece out of the table (when given) and the scene; the world's objects made from it are taken
        /// away while their saved data stays, for Reattach; then the prefab is destroyed.
        /// </summary>
        internal static void UnloadPiece(GameObject prefab, PieceTable table)
        {
            if (prefab == null) return;
            string name = prefab.name;
            if (table != null) table.m_pieces.Remove(prefab);
            var scene = ZNetScene.instance;
            if (scene != null)
            {
                scene.m_prefabs.Remove(prefab);
                if (scene.m_namedPrefabs.TryGetValue(name, out var named) && named == prefab) scene.m_namedPrefabs.Remove(name);
                if (ZDOMan.instance != null)
                {
                    var saved = new List<ZDO>();
                    ZDOMan.instance.GetAllZDOsWithPrefab(name, saved);
                    // At once, not at the end of the frame: an enable that follows in the same frame must
                    // find them gone. A network view that goes this way leaves its ZDO saved.
                    foreach (var zdo in saved)
                    {
                        var view = scene.FindInstance(zdo);
                        if (view != null) Object.DestroyImmediate(view.gameObject);
                    }
                }
            }
            Object.Destroy(prefab);
        }
    }
}

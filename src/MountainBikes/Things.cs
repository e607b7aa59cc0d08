using System.Linq;
using BepInEx.Logging;
using CyleVel.Shared;
using HarmonyLib;
using UnityEngine;

namespace MountainBikes
{
    /// <summary>The bike's one entry into the game: its piece and the prefab behind it
    /// (Model.cs carves the mesh). Gone, with its code, when the mod is disabled.</summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake
    {
        private static void Postfix() => Things.Register();
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake
    {
        private static void Postfix() => Things.Register();
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB
    {
        private static void Postfix() => Things.Register();
    }

    /// <summary>
    /// Register runs from three game hooks and from Plugin.Awake, so it must hold up to being
    /// called many times. The prefab is built once; the scene, hammer and world copies are
    /// refreshed on every call.
    /// </summary>
    internal static class Things
    {
        internal const string Prefab = "dh_bike";

        /// <summary>Where the prefab lives while it has no copy in the world: an
        /// inactive holder kept across scene loads.</summary>
        private static GameObject _holder;
        private static GameObject _prefab;

        /// <summary>
        /// Returns null when the Hammer prefab or its ItemDrop is not found. Callers pass that null
        /// on to PieceReload unchanged.
        /// </summary>
        private static PieceTable Hammer(ZNetScene scene)
        {
            return scene.GetPrefab("Hammer")?.GetComponent<ItemDrop>()
                ?.m_itemData.m_shared.m_buildPieces;
        }

        internal static void Register()
        {
            var scene = ZNetScene.instance;
            if (scene == null) return; // not in a world: the next load registers us

            // Built only on the first call that finds a scene and the Raft. Later calls skip
            // straight to re-inserting the existing prefab.
            if (_prefab == null)
            {
                var raft = scene.GetPrefab("Raft");
                if (raft == null)
                {
                    Plugin.Log.LogWarning("The game's Raft was not found, so there is " +
                                          "no Mountain Bike");
                    return;
                }

                _holder = new GameObject("MountainBikePrefabs");
                // Kept inactive so the clone under it never becomes active itself and its
                // components do not start. DontDestroyOnLoad keeps it through world loads.
                _holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_holder);

                // Its materials first, taken from the game's own raft.
                try { VehicleLook.Harvest(scene, raft.GetComponentInChildren<Renderer>(true).sharedMaterial); }
                catch (System.Exception ex)
                {
                    Plugin.Log.LogWarning("Could not take the game's materials, the mountain bike " +
                                          "looks plain: " + ex.Message);
                }

                _prefab = Build(scene, raft);
                if (_prefab == null) return; // logged by Build
            }

            // Puts the piece and its prefab into the scene and the hammer. Runs again after
            // every world load.
            PieceReload.ReplacePrefab(scene, _prefab, Hammer(scene));
            // One bike for the world: the server's cost is the one offered to everyone.
            Plugin.Synced.NeedsServer(_prefab);

            // Bikes already built in the world run this copy again.
            int back = PieceReload.Reattach(scene, _prefab);
            // back counts the bikes already placed in the world that now use this prefab.
            if (back > 0) Plugin.Log.LogInfo(back + " mountain bike(s) in the world now run this copy");
        }

        internal static void Unregister()
        {
            if (_prefab == null) return;
            var scene = ZNetScene.instance;
            PieceReload.UnloadPiece(_prefab, scene != null ? Hammer(scene) : null);
            // With _prefab cleared, the next Register builds everything again from the Raft.
            _prefab = null;
            UnityEngine.Object.Destroy(_holder);
            _holder = null;
            VehicleLook.Clear();
        }

        /// <summary>Re-reads Cost and applies it on the bike's piece. Bound to Cost's
        /// SettingChanged while the mod is on. Server-synced, so an edit by the host is
        /// pushed to the others and comes back through the same event.</summary>
        internal static void ApplyCost()
        {
            // Before Build there is no piece; Build applies the cost itself.
            var p = _prefab != null ? _prefab.GetComponent<Piece>() : null;
            if (p != null) Costs.Apply(p, Plugin.Cost.Value, Plugin.Log);
        }

        /// <summary>The bike, assembled from the shared vehicle base under the holder,
        /// with its boxes, model, piece, icon and vehicle behaviour.</summary>
        private static GameObject Build(ZNetScene scene, GameObject raft)
        {
            // solid comes back as the base's own layer, which the hull keeps below.
            var bike = VehicleKit.CloneBase(scene, _holder.transform, Prefab, out int solid);
            if (bike == null) return null;
            var root = bike.transform;

            // The solid hull on the base's layer; the use and paint boxes on the
            // non-solid piece layer where there is one.
            VehicleKit.Box(root, "hull", new Vector3(0f, 0.8f, 0f),
                new Vector3(0.28f, 0.42f, 0.7f), solid);
            // NameToLayer returns -1 for an unknown layer name; the use and paint boxes then share
            // the hull's layer.
            int use = LayerMask.NameToLayer("piece_nonsolid");
            if (use < 0) use = solid;
            VehicleKit.Box(root, "use", new Vector3(0f, 0.65f, -0.5f), new Vector3(0.6f, 1.1f, 0.9f), use);
            var paint = VehicleKit.Box(root, "paintspot", new Vector3(0f, 0.8f, 0.2f), new Vector3(0.5f, 0.4f, 0.6f), use);
            paint.gameObject.AddComponent<VehiclePaintSpot>();

            // The model must not stop the bike being built: without it, it is still a
            // bike, and a seat is added below if the model did not make one.
            try
            {
                Model.Build(root);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Could not build the mountain bike's model: " + ex);
            }

            // Searches inactive children too, so a seat made by a model that is hidden still
            // counts.
            if (!root.GetComponentsInChildren<Transform>(true).Any(x => x.name == "seat"))
                Model.Marker(root, "seat", Model.SeatPoint);

            var p = bike.GetComponent<Piece>();
            p.m_name = "$mountainbikes_bike";
            p.m_description = "$mountainbikes_bike_desc";
            p.m_usage = Piece.UsageTagFlags.WorkbenchItem;
            p.m_craftingStation = scene.GetPrefab("piece_workbench")?.GetComponent<CraftingStation>();
            // Three tries in order: the configured Cost, then DefaultCost, then the Raft's own
            // resources. The piece always ends with some cost.
            if (!Costs.Apply(p, Plugin.Cost.Value, Plugin.Log)
                && !Costs.Apply(p, Plugin.DefaultCost, Plugin.Log))
                p.m_resources = raft.GetComponent<Piece>().m_resources;

            var icon = Icon.Make(bike, new Vector3(1f, 0.25f, 0.8f));
            // If Make gives no icon, the piece keeps whatever icon the cloned base had.
            if (icon != null) p.m_icon = icon;

            // The vehicle behaviour reads GroundVehicle.Spec, so it goes on last, once
            // the model's points are where they will be.
            bike.AddComponent<GroundVehicle>();
            return bike;
        }
    }
}

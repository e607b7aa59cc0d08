// The game's part of a world: its content (the prefabs the mod takes from), flat ground, the HUD and the local player.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Host
{
    internal static class World
    {
        /// <summary>The game's own words that the mod's texts use, and the names of the content below.</summary>
        internal static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            ["KEY_Use"] = "E", ["piece_toofar"] = "Too far", ["msg_inuse"] = "In use", ["piece_noaccess"] = "No access",
            ["msg_cantremovenow"] = "Can't remove this right now", ["ship_raft"] = "Raft", ["piece_workbench"] = "Workbench",
            ["piece_cauldron"] = "Cauldron", ["item_hammer"] = "Hammer", ["item_finewood"] = "Fine wood",
            ["item_bronze"] = "Bronze", ["item_leatherscraps"] = "Leather scraps", ["item_resin"] = "Resin",
            ["item_wood"] = "Wood", ["item_bronzenails"] = "Bronze nails"
        };

        private static readonly string[] Items = { "FineWood", "Bronze", "LeatherScraps", "Resin", "Wood", "BronzeNails" };
        private static readonly string[] Bones =
        {
            // name, parent, local x y z (a plain standing pose, arms down; left is -x)
            "Hips,,0,0.95,0", "Spine,Hips,0,0.1,0", "Spine1,Spine,0,0.12,0", "Spine2,Spine1,0,0.12,0",
            "Neck,Spine2,0,0.2,0", "Head,Neck,0,0.1,0",
            "LeftShoulder,Spine2,-0.05,0.15,0", "LeftArm,LeftShoulder,-0.13,0,0", "LeftForeArm,LeftArm,0,-0.28,0",
            "LeftHand,LeftForeArm,0,-0.25,0", "LeftUpLeg,Hips,-0.1,-0.05,0", "LeftLeg,LeftUpLeg,0,-0.42,0",
            "LeftFoot,LeftLeg,0,-0.4,0", "LeftToeBase,LeftFoot,0,-0.05,0.12",
            "RightShoulder,Spine2,0.05,0.15,0", "RightArm,RightShoulder,0.13,0,0", "RightForeArm,RightArm,0,-0.28,0",
            "RightHand,RightForeArm,0,-0.25,0", "RightUpLeg,Hips,0.1,-0.05,0", "RightLeg,RightUpLeg,0,-0.42,0",
            "RightFoot,RightLeg,0,-0.4,0", "RightToeBase,RightFoot,0,-0.05,0.12"
        };

        /// <summary>The prefabs, under an inactive holder so none of them ever wakes. Returns (items, others).</summary>
        internal static (List<GameObject>, List<GameObject>) Content()
        {
            var holder = new GameObject("_GamePrefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var items = new List<GameObject>();
            foreach (var name in Items) items.Add(Item(holder, name));
            GameObject wood = items[4];

            var raft = Prefab(holder, "Raft", "vehicle");
            raft.AddComponent<ZNetView>();
            raft.AddComponent<ZSyncTransform>();
            raft.AddComponent<Rigidbody>().mass = 40f;
            var piece = raft.AddComponent<Piece>();
            piece.m_name = "$ship_raft";
            piece.m_waterPiece = true;
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 20 } };
            raft.AddComponent<WearNTear>();
            var visual = Child(raft, "ship/visual", "vehicle");
            visual.AddComponent<MeshFilter>();
            visual.AddComponent<MeshRenderer>().sharedMaterial = Material("raft_wood", new Color(0.45f, 0.33f, 0.2f));
            var cube = Child(raft, "ship/colliders/Cube", "vehicle").AddComponent<BoxCollider>();
            cube.size = new Vector3(2f, 0.4f, 3f);

            var bench = Prefab(holder, "piece_workbench", "piece");
            bench.AddComponent<ZNetView>();
            bench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
            var benchPiece = bench.AddComponent<Piece>();
            benchPiece.m_name = "$piece_workbench";
            benchPiece.m_resources = new[] { new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 10 } };
            bench.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);

            var cauldron = Prefab(holder, "piece_cauldron", "piece");
            cauldron.AddComponent<ZNetView>();
            cauldron.AddComponent<Piece>().m_name = "$piece_cauldron";
            Child(cauldron, "chain", "piece").AddComponent<MeshRenderer>().sharedMaterials = new[]
                { Material("cauldron_metal", new Color(0.2f, 0.2f, 0.2f)), Material("cauldron_chain", new Color(0.3f, 0.3f, 0.32f)) };

            var splash = Prefab(holder, "fx_float_hitwater", "Default");
            splash.AddComponent<ParticleSystem>();
            splash.GetComponent<ParticleSystemRenderer>().sharedMaterial = Material("water_splash", Color.white);

            var hammer = Item(holder, "Hammer");
            // Only the workbench and the raft go on this hammer's table, while the game's hammer
            // lists many more pieces, the cauldron among them.
            var table = ScriptableObject.CreateInstance<PieceTable>();
            table.name = "_HammerPieceTable";
            table.m_pieces.Add(bench);
            table.m_pieces.Add(raft);
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            items.Add(hammer);
            return (items, new List<GameObject> { raft, bench, cauldron, splash });
        }

        private static GameObject Prefab(GameObject holder, string name, string layer)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.SetParent(holder.transform, false);
            return go;
        }

        private static GameObject Child(GameObject root, string path, string layer)
        {
            var at = root.transform;
            foreach (var name in path.Split('/'))
            {
                var next = at.Find(name);
                if (next == null)
                {
                    next = new GameObject(name) { layer = LayerMask.NameToLayer(layer) }.transform;
                    next.SetParent(at, false);
                }
                at = next;
            }
            return at.gameObject;
        }

        private static GameObject Item(GameObject holder, string name)
        {
            var go = Prefab(holder, name, "item");
            var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            var tex = new Texture2D(8, 8) { name = name };
            shared.m_icons = new[] { Sprite.Create(tex, new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f), 100f) };
            return go;
        }

        private static Material Material(string name, Color colour) =>
            new Material(Shader.Find("Standard")) { name = name, color = colour };

        /// <summary>Flat ground of the meadows, 2 km across, its top at y 0.</summary>
        internal static void Ground()
        {
            // The ground is one flat box collider, while the game's terrain takes its shape from
            // its heightmaps, so no slope or change of height is met here.
            var ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            var box = ground.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, -0.5f, 0f);
            box.size = new Vector3(2000f, 1f, 2000f);
            ground.AddComponent<Heightmap>().m_width = 2000f;
            new GameObject("_EnvMan").AddComponent<EnvMan>();
        }

        /// <summary>The HUD root and the game's two fonts.</summary>
        internal static void Hud()
        {
            ScriptableObject.CreateInstance<TMP_FontAsset>().name = "Serif";
            ScriptableObject.CreateInstance<TMP_FontAsset>().name = "Sans";
            var go = new GameObject("_Hud");
            go.SetActive(false);
            var hud = go.AddComponent<global::Hud>();
            hud.m_rootObject = new GameObject("hudroot", typeof(RectTransform));
            hud.m_rootObject.transform.SetParent(go.transform, false);
            go.SetActive(true);
        }

        /// <summary>The local player at the world's centre, facing +z: network view, animator with a few attach
        /// bools, and the rig the rider pose finds.</summary>
        internal static Player Player()
        {
            var go = new GameObject("Player") { layer = LayerMask.NameToLayer("character") };
            go.SetActive(false);
            go.AddComponent<ZNetView>();
            go.AddComponent<ZSyncAnimation>();
            go.AddComponent<Rigidbody>().isKinematic = true; // moved by the player's own code, as a character's body
            var body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.height = 1.8f;
            body.radius = 0.3f;
            var visual = Child(go, "Visual", "character");
            var animator = visual.AddComponent<Animator>();
            foreach (var b in new[] { "attach_chair", "attach_throne", "attach_bed", "attach_sitship", "attach_dragon", "inWater", "encumbered" })
                animator.AddParameter(b, AnimatorControllerParameterType.Bool);
            animator.AddParameter("forward_speed", AnimatorControllerParameterType.Float);
            var armature = Child(go, "Visual/Armature", "character").transform;
            var bones = new Dictionary<string, Transform>();
            foreach (var line in Bones)
            {
                var f = line.Split(',');
                var bone = new GameObject(f[0]) { layer = go.layer }.transform;
                bone.SetParent(f[1] == "" ? armature : bones[f[1]], false);
                bone.localPosition = new Vector3(float.Parse(f[2], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(f[3], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(f[4], System.Globalization.CultureInfo.InvariantCulture));
                bones[f[0]] = bone;
            }
            visual.AddComponent<RigAnimation>().Take(bones.Values);
            var player = go.AddComponent<global::Player>();
            player.m_name = "Rider";
            go.SetActive(true);
            player.SetLocalPlayer();
            return player;
        }
    }

    /// <summary>The game's animation of the player, as plain as it gets: as an animator does, it writes the rig
    /// every frame, standing, or seated at chair height (thighs forward, shins down) while an attach bool is on.</summary>
    internal sealed class RigAnimation : MonoBehaviour
    {
        private Transform[] _bones;
        private Vector3[] _pos;
        private Quaternion[] _rot;
        private Animator _animator;

        internal void Take(IEnumerable<Transform> bones)
        {
            _bones = System.Linq.Enumerable.ToArray(bones);
            _pos = System.Array.ConvertAll(_bones, b => b.localPosition);
            _rot = System.Array.ConvertAll(_bones, b => b.localRotation);
            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// The game's animation also walks, runs and swims; here only two poses exist, standing and
        /// seated, and the seated pose is chosen when any bool parameter whose name starts with
        /// attach is on.
        /// </summary>
        private void Update()
        {
            bool seated = false;
            foreach (var p in _animator.parameters)
                seated |= p.type == AnimatorControllerParameterType.Bool && p.name.StartsWith("attach") && _animator.GetBool(p.name);
            for (int i = 0; i < _bones.Length; i++)
            {
                var b = _bones[i];
                b.localPosition = seated && b.name == "Hips" ? new Vector3(0f, 0.45f, 0f) : _pos[i];
                b.localRotation = !seated ? _rot[i] : b.name.EndsWith("UpLeg") ? Quaternion.Euler(-90f, 0f, 0f)
                    : b.name.EndsWith("Leg") ? Quaternion.Euler(90f, 0f, 0f) : _rot[i];
            }
        }
    }
}

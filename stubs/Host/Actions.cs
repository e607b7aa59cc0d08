// The host's commands: what the player does in the world, the world's switches, and what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Game
    {
        private static IEnumerable<GameObject> Hammer() =>
            ZNetScene.instance?.GetPrefab("Hammer")?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces?.m_pieces
                .Where(p => p != null) ?? Enumerable.Empty<GameObject>();

        private static string L(string text) => Plain(Localization.instance.Localize(text));

        private static string Cost(Piece p) =>
            string.Join(", ", p.m_resources.Select(r => L(r.m_resItem != null ? r.m_resItem.m_itemData.m_shared.m_name : "?") + " x" + r.m_amount))
            + (p.m_craftingStation != null ? " (at " + L(p.m_craftingStation.m_name) + ")" : "");

        private static float Ground(Vector3 at) =>
            Physics.Raycast(at + Vector3.up * 50f, Vector3.down, out RaycastHit hit, 100f, LayerMask.GetMask("terrain")) ? hit.point.y : 0f;

        private static void MoveTo(float x, float z)
        {
            if (Me.IsAttached()) GetOff();
            Me.transform.position = new Vector3(x, Ground(new Vector3(x, 0f, z)), z);
            Console.WriteLine("at " + V(Me.transform.position));
        }

        private static void Pieces()
        {
            foreach (var go in Hammer())
            {
                var p = go.GetComponent<Piece>();
                if (p != null && p.m_enabled) Console.WriteLine(L(p.m_name) + " - " + L(p.m_description) + " - " + Cost(p));
            }
        }

        /// <summary>The hammer's piece (the mountain bike unless named) placed 2 m in front of the player.</summary>
        private static void Build(string name)
        {
            var prefab = Hammer().FirstOrDefault(p => p.name == (name ?? "dh_bike"));
            var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null || !piece.m_enabled) { Console.WriteLine("the hammer offers no " + (name ?? "dh_bike") + " here"); return; }
            Vector3 at = Me.transform.position + Me.transform.forward * 2f;
            at.y = Ground(at);
            var made = Object.Instantiate(prefab, at, Quaternion.Euler(0f, Me.transform.eulerAngles.y, 0f));
            Console.WriteLine("built " + L(piece.m_name) + " at " + V(made.transform.position) + ": " + Cost(piece));
        }

        /// <summary>The nearest object (not the player) with something to hover or use in it.</summary>
        private static Transform NearestThing(Func<Transform, bool> where = null) =>
            Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => (b is Hoverable || b is Interactable) && b.GetComponentInParent<Player>() == null)
                .Select(b => b.transform.root).Distinct().Where(t => where == null || where(t))
                .OrderBy(t => Vector3.Distance(t.position, Me.transform.position)).FirstOrDefault();

        /// <summary>What the player looks at: the named part of the nearest thing (as the part's collider would be
        /// hit), or the thing itself.</summary>
        private static GameObject Looked(string part)
        {
            var thing = NearestThing(part == null ? null : t => t.GetComponentsInChildren<Transform>().Any(c => c.name == part));
            if (thing == null) { Console.WriteLine("nothing to " + (part ?? "use") + " near you"); return null; }
            return part == null ? thing.gameObject : thing.GetComponentsInChildren<Transform>().First(c => c.name == part).gameObject;
        }

        private static void Hover(string part)
        {
            var go = Looked(part);
            var h = go != null ? go.GetComponentInParent<Hoverable>() ?? go.GetComponentInChildren<Hoverable>() : null;
            if (h != null) Console.WriteLine(Plain(h.GetHoverName()) + ": " + Plain(h.GetHoverText()));
        }

        private static void Use(string part)
        {
            var go = Looked(part);
            if (go == null) return;
            Me.Interact(go, false, false);
            Console.WriteLine("used " + go.name + "; attached " + B(Me.IsAttached()) + ", controlling " + B(Me.GetDoodadController() != null));
        }

        private static void GetOff()
        {
            if (Me.GetDoodadController() != null) Me.StopDoodadControl();
            else Me.AttachStop();
            Console.WriteLine("off, at " + V(Me.transform.position));
        }

        /// <summary>The hammer's remove on the nearest piece, as the game checks it.</summary>
        private static void Remove()
        {
            var piece = Object.FindObjectsOfType<Piece>().Where(p => p.GetComponent<ZNetView>()?.IsValid() == true)
                .OrderBy(p => Vector3.Distance(p.transform.position, Me.transform.position)).FirstOrDefault();
            if (piece == null) { Console.WriteLine("nothing to remove"); return; }
            if (!piece.m_canBeRemoved || !PrivateArea.CheckAccess(piece.transform.position)) { Console.WriteLine("can't remove " + L(piece.m_name)); return; }
            if (!piece.CanBeRemoved())
            {
                Me.Message(MessageHud.MessageType.Center, "$msg_cantremovenow");
                return;
            }
            // Unlike the game's hammer, this destroys the piece without dropping its build
            // resources or playing its remove effects.
            ZNetScene.instance.Destroy(piece.gameObject);
            Console.WriteLine("removed " + L(piece.m_name));
        }

        private static void Hud()
        {
            var root = global::Hud.instance != null ? global::Hud.instance.m_rootObject : null;
            var shown = new List<string>();
            if (root != null)
            {
                shown.AddRange(root.GetComponentsInChildren<TMP_Text>().Where(t => t.text != "").Select(t => t.text));
                shown.AddRange(root.GetComponentsInChildren<RectTransform>().Where(r => r.name == "Fill")
                    .Select(r => string.Format(Inv, "bar {0:0.00}", r.anchorMax.x)));
            }
            Console.WriteLine("hud: " + (shown.Count > 0 ? string.Join(" | ", shown) : "nothing shown"));
        }

        private static Transform Vehicle() =>
            NearestThing(t => t.GetComponent<Rigidbody>() != null && t.GetComponent<Piece>() != null);

        private static float Signed(float angle) => Mathf.DeltaAngle(0f, angle);

        /// <summary>What the screen shows of the nearest vehicle.</summary>
        private static void See()
        {
            var v = Vehicle();
            if (v == null) { Console.WriteLine("no vehicle near you"); return; }
            var body = v.GetComponent<Rigidbody>();
            Console.WriteLine(string.Format(Inv, "{0} at {1} heading {2:0}°, speed {3:0.0} m/s, up {4:0.00}, {5:0.0} m from you",
                v.name, V(v.position), v.eulerAngles.y, Vector3.Dot(body.linearVelocity, v.forward), v.up.y,
                Vector3.Distance(v.position, Me.transform.position)));
            var parts = v.GetComponentsInChildren<Transform>().GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.First());
            var turned = new[] { ("lean", 2), ("handlebars", 1), ("cranks", 0), ("kickstand", 0), ("spin", 0) }
                .Where(p => parts.ContainsKey(p.Item1))
                .Select(p => string.Format(Inv, "{0} {1:0}°", p.Item1, Signed(parts[p.Item1].localEulerAngles[p.Item2])));
            Console.WriteLine("parts: " + string.Join(", ", turned));
            var block = new MaterialPropertyBlock();
            string Glow(Renderer r) { r.GetPropertyBlock(block); var c = block.GetColor("_EmissionColor"); return string.Format(Inv, "{0} {1:0.00}", r.name, Mathf.Max(c.r, c.g, c.b)); }
            Console.WriteLine("lights: " + string.Join(", ", v.GetComponentsInChildren<Light>(true)
                .Select(l => l.name + (l.enabled ? string.Format(Inv, " on {0:0.0}", l.intensity) : " off")))
                + "; lenses: " + string.Join(", ", v.GetComponentsInChildren<Renderer>().Where(r => r.name.StartsWith("lens")).Select(Glow)));
            Console.WriteLine("colours: " + string.Join(", ", v.GetComponentsInChildren<Renderer>().Where(r => r.name.StartsWith("paint"))
                .Select(r => { r.GetPropertyBlock(block); return Hex(block.isEmpty && r.sharedMaterial != null ? r.sharedMaterial.color : block.GetColor("_Color")); })
                .GroupBy(c => c).Select(g => g.Key + " on " + g.Count() + " parts")));
            Console.WriteLine("sounds: " + string.Join(", ", v.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying)
                .Select(s => string.Format(Inv, "{0} volume {1:0.00} pitch {2:0.00}", s.clip != null ? s.clip.name : s.name, s.volume, s.pitch))));
            Console.WriteLine("dust: " + string.Join(", ", v.GetComponentsInChildren<ParticleSystem>()
                .Select(p => string.Format(Inv, "{0} {1} particles, rate {2:0.0}", p.name, p.particleCount, p.emission.rateOverTime.constant))));
        }

        private static string B(bool b) => b ? "true" : "false";

        private static string Hex(Color c) =>
            "#" + string.Concat(new[] { c.r, c.g, c.b }.Select(x => Mathf.RoundToInt(Mathf.Clamp01(x) * 255f).ToString("X2")));

        private static void Status()
        {
            var c = Me.GetDoodadController();
            Console.WriteLine(string.Format(Inv, "player at {0} heading {1:0}°, stamina {2:0.0}/{3:0}, attached {4}, controlling {5}, encumbered {6}",
                V(Me.transform.position), Me.transform.eulerAngles.y, Me.GetStamina(), Me.m_maxStamina,
                B(Me.IsAttached()), c != null ? c.GetControlledComponent().name : "nothing", B(Me.IsEncumbered())));
        }

        private static void Creatures()
        {
            foreach (var c in Character.GetAllCharacters().Where(c => !c.IsPlayer()))
                Console.WriteLine(string.Format(Inv, "{0}{1}: health {2:0.#}/{3:0.#}, {4:0.0} m away", c.m_name, c.IsTamed() ? " (tamed)" : "",
                    c.GetHealth(), c.m_health, Vector3.Distance(c.transform.position, Me.transform.position)));
        }

        /// <summary>As a configuration manager does: "Section.Key value", sections may hold spaces.</summary>
        private static void Set(string text)
        {
            var entries = Chainloader.PluginInfos.Values.Where(i => i.Instance != null).SelectMany(i => i.Instance.Config).Select(kv => kv.Value);
            var entry = entries.FirstOrDefault(e => text == e.Definition.ToString() || text.StartsWith(e.Definition + " ", StringComparison.Ordinal));
            if (entry == null) { Console.WriteLine("no such setting: " + text); return; }
            string value = text.Substring(entry.Definition.ToString().Length).Trim();
            if (value != "") entry.SetSerializedValue(value);
            Console.WriteLine(entry.Definition + " = " + entry.GetSerializedValue());
        }

        private static void Water(string level)
        {
            if (_water != null) Object.DestroyImmediate(_water);
            _water = null;
            if (level != null && level != "off")
            {
                _water = new GameObject("_Water");
                _water.AddComponent<WaterVolume>().m_level = F(level);
            }
            Console.WriteLine("water " + (level ?? "off"));
        }

        /// <summary>A ward where the player stands, that the player has no access to.</summary>
        private static void Ward(bool on)
        {
            if (_ward != null) Object.DestroyImmediate(_ward);
            _ward = null;
            if (on)
            {
                _ward = new GameObject("guard_stone");
                _ward.transform.position = Me.transform.position;
                _ward.AddComponent<PrivateArea>().m_radius = 10f;
            }
            Console.WriteLine("ward " + (on ? "on, 10 m around " + V(Me.transform.position) : "off"));
        }

        /// <summary>The nearest vehicle laid on its side.</summary>
        private static void Flip()
        {
            var v = Vehicle();
            if (v == null) { Console.WriteLine("no vehicle near you"); return; }
            var body = v.GetComponent<Rigidbody>();
            var turned = Quaternion.Euler(0f, v.eulerAngles.y, 90f);
            body.linearVelocity = body.angularVelocity = Vector3.zero;
            body.rotation = turned;
            v.rotation = turned;
            Console.WriteLine("flipped " + v.name + ", up " + v.up.y.ToString("0.00", Inv));
        }

        /// <summary>Another peer's player on the seat of the nearest vehicle, as the vehicle's synced data would say.</summary>
        private static void Stranger(bool on)
        {
            if (_stranger != null) ZNetScene.instance.Destroy(_stranger);
            _stranger = null;
            var v = Vehicle();
            if (!on || v == null) { Console.WriteLine(on ? "no vehicle near you" : "stranger gone"); return; }
            var seat = v.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "seat") ?? v;
            long uid = ZDOMan.GetSessionID() == 7 ? 8 : 7;
            ZNetView.m_initZDO = ZDOMan.instance.CreateNewZDO(uid, seat.position, "Player");
            _stranger = new GameObject("Stranger") { layer = LayerMask.NameToLayer("character") };
            _stranger.AddComponent<ZNetView>();
            ZNetView.m_initZDO = null;
            _stranger.AddComponent<Rigidbody>().isKinematic = true;
            _stranger.AddComponent<Player>().m_name = "Stranger";
            var nview = v.GetComponent<ZNetView>();
            nview.GetZDO().Set(nview.GetPrefabName() + "_user", uid);
            Console.WriteLine("a stranger sits on " + v.name);
        }

        /// <summary>A creature 6 m ahead of the player: a monster, or a tamed animal.</summary>
        private static void Creature(bool tamed)
        {
            Vector3 at = Me.transform.position + Vector3.ProjectOnPlane(Me.transform.forward, Vector3.up).normalized * 6f;
            at.y = Ground(at);
            var go = new GameObject(tamed ? "Boar" : "Greyling") { layer = LayerMask.NameToLayer("character") };
            go.transform.position = at;
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            var body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 0.6f, 0f);
            body.height = 1.2f;
            body.radius = 0.5f;
            var c = go.AddComponent<Character>();
            c.m_name = go.name;
            c.m_health = 100f;
            c.m_tamed = tamed;
            c.m_faction = tamed ? Character.Faction.AnimalsVeg : Character.Faction.ForestMonsters;
            Console.WriteLine(go.name + (tamed ? " (tamed)" : "") + " at " + V(at) + ", health 100");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;

namespace CyleVel.Shared
{
    /// <summary>
    /// Settings the server decides. In a world of one's own the local values stand. A server with the mod sends its
    /// values to each client that joins and again on every change; a client takes them in place of its own, without
    /// writing them to its settings file, and gets its own back when it leaves. A client that hears nothing from the
    /// mod on its server within a short wait knows the server does not have it.
    /// </summary>
    internal sealed class ServerSettings : IDisposable
    {
        internal enum ServerMod { Local, Waiting, Synced, Missing }

        private const float Wait = 5f;
        private static readonly List<ServerSettings> Live = new List<ServerSettings>();
        private readonly string _rpc;
        private readonly ConfigFile _config;
        private readonly ManualLogSource _log;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly List<GameObject> _needing = new List<GameObject>();
        /// <summary>The client's own values, kept while the server's stand in for them.</summary>
        private Dictionary<ConfigEntryBase, string> _own;
        private ZRoutedRpc _routed;
        private float _joinedAt;
        private bool _applying;

        internal event Action ServerChanged;
        internal ServerMod Server { get; private set; } = ServerMod.Local;

        internal ServerSettings(string guid, ConfigFile config, ManualLogSource log)
        {
            _rpc = guid + ".ServerSettings";
            _config = config;
            _log = log;
            _config.SettingChanged += Changed;
            Live.Add(this);
        }

        internal ConfigEntry<T> Add<T>(ConfigEntry<T> entry)
        {
            _entries.Add(entry);
            return entry;
        }

        internal ConfigEntry<string> Bind(string section, string key, string defaultValue, string description) =>
            Add(_config.Bind(section, key, defaultValue, description));

        /// <summary>The piece is offered only while the server is not known to lack the mod.</summary>
        internal void NeedsServer(GameObject prefab)
        {
            if (!_needing.Contains(prefab)) _needing.Add(prefab);
            Offer();
        }

        internal void Update()
        {
            var net = ZNet.instance;
            if (ZRoutedRpc.instance != _routed) Listen(ZRoutedRpc.instance);
            bool client = net != null && !net.IsServer() && net.IsConnected();
            if (!client)
            {
                if (Server != ServerMod.Local) Leave();
                return;
            }
            if (Server == ServerMod.Local) { _joinedAt = Time.unscaledTime; Set(ServerMod.Waiting); }
            else if (Server == ServerMod.Waiting && Time.unscaledTime - _joinedAt > Wait)
            {
                _log.LogWarning("The server does not have this mod: its synced settings are not in force");
                Set(ServerMod.Missing);
            }
        }

        public void Dispose()
        {
            _config.SettingChanged -= Changed;
            Live.Remove(this);
            Listen(null);
            Restore();
        }

        private void Listen(ZRoutedRpc routed)
        {
            if (_routed != null) { _routed.Unregister(_rpc); _routed.NewPeer -= SendTo; }
            _routed = routed;
            if (_routed == null) return;
            _routed.Register(_rpc, Received);
            _routed.NewPeer += SendTo;
        }

        private bool Serving => ZNet.instance != null && ZNet.instance.IsServer() && _routed != null;

        private void SendTo(long peer)
        {
            if (!Serving) return;
            var values = _entries.Select(e => new[] { e.Definition.Section, e.Definition.Key, e.GetSerializedValue() }).ToList();
            _routed.InvokeRoutedRPC(peer, _rpc, JsonConvert.SerializeObject(values));
        }

        private void Changed(object sender, SettingChangedEventArgs e)
        {
            if (!_applying && _entries.Contains(e.ChangedSetting)) SendTo(ZRoutedRpc.Everybody);
        }

        private void Received(long sender, string data)
        {
            if (ZNet.instance == null || ZNet.instance.IsServer()) return;
            if (_own == null) _own = _entries.ToDictionary(e => e, e => e.GetSerializedValue());
            var values = new Dictionary<ConfigEntryBase, string>();
            foreach (var v in JsonConvert.DeserializeObject<List<string[]>>(data))
            {
                var entry = _entries.FirstOrDefault(e => e.Definition.Section == v[0] && e.Definition.Key == v[1]);
                if (entry != null) values[entry] = v[2];
            }
            Apply(values);
            Set(ServerMod.Synced);
        }

        private void Leave()
        {
            Restore();
            Set(ServerMod.Local);
        }

        private void Restore()
        {
            if (_own == null) return;
            Apply(_own);
            _own = null;
        }

        /// <summary>Sets the values as they come, each raising its SettingChanged, without writing the file.</summary>
        private void Apply(Dictionary<ConfigEntryBase, string> values)
        {
            bool save = _config.SaveOnConfigSet;
            _config.SaveOnConfigSet = false;
            _applying = true;
            try { foreach (var kv in values) kv.Key.SetSerializedValue(kv.Value); }
            finally { _applying = false; _config.SaveOnConfigSet = save; }
        }

        private void Set(ServerMod state)
        {
            if (state == Server) return;
            Server = state;
            Offer();
            ServerChanged?.Invoke();
        }

        /// <summary>While the server's values stand in, the file is written with the client's own.</summary>
        [HarmonyPatch(typeof(ConfigFile), nameof(ConfigFile.Save))]
        private static class ConfigFile_Save
        {
            private static void Prefix(ConfigFile __instance, out Dictionary<ConfigEntryBase, string> __state)
            {
                var synced = Live.FirstOrDefault(x => x._config == __instance && x._own != null);
                __state = synced?._entries.ToDictionary(e => e, e => e.GetSerializedValue());
                synced?.Apply(synced._own);
            }

            private static void Postfix(ConfigFile __instance, Dictionary<ConfigEntryBase, string> __state)
            {
                if (__state != null) Live.First(x => x._config == __instance).Apply(__state);
            }
        }

        private void Offer()
        {
            foreach (var prefab in _needing)
            {
                var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece != null) piece.m_enabled = Server != ServerMod.Missing;
            }
        }
    }
}

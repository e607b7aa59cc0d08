// Stand-in for the game's network: this process is the server of its own world, or a client that joined a server on
// a loopback port. The two ends carry routed calls (ZRoutedRpc) as length-prefixed frames over TCP. No world data
// crosses: each end keeps its own world.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public partial class ZNet
{
    private sealed class Peer
    {
        public TcpClient Client;
        public long Uid;
        public readonly List<byte> Buffer = new List<byte>();
    }

    private TcpListener _listener;
    private readonly List<Peer> _peers = new List<Peer>();
    private bool _client;

    public bool IsServer() => !_client;
    /// <summary>A client is connected while its server is there; a server always is.</summary>
    public bool IsConnected() => !_client || _peers.Any(p => p.Client.Connected);

    public void StartServer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        ZRoutedRpc.instance = new ZRoutedRpc(this);
    }

    public void Connect(string host, int port)
    {
        _client = true;
        ZRoutedRpc.instance = new ZRoutedRpc(this);
        var client = new TcpClient();
        client.Connect(host, port);
        _peers.Add(new Peer { Client = client });
        Write(_peers[0], "PeerInfo", "");
    }

    public void Disconnect()
    {
        foreach (var p in _peers) p.Client.Close();
        _peers.Clear();
        _listener?.Stop();
        _listener = null;
    }

    internal void Send(long target, string method, string arg)
    {
        // Each call is written straight to the matching peers, so a client's call to everybody
        // reaches only its server. Unlike the game's routed calls, this stub never runs a call on
        // the sending process itself, even when the target is everybody or this process's own id.
        // A server here also never passes a client's call on to its other clients.
        foreach (var p in _peers.ToArray())
            if (target == ZRoutedRpc.Everybody || p.Uid == target) Write(p, method, arg);
    }

    private void Write(Peer p, string method, string arg)
    {
        var body = new MemoryStream();
        using (var w = new BinaryWriter(body, Encoding.UTF8, true)) { w.Write(method); w.Write(GetUID()); w.Write(arg); }
        var frame = new List<byte>(System.BitConverter.GetBytes((int)body.Length));
        frame.AddRange(body.ToArray());
        try { p.Client.GetStream().Write(frame.ToArray(), 0, frame.Count); }
        catch (IOException) { Drop(p); }
        catch (SocketException) { Drop(p); }
    }

    private void Drop(Peer p)
    {
        p.Client.Close();
        _peers.Remove(p);
    }

    /// <summary>Takes in new peers and hands each complete frame to the routed calls.</summary>
    private void Update()
    {
        while (_listener != null && _listener.Pending()) _peers.Add(new Peer { Client = _listener.AcceptTcpClient() });
        foreach (var p in _peers.ToArray())
        {
            try
            {
                var stream = p.Client.GetStream();
                while (p.Client.Available > 0)
                {
                    var chunk = new byte[p.Client.Available];
                    p.Buffer.AddRange(chunk.Take(stream.Read(chunk, 0, chunk.Length)));
                }
                if (p.Client.Client.Poll(0, SelectMode.SelectRead) && p.Client.Available == 0) { Drop(p); continue; }
            }
            catch (System.Exception) { Drop(p); continue; }
            while (p.Buffer.Count >= 4 && p.Buffer.Count >= 4 + System.BitConverter.ToInt32(p.Buffer.ToArray(), 0))
            {
                int length = System.BitConverter.ToInt32(p.Buffer.ToArray(), 0);
                var r = new BinaryReader(new MemoryStream(p.Buffer.Skip(4).Take(length).ToArray()), Encoding.UTF8);
                p.Buffer.RemoveRange(0, 4 + length);
                string method = r.ReadString();
                long sender = r.ReadInt64();
                string arg = r.ReadString();
                if (method == "PeerInfo")
                {
                    bool first = p.Uid == 0;
                    p.Uid = sender;
                    if (!_client && first) { Write(p, "PeerInfo", ""); ZRoutedRpc.instance?.PeerJoined(sender); }
                }
                else ZRoutedRpc.instance?.Receive(sender, method, arg);
            }
        }
    }

    private void OnDestroy() => Disconnect();
}

// Stand-in for the game's routed calls: a call by name with one text argument, sent to one peer or to everybody,
// and the news that a peer joined.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly ZNet _net;
    private readonly Dictionary<string, Action<long, string>> _handlers = new Dictionary<string, Action<long, string>>();
    public event Action<long> NewPeer;

    public ZRoutedRpc(ZNet net) { _net = net; }
    public void Register(string name, Action<long, string> handler) => _handlers[name] = handler;
    public void Unregister(string name) => _handlers.Remove(name);
    public void InvokeRoutedRPC(long target, string name, string arg) => _net.Send(target, name, arg);
    internal void PeerJoined(long uid) => NewPeer?.Invoke(uid);
    internal void Receive(long sender, string name, string arg)
    {
        if (_handlers.TryGetValue(name, out var handler)) handler(sender, arg);
    }
}

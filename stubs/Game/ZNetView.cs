// Stand-in for the game's ZNetView (an object's link to its ZDO and its remote calls) and ZSyncTransform.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    /// <summary>Set while making copies that must not join the world (no ZDO, not valid).</summary>
    public static bool m_forceDisableInit;
    /// <summary>Set around Instantiate to make an object on a ZDO already saved.</summary>
    public static ZDO m_initZDO;

    private ZDO m_zdo;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    private void Awake()
    {
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
            transform.SetPositionAndRotation(m_zdo.GetPosition(), m_zdo.GetRotation());
        }
        else
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, GetPrefabName());
            m_zdo.SetRotation(transform.rotation);
        }
        if (ZNetScene.instance != null) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    /// <summary>The owner keeps the ZDO where the object is.</summary>
    private void LateUpdate()
    {
        if (m_zdo == null || !m_zdo.IsValid() || !m_zdo.IsOwner()) return;
        m_zdo.SetPosition(transform.position);
        m_zdo.SetRotation(transform.rotation);
    }

    /// <summary>The ZDO stays saved: only ZNetScene.Destroy deletes it.</summary>
    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(m_zdo);
    }

    public string GetPrefabName()
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void ResetZDO() => m_zdo = null;
    public void Destroy() => ZNetScene.instance.Destroy(gameObject);

    public void Register(string name, Action<long> f) => m_functions[name] = (s, a) => f(s);
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (s, a) => f(s, Arg<T>(a, 0));
    public void Register<T, U>(string name, Action<long, T, U> f) =>
        m_functions[name] = (s, a) => f(s, Arg<T>(a, 0), Arg<U>(a, 1));
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) =>
        m_functions[name] = (s, a) => f(s, Arg<T>(a, 0), Arg<U>(a, 1), Arg<V>(a, 2));
    public void Unregister(string name) => m_functions.Remove(name);

    /// <summary>Calls the owner's handler.</summary>
    public void InvokeRPC(string method, params object[] parameters) =>
        InvokeRPC(m_zdo != null ? m_zdo.GetOwner() : 0L, method, parameters);

    /// <summary>Calls the target's handler, with this process as the sender. In one process the
    /// target's copy of this object is this one.</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_zdo == null)
        {
            Debug.LogWarning("Missing ZDO in " + gameObject.name + " calling " + method);
            return;
        }
        if (m_functions.TryGetValue(method, out var f)) f(ZDOMan.GetSessionID(), parameters ?? new object[0]);
    }

    private static T Arg<T>(object[] a, int i) =>
        a[i] is T t ? t : (T)Convert.ChangeType(a[i], typeof(T), CultureInfo.InvariantCulture);
}

public class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true;
    public bool m_syncRotation = true;
    public bool m_syncBodyVelocity;
}

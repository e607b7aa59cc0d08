// Stand-in for the game's saved world data: ZDOID, ZDO (an object's saved values) and ZDOMan (every ZDO of the world).
using System;
using System.Collections.Generic;
using UnityEngine;

public readonly struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID { get; }
    public uint ID { get; }
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID o && Equals(o);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>An object's saved data: its prefab, place, owner and named values. It outlives the object.</summary>
public class ZDO
{
    public ZDOID m_uid;
    private string m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    internal bool m_valid = true;
    /// <summary>Counts every change of a value, place or owner.</summary>
    public uint DataRevision { get; private set; }

    public ZDO(ZDOID uid, string prefab, Vector3 position, long owner)
    {
        m_uid = uid; m_prefab = prefab; m_position = position; m_owner = owner;
    }

    public bool IsValid() => m_valid;
    public string GetPrefab() => m_prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) { if (pos != m_position) { m_position = pos; DataRevision++; } }
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) { if (rot != m_rotation) { m_rotation = rot; DataRevision++; } }
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) { if (uid != m_owner) { m_owner = uid; DataRevision++; } }
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    /// <summary>The names of the values set, for whoever copies a ZDO.</summary>
    public IEnumerable<KeyValuePair<string, object>> Values => m_values;

    private void Put(string name, object value) { m_values[name] = value; DataRevision++; }
    private T Get<T>(string name, T def) => m_values.TryGetValue(name, out var v) && v is T t ? t : def;

    public void Set(string name, long value) => Put(name, value);
    public void Set(string name, int value) => Put(name, value);
    public void Set(string name, float value) => Put(name, value);
    public void Set(string name, string value) => Put(name, value);
    public void Set(string name, bool value) => Put(name, value);
    public void Set(string name, Vector3 value) => Put(name, value);
    public void Set(string name, Quaternion value) => Put(name, value);
    public long GetLong(string name, long defaultValue = 0L) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public override string ToString() => m_prefab + " " + m_uid;
}

/// <summary>The world's ZDOs, kept while their objects come and go. ZNet.Awake starts a fresh one per world.</summary>
public class ZDOMan
{
    public static ZDOMan instance;
    private static readonly long s_sessionID = new System.Random().NextInt64(1, long.MaxValue);
    private uint m_nextUid = 1;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    /// <summary>This process's id: the owner id of what it owns and the sender of its calls.</summary>
    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, string prefab) => CreateNewZDO(s_sessionID, position, prefab);

    /// <summary>A ZDO made and owned by the given peer (this process's own when it is GetSessionID()).</summary>
    public ZDO CreateNewZDO(long userID, Vector3 position, string prefab)
    {
        var zdo = new ZDO(new ZDOID(userID, m_nextUid++), prefab, position, userID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        zdo.m_valid = false;
        m_objectsByID.Remove(zdo.m_uid);
    }

    public void GetAllZDOsWithPrefab(string prefab, List<ZDO> zdos)
    {
        foreach (var zdo in m_objectsByID.Values)
            if (zdo.GetPrefab() == prefab) zdos.Add(zdo);
    }
}

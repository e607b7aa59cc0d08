// Stand-in for the game's ZNetScene: the prefabs objects are made from, and the live object of each ZDO.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    /// <summary>m_prefabs by name, made by Awake; whoever adds a prefab later adds it here too.</summary>
    public readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs)
            if (prefab != null) m_namedPrefabs[prefab.name] = prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) =>
        name != null && m_namedPrefabs.TryGetValue(name, out var prefab) && prefab != null ? prefab : null;

    public void AddInstance(ZDO zdo, ZNetView nview) => m_instances[zdo] = nview;
    public void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);
    public ZNetView FindInstance(ZDO zdo) => m_instances.TryGetValue(zdo, out var view) && view != null ? view : null;
    /// <summary>Every live object with a ZDO.</summary>

    /// <summary>Removes an object from the world on purpose: its ZDO goes too.</summary>
    public void Destroy(GameObject go)
    {
        var nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null)
        {
            var zdo = nview.GetZDO();
            nview.ResetZDO();
            m_instances.Remove(zdo);
            ZDOMan.instance?.DestroyZDO(zdo);
        }
        Object.Destroy(go);
    }
}

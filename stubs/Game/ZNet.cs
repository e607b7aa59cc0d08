// Stand-in for the game's ZNet: this process's id and the world's characters. The network part is in ZNet.Network.cs.
using System.Collections.Generic;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan(); // a fresh world
    }

    public long GetUID() => ZDOMan.GetSessionID();

    /// <summary>The ZDOs of the live characters, each at the character's current place.</summary>
    public List<ZDO> GetAllCharacterZDOS()
    {
        var list = new List<ZDO>();
        foreach (var c in Character.GetAllCharacters())
        {
            var nview = c.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) continue;
            if (nview.IsOwner()) nview.GetZDO().SetPosition(c.transform.position);
            list.Add(nview.GetZDO());
        }
        return list;
    }
}

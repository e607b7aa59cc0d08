// Stand-in for the game's building pieces: Piece, PieceTable (what a tool builds), CraftingStation, WearNTear.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    [Flags]
    public enum UsageTagFlags { None = 0, WorkbenchItem = 1, Furniture = 2, Decoration = 4 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public UsageTagFlags m_usage;
    /// <summary>Offered by the building tool.</summary>
    public bool m_enabled = true;
    public bool m_canBeRemoved = true;
    public bool m_waterPiece;
    public bool m_groundOnly;
    public bool m_noInWater;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanBeRemoved() => m_canBeRemoved;
}

public class PieceTable : ScriptableObject
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class WearNTear : MonoBehaviour
{
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public bool m_supports = true;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
}

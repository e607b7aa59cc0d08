// Stand-in for the game's creatures: Character, Humanoid, HitData (a blow) and BaseAI.IsEnemy.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    /// <summary>Full health; what is left is GetHealth().</summary>
    public float m_health = 10f;
    public bool m_tamed;
    /// <summary>The last blow taken, for whoever looks.</summary>
    public HitData m_lastHit;
    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    private float m_damageTaken;

    public static List<Character> GetAllCharacters() => s_characters;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public Faction GetFaction() => m_faction;
    public float GetHealth() => Mathf.Max(0f, m_health - m_damageTaken);
    public bool IsDead() => GetHealth() <= 0f;
    public virtual bool IsEncumbered() => false;
    public bool InInterior() => transform.position.y > 3000f;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    public Vector3 GetCenterPoint()
    {
        var c = GetComponentInChildren<Collider>();
        return c != null ? c.bounds.center : transform.position + Vector3.up;
    }

    /// <summary>
    /// This stub applies the blow at once on this object. The game's Character.Damage sends it
    /// through the object's network view to its owner.
    /// </summary>
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        m_lastHit = hit;
        m_damageTaken += hit.GetTotalDamage();
    }
}

public class Humanoid : Character
{
}

public class HitData
{
    /// <summary>
    /// This stub holds only blunt damage. The game's DamageTypes has many kinds, such as slash,
    /// pierce and fire, and GetTotalDamage adds them all.
    /// </summary>
    public struct DamageTypes
    {
        public float m_blunt;
        public float GetTotalDamage() => m_blunt;
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public ZDOID m_attacker = ZDOID.None;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public class BaseAI : MonoBehaviour
{
    /// <summary>Players and monsters are enemies; the tamed side with the players; monsters leave each other alone.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        Character.Faction fa = a.GetFaction(), fb = b.GetFaction();
        if (a.IsTamed() || b.IsTamed())
            return !(a.IsTamed() && b.IsTamed()) && !(a.IsTamed() && fb == Character.Faction.Players)
                && !(b.IsTamed() && fa == Character.Faction.Players);
        if (fa == fb) return false;
        return fa == Character.Faction.Players || fb == Character.Faction.Players
            || fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg;
    }
}

// Stand-in for the game's PrivateArea: a ward, inside which only permitted players may use things.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    /// <summary>Whether the local player is on the ward's list.</summary>
    public bool m_permitted;

    private void Awake() => s_allAreas.Add(this);
    private void OnDestroy() => s_allAreas.Remove(this);

    public bool IsEnabled() => isActiveAndEnabled;

    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 d = point - transform.position;
        return new Vector2(d.x, d.z).magnitude < m_radius + radius;
    }

    /// <summary>False, and the player told so when flash is set, inside an active ward the local player is not permitted in.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (var area in s_allAreas)
        {
            if (area == null || !area.IsEnabled() || area.m_permitted || !area.IsInside(point, radius)) continue;
            if (flash && Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$piece_noaccess");
            return false;
        }
        return true;
    }
}

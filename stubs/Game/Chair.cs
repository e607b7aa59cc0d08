// Stand-in for the game's Chair (a seat a player sits on with use) and ZSyncAnimation (the animator's shared bools).
using UnityEngine;

public class Chair : MonoBehaviour, Interactable
{
    public float m_useDistance = 2f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public bool m_inShip;

    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        var player = human as Player;
        if (hold || player == null || player.IsEncumbered()) return false;
        Transform point = m_attachPoint != null ? m_attachPoint : transform;
        if (Vector3.Distance(player.transform.position, point.position) > m_useDistance) return false;
        player.AttachStart(point, null, false, false, m_inShip, m_attachAnimation, m_detachOffset);
        return false;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class ZSyncAnimation : MonoBehaviour
{
    private Animator m_animator;

    /// <summary>
    /// This stub sets only the local animator; the game's ZSyncAnimation also keeps the bool in the
    /// object's synced data for other peers.
    /// </summary>
    public void SetBool(string name, bool value)
    {
        if (m_animator == null) m_animator = GetComponentInChildren<Animator>(true);
        if (m_animator != null && !string.IsNullOrEmpty(name)) m_animator.SetBool(name, value);
    }
}

// Stand-in for the game's Player: the local player's stamina, messages, seat (attach) and vehicle control (doodad).
using System.Collections.Generic;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxStamina = 50f;
    public float m_stamina = 50f;
    /// <summary>Stamina back per second, once m_staminaRegenDelay has passed since the last use.</summary>
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_walkSpeed = 5f;
    public float m_runSpeed = 7f;
    /// <summary>Carrying too much: set by the host.</summary>
    public bool m_encumbered;

    private float m_staminaRegenTimer;
    private bool m_attached;
    private Transform m_attachPoint;
    private Vector3 m_detachOffset;
    private string m_attachAnimation = "";
    private IDoodadController m_doodadController;
    private Vector3 m_moveDir;
    private bool m_run;
    private bool m_block;

    public static List<Player> GetAllPlayers() => s_players;

    protected override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public void SetLocalPlayer() => m_localPlayer = this;
    public override bool IsPlayer() => true;
    public override bool IsEncumbered() => m_encumbered;

    /// <summary>The held input, as the host reads it from the keys: moveDir.z forward/back, moveDir.x right/left.</summary>
    public void SetControls(Vector3 moveDir, bool run, bool block)
    {
        m_moveDir = moveDir;
        m_run = run;
        m_block = block;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        // amount and icon are ignored in this stub, while the game shows them with the message.
        if (this == m_localPlayer) MessageHud.Show(type, msg);
    }

    public float GetStamina() => m_stamina;
    public bool HaveStamina(float amount = 0f) => m_stamina > amount;

    public void UseStamina(float v)
    {
        if (v <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    /// <summary>Only the owner's copy of a player moves it.</summary>
    protected virtual void Update()
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        float dt = Time.deltaTime;
        if (m_staminaRegenTimer > 0f) m_staminaRegenTimer -= dt;
        else m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);

        if (m_doodadController != null)
        {
            if (!m_doodadController.IsValid()) StopDoodadControl();
            else m_doodadController.ApplyControlls(m_moveDir, transform.forward, m_run, false, m_block);
        }
        if (m_attached) FollowAttach();
        else if (m_doodadController == null) Walk(dt);
    }

    protected virtual void LateUpdate()
    {
        if (m_attached) FollowAttach();
    }

    /// <summary>Walks (or runs) with the held keys, then stands on the ground below.</summary>
    private void Walk(float dt)
    {
        // A straight step along the held keys and a snap to the ground below; the game's Player
        // moves through its Character physics instead.
        Vector3 move = transform.rotation * Vector3.ClampMagnitude(new Vector3(m_moveDir.x, 0f, m_moveDir.z), 1f);
        Vector3 pos = transform.position + move * ((m_run ? m_runSpeed : m_walkSpeed) * dt);
        if (Physics.Raycast(pos + Vector3.up * 2f, Vector3.down, out RaycastHit ground, 50f,
                LayerMask.GetMask("terrain", "Default", "static_solid")))
            pos.y = ground.point.y;
        transform.position = pos;
    }

    private void FollowAttach()
    {
        if (m_attachPoint == null) { AttachStop(); return; }
        transform.SetPositionAndRotation(m_attachPoint.position, m_attachPoint.rotation);
    }

    public bool IsAttached() => m_attached;

    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos = null)
    {
        // Only the seat, its animation and the detach offset are kept in this stub; colliderRoot,
        // hideWeapons, isBed, onShip and cameraPos are ignored, though the game uses them.
        if (m_attached || attachPoint == null) return;
        m_attached = true;
        m_attachPoint = attachPoint;
        m_detachOffset = detachOffset;
        m_attachAnimation = attachAnimation;
        if (m_zanim != null) m_zanim.SetBool(attachAnimation, true);
        FollowAttach();
    }

    /// <summary>Off the seat: beside the attach point by the detach offset, standing upright.</summary>
    public void AttachStop()
    {
        if (!m_attached) return;
        if (m_attachPoint != null) transform.position = m_attachPoint.TransformPoint(m_detachOffset);
        transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        if (m_zanim != null) m_zanim.SetBool(m_attachAnimation, false);
        m_attached = false;
        m_attachPoint = null;
    }

    public void StartDoodadControl(IDoodadController controller) => m_doodadController = controller;
    public IDoodadController GetDoodadController() => m_doodadController;

    public void StopDoodadControl()
    {
        if (m_doodadController == null) return;
        var controller = m_doodadController;
        m_doodadController = null;
        if (controller.IsValid()) controller.OnUseStop(this);
    }

    /// <summary>Uses the Interactable on the object or above it, as pressing the use key on it does.</summary>
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        var target = go != null ? go.GetComponentInParent<Interactable>() : null;
        return target != null && target.Interact(this, hold, alt);
    }
}

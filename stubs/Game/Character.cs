// Stand-in for the game's Character: a creature with a net view, status effects (SEMan), walking
// and running over the ground, stamina hooks, and messages (shown only for the local player).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public static List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Transform m_eye;
    public ZNetView m_nview;
    public SEMan m_seman;

    public float m_health = 100f;
    public float m_speed = 4f;
    public float m_runSpeed = 7f;

    public Vector3 m_moveDir;
    public bool m_run;
    public bool m_running;
    public bool m_groundContact;
    public int m_groundRayMask;

    public virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        if (m_eye == null) { m_eye = transform.Find("EyePos") ?? transform; }
        m_groundRayMask = LayerMask.GetMask("terrain", "Default", "static_solid", "Default_small", "piece");
    }

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public virtual void Update()
    {
        float dt = Time.deltaTime;
        m_seman.Update(dt);
        UpdateMotion(dt);
    }

    // Moves along m_moveDir (running when CheckRun allows it) and keeps the feet on the ground.
    public virtual void UpdateMotion(float dt)
    {
        m_running = CheckRun(m_moveDir, dt);
        if (m_moveDir.sqrMagnitude > 0.0001f)
        {
            float speed = m_running ? m_runSpeed * GetRunSpeedFactor() : m_speed;
            // This stub moves the transform directly by speed times dt and then snaps it onto the
            // ground, while the game's Character moves through its Rigidbody.
            transform.position += m_moveDir.normalized * speed * dt;
        }
        SnapToGround();
    }

    public void SnapToGround()
    {
        Vector3 p = transform.position;
        if (Physics.Raycast(p + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 100f, m_groundRayMask, QueryTriggerInteraction.Ignore))
        {
            transform.position = new Vector3(p.x, hit.point.y, p.z);
            m_groundContact = true;
        }
        else if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(p, out float height))
        {
            transform.position = new Vector3(p.x, height, p.z);
            m_groundContact = true;
        }
        else
        {
            m_groundContact = false;
        }
    }

    public bool IsOnGround() => m_groundContact;
    public bool IsRunning() => m_running;

    public virtual bool CheckRun(Vector3 moveDir, float dt) => m_run && moveDir.magnitude > 0.1f;
    public virtual float GetRunSpeedFactor() => 1f;

    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }

    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public bool IsPlayer() => this is Player;

    // The game's extra flag (last argument) is accepted; the stand-in shows every message.
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool alwaysShow = false) { }
}

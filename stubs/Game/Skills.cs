// Stand-in for the game's Skills: the player's skill levels (0..100), raised a little each use.
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7,
        Bows = 8, ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13,
        Crossbows = 14, Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105,
        Farming = 106, Crafting = 107, Ride = 110, All = 999
    }

    public partial class Skill
    {
        public SkillType m_type;
        public float m_level;
        public float m_accumulator;

        // The use needed for the next level grows with the level.
        public float GetNextLevelRequirement() => Mathf.Pow(m_level + 1f, 1.5f) * 0.5f + 0.5f;
    }

    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out Skill skill))
        {
            skill = new Skill { m_type = type };
            m_skillData[type] = skill;
        }
        return skill;
    }

    public void RaiseSkill(SkillType type, float factor = 1f)
    {
        if (type == SkillType.None || factor <= 0f) return;
        Skill skill = GetSkill(type);
        if (skill.m_level >= 100f) return;
        skill.m_accumulator += factor;
        while (skill.m_level < 100f && skill.m_accumulator >= skill.GetNextLevelRequirement())
        {
            skill.m_accumulator -= skill.GetNextLevelRequirement();
            skill.m_level += 1f;
            if (m_player != null)
            {
                m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skillup $skill_" + type.ToString().ToLowerInvariant() + ": " + (int)skill.m_level);
            }
        }
    }

    public float GetSkillLevel(SkillType type) => m_skillData.TryGetValue(type, out Skill skill) ? skill.m_level : 0f;
    public float GetSkillFactor(SkillType type) => Mathf.Clamp01(GetSkillLevel(type) / 100f);
}

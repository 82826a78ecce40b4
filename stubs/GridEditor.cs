// Stand-in for the game's item, weapon and proficiency tables (namespace GridEditor), which can't
// be had here: plain entries and databases that hold what the host puts in them.
using System.Collections.Generic;
using UnityEngine;

namespace GridEditor
{
    public class FTK_itembase
    {
        public enum ID
        {
            WEAPON,
            MED_ROLE_ENFORCEMENT,
        }

        public enum ObjectSlot
        {
            RightHand,
        }

        public ObjectSlot m_ObjectSlot;
    }

    public class FTK_weaponStats2 : FTK_itembase
    {
        public enum DamageType
        {
            NONE,
            PHYSICAL,
            MAGIC,
        }

        public enum SkillType
        {
            Strength,
        }

        public DamageType _dmgtype;
        public int _slots;
        public SkillType _skilltest;
        public bool m_NoFocus;
    }

    public class FTK_weaponStats2DB
    {
        private static readonly FTK_weaponStats2DB db = new FTK_weaponStats2DB();
        public Dictionary<FTK_itembase.ID, FTK_weaponStats2> m_Entries =
            new Dictionary<FTK_itembase.ID, FTK_weaponStats2>();

        public static FTK_weaponStats2DB GetDB()
        {
            return db;
        }

        public FTK_weaponStats2 GetEntry(FTK_itembase.ID id)
        {
            return m_Entries[id];
        }
    }

    public class FTK_proficiencyTable
    {
        public enum ID
        {
            ATTACK,
        }

        public bool m_TargetFriendly, m_Harmless, m_IgnoresArmor, m_FullSlots;
        public FTK_weaponStats2.DamageType m_DmgTypeOverride;
        public float m_DmgMultiplier = 1F;
        public CharacterDummy.TargetType m_Target;
        public GameObject m_ProficiencyPrefab;
        public int m_SlotOverride;
        public float m_PerSlotSkillRoll;
        public float m_ChanceToAffect;
    }

    public static class FTK_proficiencyTableDB
    {
        public static Dictionary<FTK_proficiencyTable.ID, FTK_proficiencyTable> m_Entries =
            new Dictionary<FTK_proficiencyTable.ID, FTK_proficiencyTable>();

        public static FTK_proficiencyTable Get(FTK_proficiencyTable.ID id)
        {
            return m_Entries[id];
        }
    }
}

// Stand-in for the game's own types, which can't be had here: plain holders with the members the
// plug-in calls, fields that the host sets, and methods that return or change what they hold.
// None of the game's combat rules are here. The three methods the plug-in hooks do only the
// game's visible part: they show or hide the info panel and change the current enemy.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GridEditor;
using UnityEngine;
using UnityEngine.UI;

public class uiBattleStanceButtons : MonoBehaviour
{
    public CharacterOverworld CombatCow;
    public bool m_Initialized;
    public bool m_Hidden;
    public Image m_InfoPanel;
    public FTK_proficiencyTable.ID m_SelectedProf = (FTK_proficiencyTable.ID)(-1);

    public FTK_proficiencyTable.ID GetCurrentSelectedProf()
    {
        return m_SelectedProf;
    }

    // Never inlined, so Harmony's postfixes run wherever these are called.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayBattleActionInfo(uiBattleButton button, bool show)
    {
        m_InfoPanel.gameObject.SetActive(show);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectEnemyDummy(EnemyDummy enemy)
    {
        EncounterSession.Instance.m_CurrentEnemy = enemy;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BattleButtonsOff()
    {
        m_InfoPanel.gameObject.SetActive(false);
    }
}

public class uiBattleButton : MonoBehaviour
{
    public enum BattleButtonType
    {
        NormalButton,
        ProficiencyButtons,
        FleeButton,
    }

    public BattleButtonType m_ButtonType;
    public bool m_CanUse = true;
}

public class EncounterSession
{
    public static EncounterSession Instance;
    public List<CharacterDummy> m_PlayerMembers = new List<CharacterDummy>();
    public List<EnemyDummy> m_EnemyMembers = new List<EnemyDummy>();
    public EnemyDummy m_CurrentEnemy;

    public EnemyDummy GetCurrentEnemy()
    {
        return m_CurrentEnemy;
    }

    // Every other enemy, live or dead, whatever the target type.
    public List<CharacterDummy> GetAoeTargets(CharacterDummy target, CharacterDummy.TargetType type,
        CharacterDummy excluded)
    {
        var others = new List<CharacterDummy>();
        foreach (var enemy in m_EnemyMembers)
            if (enemy != target && enemy != excluded)
                others.Add(enemy);
        return others;
    }

    public List<CharacterDummy> GetOtherCombatPlayerMembers(CharacterDummy member)
    {
        return m_PlayerMembers.FindAll(other => other != member);
    }

    public List<EnemyDummy> GetOtherCombatEnemyMembers(CharacterDummy member)
    {
        return m_EnemyMembers.FindAll(other => other != member);
    }
}

public class CharacterOverworld
{
    public CharacterDummy m_CurrentDummy;
    public FTK_itembase.ID m_WeaponID;
    public CharacterStats m_CharacterStats = new CharacterStats();
}

public class CharacterSkills
{
    public bool m_CalledShot, m_Justice, m_BlackHole;
}

public class CharacterStats
{
    public int SpentFocus;
    public float ChanceToCrit;
    public int m_WeaponMaxDamage;
    public Dictionary<FTK_weaponStats2.SkillType, float> m_Skills =
        new Dictionary<FTK_weaponStats2.SkillType, float>();
    public CharacterSkills m_CharacterSkills = new CharacterSkills();

    public float GetSkillValue(FTK_weaponStats2.SkillType skill, bool withBonus, float bonus)
    {
        return m_Skills[skill] + (withBonus ? bonus : 0F);
    }

    // This stand-in has no damage bonus against races.
    public int GetWeaponMaxDamage(int raceTypes)
    {
        return m_WeaponMaxDamage;
    }
}

public class CharacterEventListener
{
    public Weapon.WeaponType m_WeaponType;

    public Weapon.WeaponType GetBestWeaponType(FTK_proficiencyTable.ID proficiency)
    {
        return m_WeaponType;
    }
}

public class CharacterDummy
{
    public enum TargetType
    {
        SINGLE,
        AOE,
        SPLASH,
    }

    public enum SpecialAttack
    {
        None,
        Charged,
    }

    public SpecialAttack m_SpecialAttack;
    public CharacterEventListener m_EventListener = new CharacterEventListener();
    public bool Illuminated, Darkness, Shocked, Frozen, Petrified, Protected, Shielded, Reflecting;
    public bool m_CanEncourage;
    public bool m_CanUseAbility = true;

    public bool CanEncourage()
    {
        return m_CanEncourage;
    }

    public bool CanUseAbility()
    {
        return m_CanUseAbility;
    }
}

public class EnemyEntry
{
    public string m_DisplayName;
    public bool m_IsBoss, m_IsScourge;
    public int m_RaceTypes;

    public string GetEnemyDisplay()
    {
        return m_DisplayName;
    }
}

public class EnemyDummy : CharacterDummy
{
    public EnemyEntry m_EnemyCombat = new EnemyEntry();
    public int m_Health, m_Armor, m_Resist;
    public float m_EVDRating;
    public bool m_CanDodge = true;
    public bool m_Evasive, m_CanDistract;
    public List<ProficiencyBase.Category> m_Immunities = new List<ProficiencyBase.Category>();

    public int GetCurrentHealth()
    {
        return m_Health;
    }

    public int GetArmor()
    {
        return m_Armor;
    }

    public int GetResist()
    {
        return m_Resist;
    }

    public float GetEVDRating()
    {
        return m_EVDRating;
    }

    public bool CanDodge()
    {
        return m_CanDodge;
    }

    public bool IsEvasive()
    {
        return m_Evasive;
    }

    public bool CanDistract()
    {
        return m_CanDistract;
    }
}

public static class Weapon
{
    public enum WeaponType
    {
        ARCHERY,
        Boomerang,
        DAGGERS,
        SWORDS,
        AXE,
        SHIVS,
    }
}

public class GameFlow
{
    public static GameFlow Instance;
    public float m_CritDmgPercent;
    public float m_FrozenDmgPercent;
}

public class ProficiencyBase
{
    public enum Category
    {
        NONE,
        ReadOnly,
        Poison,
    }

    public Category m_Category;

    public bool IsImmune(EnemyDummy enemy)
    {
        return enemy.m_Immunities.Contains(m_Category);
    }
}

public class ProficiencyManager
{
    public static ProficiencyManager Instance;
    public Dictionary<FTK_proficiencyTable.ID, ProficiencyBase> m_Proficiencies =
        new Dictionary<FTK_proficiencyTable.ID, ProficiencyBase>();

    public ProficiencyBase Get(FTK_proficiencyTable.ID id)
    {
        ProficiencyBase proficiency;
        m_Proficiencies.TryGetValue(id, out proficiency);
        return proficiency;
    }
}

public class HauntEntry
{
    public float m_AbilityChance;
}

public class Haunt
{
    public bool m_CooledDown;
    public HauntEntry m_Entry = new HauntEntry();

    public bool IsScourgeCooledDown()
    {
        return m_CooledDown;
    }

    public HauntEntry GetHauntDBEntry()
    {
        return m_Entry;
    }
}

public static class HauntManager
{
    public enum Scourge
    {
        Royal,
    }

    public static Dictionary<Scourge, Haunt> m_ActiveScourges = new Dictionary<Scourge, Haunt>();

    public static bool IsScourgeActive(Scourge scourge)
    {
        return m_ActiveScourges.ContainsKey(scourge);
    }

    public static Haunt GetHaunt(Scourge scourge)
    {
        return m_ActiveScourges[scourge];
    }
}

public class FTKHub
{
    public static FTKHub Instance;
    public Dictionary<FTK_itembase.ID, int> m_PartyItems = new Dictionary<FTK_itembase.ID, int>();

    public int GetTotalPartyItems(FTK_itembase.ID item)
    {
        int count;
        m_PartyItems.TryGetValue(item, out count);
        return count;
    }
}

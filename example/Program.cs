// The host's part, which the loader and the game do in a real install: it builds one battle in the
// game's stand-in, loads the plug-in as BepInEx does and plays through the hooked methods,
// running one frame after each step so that what the preview panel draws is printed.
using System;
using FtkDamagePreview;
using GridEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main builds the canvas, the battle buttons and the battle state before adding the plug-in, then
/// calls the hooked methods in a fixed order, with one Frame after each step except the last.
/// </summary>
internal static class Program
{
    /// <summary>
    /// This is the GameObject the plug-in is added to, and Frame sends its messages here, so it
    /// must be set before the first Frame call.
    /// </summary>
    private static GameObject host;

    private static void Main()
    {
        Screen.SetResolution(1920, 1080, false);
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var stance = Child(canvas, "StanceButtons").AddComponent<uiBattleStanceButtons>();
        var info = Child(stance.gameObject, "InfoPanel");
        ((RectTransform)info.transform).screenRect = new Rect(700F, 320F, 420F, 300F);
        stance.m_InfoPanel = info.AddComponent<Image>();
        info.SetActive(false);
        var normal = Child(stance.gameObject, "Attack").AddComponent<uiBattleButton>();
        var skill = Child(stance.gameObject, "Proficiency").AddComponent<uiBattleButton>();
        // Only this button is marked as a proficiency button, while the normal button keeps its
        // default type, so steps 1 and 2 show different actions.
        skill.m_ButtonType = uiBattleButton.BattleButtonType.ProficiencyButtons;

        // Every singleton and table entry is filled in before the plug-in is added at the end of
        // setup.
        GameFlow.Instance = new GameFlow { m_CritDmgPercent = 0.5F, m_FrozenDmgPercent = 0.75F };
        FTKHub.Instance = new FTKHub();
        FTK_weaponStats2DB.GetDB().m_Entries[FTK_itembase.ID.WEAPON] = new FTK_weaponStats2
        {
            _slots = 3,
            _dmgtype = FTK_weaponStats2.DamageType.PHYSICAL,
        };
        // The player's combat dummy is also added below as the first party member, so the same
        // object is both the attacker and a member of the party.
        var player = new CharacterOverworld { m_CurrentDummy = new CharacterDummy() };
        player.m_CharacterStats.m_Skills[FTK_weaponStats2.SkillType.Strength] = 0.72F;
        player.m_CharacterStats.m_WeaponMaxDamage = 14;
        player.m_CharacterStats.ChanceToCrit = 0.1F;
        stance.CombatCow = player;
        stance.m_Initialized = true;
        // There are three enemies, each with health, armor and evasion; the Bandit at index 0
        // starts as the current enemy, and step 3 switches to the Wolf at index 1.
        var session = EncounterSession.Instance = new EncounterSession();
        session.m_PlayerMembers.Add(player.m_CurrentDummy);
        session.m_PlayerMembers.Add(new CharacterDummy { m_CanEncourage = true });
        session.m_EnemyMembers.Add(Enemy("Bandit", 12, 1, 0.1F));
        session.m_EnemyMembers.Add(Enemy("Wolf", 8, 0, 0.3F));
        session.m_EnemyMembers.Add(Enemy("Troll", 25, 3, 0F));
        session.m_CurrentEnemy = session.m_EnemyMembers[0];
        // The ATTACK proficiency targets enemies as AOE with a 0.5 chance to affect, and its
        // ProficiencyBase is in the Poison category.
        FTK_proficiencyTableDB.m_Entries[FTK_proficiencyTable.ID.ATTACK] = new FTK_proficiencyTable
        {
            m_Target = CharacterDummy.TargetType.AOE,
            m_ChanceToAffect = 0.5F,
        };
        ProficiencyManager.Instance = new ProficiencyManager();
        ProficiencyManager.Instance.m_Proficiencies[FTK_proficiencyTable.ID.ATTACK] =
            new ProficiencyBase { m_Category = ProficiencyBase.Category.Poison };

        // As the loader does: the plug-in is added to a GameObject, which runs its Awake.
        host = new GameObject("BepInEx_Manager");
        // AddComponent runs the BaseUnityPlugin constructor, which reads the plug-in's BepInPlugin
        // attribute to name its logger.
        var plugin = host.AddComponent<Plugin>();

        Console.WriteLine("1. Show the normal attack");
        stance.DisplayBattleActionInfo(normal, true);
        Frame();
        Console.WriteLine("2. Select the proficiency and show its button");
        // The proficiency is selected before its button is shown, so step 2 shows this skill.
        stance.m_SelectedProf = FTK_proficiencyTable.ID.ATTACK;
        stance.DisplayBattleActionInfo(skill, true);
        Frame();
        Console.WriteLine("3. Pick the Wolf");
        stance.SelectEnemyDummy(session.m_EnemyMembers[1]);
        Frame();
        Console.WriteLine("4. Close the buttons");
        stance.BattleButtonsOff();
        Frame();
        Console.WriteLine("5. Destroy the plug-in");
        // Destroying the plug-in ends the run, and no Frame follows it.
        UnityEngine.Object.Destroy(plugin);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Parenting through the RectTransform places each UI piece under the given parent.
        child.AddComponent<RectTransform>().parent = parent.transform;
        return child;
    }

    private static EnemyDummy Enemy(string name, int health, int armor, float evasion)
    {
        var enemy = new EnemyDummy { m_Health = health, m_Armor = armor, m_EVDRating = evasion };
        // The display name is set on the enemy's combat component, not on the dummy itself.
        enemy.m_EnemyCombat.m_DisplayName = name;
        return enemy;
    }

    // One frame of the engine's player loop, as far as the plug-in takes part in it.
    private static void Frame()
    {
        // LateUpdate is sent before OnGUI, and Event.current is set to a Repaint event so that
        // OnGUI draws instead of handling input.
        host.SendMessage("LateUpdate");
        Event.current = new Event { type = EventType.Repaint };
        host.SendMessage("OnGUI");
    }
}

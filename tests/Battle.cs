/*
 * Builds one battle out of the stubbed game and engine, loads the plug-in onto a host object and
 * reads back what it draws. The constructor swaps the console first, then fills the game's static
 * singletons and tables, and adds the Plugin component last, since the stub's AddComponent runs
 * Awake at once. Frames are run by hand, LateUpdate then OnGUI, and the console lines that the
 * stub GUI.Label writes are cut down to label texts or kept with their places on the screen.
 * Dispose destroys the plug-in and gives the console back, so the next test starts without its
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FtkDamagePreview;
using GridEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plug-in, Harmony's patches, the game's singletons and the console are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FtkDamagePreview.Tests
{
    // One battle in the game's stand-in with the plug-in loaded as the host loads it. The player has
    // two slots at a 50% skill roll and 10 damage; the Ghoul (health 8, armour 2, resistance 1,
    // evasion 0.2) is the current enemy, beside the Imp (health 4, armour 1, evasion 0.5) and the
    // dead Husk.
    internal sealed class Battle : IDisposable
    {
        internal readonly uiBattleStanceButtons Stance;
        internal readonly uiBattleButton Normal, Skill, Flee;
        /// <summary>
        /// The placement theory moves this through screenRect, in stub pixels with y up; it starts
        /// at left 600 and bottom 400, 300 pixels square.
        /// </summary>
        internal readonly RectTransform Info;
        internal readonly CharacterOverworld Player = new CharacterOverworld { m_CurrentDummy = new CharacterDummy() };
        internal readonly EnemyDummy Ghoul, Imp, Husk;
        internal readonly FTK_weaponStats2 Weapon = new FTK_weaponStats2
            { _slots = 2, _dmgtype = FTK_weaponStats2.DamageType.PHYSICAL };
        internal readonly FTK_proficiencyTable Proficiency = new FTK_proficiencyTable();
        internal readonly EncounterSession Session = new EncounterSession();
        internal readonly Plugin Plugin;
        /// <summary>
        /// The Plugin's only object besides its Transform, so the messages RunFrame sends reach the
        /// plug-in alone.
        /// </summary>
        private readonly GameObject host = new GameObject("BepInEx_Manager");
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// The writer in place before the swap, kept so Dispose can restore it.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        internal Battle()
        {
            // Swapped before the plug-in loads, so its install message lands in Log.
            Console.SetOut(output);
            Screen.SetResolution(1920, 1080, false);
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            Stance = Child(canvas, "StanceButtons").AddComponent<uiBattleStanceButtons>();
            var info = Child(Stance.gameObject, "InfoPanel");
            Info = (RectTransform)info.transform;
            Info.screenRect = new Rect(600F, 400F, 300F, 300F);
            Stance.m_InfoPanel = info.AddComponent<Image>();
            Normal = Child(Stance.gameObject, "Attack").AddComponent<uiBattleButton>();
            Skill = Child(Stance.gameObject, "Proficiency").AddComponent<uiBattleButton>();
            Skill.m_ButtonType = uiBattleButton.BattleButtonType.ProficiencyButtons;
            Flee = Child(Stance.gameObject, "Flee").AddComponent<uiBattleButton>();
            Flee.m_ButtonType = uiBattleButton.BattleButtonType.FleeButton;
            Stance.m_Initialized = true;
            Stance.CombatCow = Player;
            Stance.m_SelectedProf = FTK_proficiencyTable.ID.ATTACK;

            GameFlow.Instance = new GameFlow { m_CritDmgPercent = 0.5F, m_FrozenDmgPercent = 0.5F };
            FTKHub.Instance = new FTKHub();
            ProficiencyManager.Instance = new ProficiencyManager();
            // The scourge table is static and would otherwise keep entries from an earlier test;
            // the two tables below are overwritten for the same reason.
            HauntManager.m_ActiveScourges.Clear();
            FTK_weaponStats2DB.GetDB().m_Entries[FTK_itembase.ID.WEAPON] = Weapon;
            FTK_proficiencyTableDB.m_Entries[FTK_proficiencyTable.ID.ATTACK] = Proficiency;
            Player.m_CharacterStats.m_Skills[FTK_weaponStats2.SkillType.Strength] = 0.49F;
            Player.m_CharacterStats.m_WeaponMaxDamage = 10;
            EncounterSession.Instance = Session;
            Session.m_PlayerMembers.Add(Player.m_CurrentDummy);
            // Enemies join m_EnemyMembers in this order, so the stub's area targets list the Imp
            // before the Husk, whose health 0 makes it the dead one.
            Ghoul = Enemy("Ghoul", 8, 2, 0.2F);
            Ghoul.m_Resist = 1;
            Imp = Enemy("Imp", 4, 1, 0.5F);
            Husk = Enemy("Husk", 0, 0, 0F);
            Session.m_CurrentEnemy = Ghoul;
            // Added last because the stub's AddComponent calls Awake at once, so whatever the
            // plug-in reads on load is already set.
            Plugin = host.AddComponent<Plugin>();
        }

        internal string Log
        {
            get { return output.ToString(); }
        }

        // One frame of the player loop: LateUpdate, then OnGUI under a Repaint event.
        internal void RunFrame()
        {
            host.SendMessage("LateUpdate");
            // A fresh Repaint event each frame, since the stub never sets Event.current itself.
            Event.current = new Event { type = EventType.Repaint };
            host.SendMessage("OnGUI");
        }

        // The texts that the panel draws in one frame.
        internal List<string> Frame()
        {
            return Labels(RunFrame);
        }

        internal List<string> Labels(Action draw)
        {
            var lines = Lines(draw);
            var texts = new List<string>();
            foreach (var line in lines)
                texts.Add(line.Substring(line.IndexOf(": ", StringComparison.Ordinal) + 2));
            return texts;
        }

        // The console lines of the labels drawn, with where each lands on the screen.
        internal List<string> Lines(Action draw)
        {
            // Only output written during draw counts here; Log still holds everything written
            // since construction.
            var start = output.GetStringBuilder().Length;
            draw();
            var lines = new List<string>();
            // Other console lines, such as warnings, are dropped, and TrimEnd strips a carriage
            // return left by a two-character newline.
            foreach (var line in output.ToString().Substring(start).Split('\n'))
                if (line.StartsWith("label at", StringComparison.Ordinal))
                    lines.Add(line.TrimEnd());
            return lines;
        }

        public void Dispose()
        {
            // The stub runs OnDestroy at once, so the plug-in's teardown is done before the
            // console is restored.
            UnityEngine.Object.Destroy(Plugin);
            Console.SetOut(console);
        }

        private EnemyDummy Enemy(string name, int health, int armor, float evasion)
        {
            var enemy = new EnemyDummy { m_Health = health, m_Armor = armor, m_EVDRating = evasion };
            enemy.m_EnemyCombat.m_DisplayName = name;
            Session.m_EnemyMembers.Add(enemy);
            return enemy;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.AddComponent<RectTransform>().parent = parent.transform;
            return child;
        }
    }
}

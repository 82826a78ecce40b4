/*
 * Runs as a BepInEx plugin that hooks three battle-panel methods with Harmony postfixes to track
 * which action's info is being shown. LateUpdate polls GamePreview.Read a few times a second while
 * the panel is visible, and OnGUI draws the stored targets through PreviewPanel. The static
 * instance links the static hook methods to this component's panel, button, targets and refresh
 * time. A hook that sets nextRefresh to zero makes the next LateUpdate read at once, and closing
 * or hiding the panel drops the targets so nothing stale is drawn.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace FtkDamagePreview
{
    [BepInPlugin(Id, "For The King Damage Preview", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private const string Id = "ftk.damagepreview";
        /// <summary>
        /// Harmony calls static methods, so they reach this component through this field; OnDestroy
        /// clears it.
        /// </summary>
        private static Plugin instance;
        private Harmony harmony;
        private readonly PreviewPanel previewPanel = new PreviewPanel();
        private uiBattleStanceButtons panel;
        private uiBattleButton button;
        private List<TargetPreview> targets;
        /// <summary>
        /// Real-time moment of the next read; zero forces a read on the next frame.
        /// </summary>
        private float nextRefresh;
        private bool loggedPreviewError;

        private void Awake()
        {
            instance = this;
            harmony = new Harmony(Id);
            // Postfixes only; the game's own selection and combat logic stay unchanged.
            harmony.Patch(AccessTools.Method(typeof(uiBattleStanceButtons),
                "DisplayBattleActionInfo"), null, new HarmonyMethod(typeof(Plugin), "OnAction"));
            harmony.Patch(AccessTools.Method(typeof(uiBattleStanceButtons),
                "SelectEnemyDummy"), null, new HarmonyMethod(typeof(Plugin), "OnTarget"));
            harmony.Patch(AccessTools.Method(typeof(uiBattleStanceButtons),
                "BattleButtonsOff"), null, new HarmonyMethod(typeof(Plugin), "OnClose"));
            Logger.LogInfo("Damage preview hooks installed.");
        }

        private void OnDestroy()
        {
            if (harmony != null)
                harmony.UnpatchSelf();
            instance = null;
        }

        /// <summary>
        /// Harmony passes the patched method's first and second arguments as __0 and __1; __1 false
        /// means that button's info is being hidden.
        /// </summary>
        private static void OnAction(uiBattleStanceButtons __instance, uiBattleButton __0, bool __1)
        {
            if (instance == null)
                return;
            if (!__1)
            {
                // Hiding another button's info leaves the tracked preview alone.
                if (instance.panel == __instance && instance.button == __0)
                    instance.Clear();
                return;
            }
            // Only normal attacks and proficiency buttons get a preview.
            if (__0 == null || (__0.m_ButtonType != uiBattleButton.BattleButtonType.NormalButton
                && __0.m_ButtonType != uiBattleButton.BattleButtonType.ProficiencyButtons))
            {
                instance.Clear();
                return;
            }
            instance.panel = __instance;
            instance.button = __0;
            // Zero makes LateUpdate read this action at once.
            instance.nextRefresh = 0F;
        }

        private static void OnTarget(uiBattleStanceButtons __instance)
        {
            if (instance != null && instance.panel == __instance)
                instance.nextRefresh = 0F;
        }

        private static void OnClose(uiBattleStanceButtons __instance)
        {
            if (instance != null && instance.panel == __instance)
                instance.Clear();
        }

        private void Clear()
        {
            panel = null;
            button = null;
            targets = null;
        }

        // The stance panel is responsible for its own battle info panel.
        private bool IsVisible()
        {
            // Every condition must hold on the tracked panel, button and info panel, or the
            // preview is dropped.
            return panel != null && panel.m_Initialized && !panel.m_Hidden
                && panel.isActiveAndEnabled && button != null && button.isActiveAndEnabled
                && button.m_CanUse && panel.m_InfoPanel != null
                && panel.m_InfoPanel.gameObject.activeInHierarchy;
        }

        private void LateUpdate()
        {
            if (!IsVisible())
            {
                targets = null;
                nextRefresh = 0F;
                return;
            }
            // Real time keeps the polling rate steady even when game time is scaled.
            var now = Time.realtimeSinceStartup;
            if (now < nextRefresh)
                return;
            // The game knows about target changes through several methods;
            // polling a few times per second is simpler than patching them all.
            nextRefresh = now + 0.25F;
            try
            {
                targets = GamePreview.Read(panel, button);
                loggedPreviewError = false;
            }
            catch (System.Exception e)
            {
                targets = null;
                // Log only once until a read succeeds again.
                if (!loggedPreviewError)
                    Logger.LogWarning("Couldn't read this attack's preview: " + e);
                loggedPreviewError = true;
            }
        }

        private void OnGUI()
        {
            // OnGUI runs for several event types per frame, and drawing only on Repaint avoids
            // drawing again for layout and input events.
            if (UnityEngine.Event.current.type != EventType.Repaint
                || targets == null || !IsVisible())
                return;
            // Draw over the action info panel.
            previewPanel.Draw(panel.m_InfoPanel.transform as RectTransform, targets);
        }
    }
}

/*
 * Harmony hooks that route game input, camera, bow, ragdoll and swimming calls to the wing flight,
 * visual and network code. Most hooks act only for Player.m_localPlayer and hand the decision to
 * WingFlightRuntime; they either rewrite the original method's arguments or result, or skip the
 * original entirely. The bow draw hook pairs a prefix and a postfix through __state, so a Begin
 * call is always matched by an End call after the original runs. Ragdoll hooks attach the wing
 * display first and then publish the owner's equipped wing onto it.
 */
using HarmonyLib;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;

namespace WingsOfTheForgottenGods.Patches
{
    [HarmonyPatch(typeof(VisEquipment), "SetShoulderEquipped",
        typeof(int), typeof(int), typeof(int))]
    internal static class VisEquipmentSetShoulderEquippedPatch
    {
        /// <summary>
        /// Runs after the original method. __0 binds the method's first int argument by position.
        /// </summary>
        private static void Postfix(VisEquipment __instance, int __0)
        {
            Visuals.WingEquipmentDisplay.Sync(__instance, __0);
        }
    }

    [HarmonyPatch(typeof(Player), "SetControls",
        typeof(Vector3), typeof(bool), typeof(bool), typeof(bool), typeof(bool),
        typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool),
        typeof(bool), typeof(bool))]
    internal static class PlayerSetControlsPatch
    {
        /// <summary>
        /// Parameters bind to the original's arguments by name. The ref parameters let the prefix
        /// rewrite the input before the original method uses it.
        /// </summary>
        private static void Prefix(
            Player __instance,
            ref Vector3 movedir,
            ref bool attack,
            ref bool attackHold,
            ref bool secondaryAttack,
            ref bool secondaryAttackHold,
            ref bool crouch,
            bool jump,
            bool run)
        {
            // Input from any other player reaches the original method unchanged.
            if (__instance != Player.m_localPlayer)
            {
                return;
            }
            // Zeroing movedir stops normal walking input from moving the character while aircraft
            // controls are in use.
            if (WingFlightRuntime.UsesAircraftControls(__instance))
            {
                movedir = Vector3.zero;
            }
            // HandleSecondaryAttack is called only when the button is pressed. When it returns
            // true, the press is consumed, so the original method does not start a normal
            // secondary attack.
            if (secondaryAttack
                && WingFlightRuntime.HandleSecondaryAttack(__instance))
            {
                secondaryAttack = false;
                secondaryAttackHold = false;
            }
            // This check runs after the secondary handling. When it blocks, all four attack flags
            // are cleared no matter what the previous step decided.
            if (!WingFlightRuntime.BlocksAttacks(__instance))
            {
                return;
            }
            attack = false;
            attackHold = false;
            secondaryAttack = false;
            secondaryAttackHold = false;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateRotation",
        typeof(float), typeof(float), typeof(bool))]
    internal static class CharacterUpdateRotationPatch
    {
        /// <summary>
        /// Returning false skips the original UpdateRotation. ___m_attackHold is the instance's
        /// private field, injected by Harmony. Non-players and unlocked headings fall through to
        /// the original.
        /// </summary>
        private static bool Prefix(Character __instance, ref float __result, bool ___m_attackHold)
        {
            if (!(__instance is Player player)
                || !WingFlightRuntime.LocksAirborneBowHeading(player, ___m_attackHold))
            {
                return true;
            }

            // With the original skipped, 0 becomes the method's return value.
            __result = 0f;
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "UpdateAttackBowDraw",
        typeof(ItemDrop.ItemData), typeof(float))]
    internal static class PlayerUpdateAttackBowDrawPatch
    {
        /// <summary>
        /// __state records whether BeginAirborneBowUpdate engaged. The postfix reads it so that End
        /// is called only when Begin returned true.
        /// </summary>
        private static void Prefix(
            Player __instance,
            ref float ___m_attackDrawTime,
            bool ___m_attackHold,
            out bool __state)
        {
            __state = WingFlightRuntime.BeginAirborneBowUpdate(__instance, ___m_attackHold);
            // A negative draw time is reset to 0 only when all of these hold: the airborne update
            // engaged, the attack is held, and the player is neither blocking nor attached. For
            // example, -1 becomes 0; a draw time of 0.4 is left alone.
            if (!__state || !___m_attackHold || ___m_attackDrawTime >= 0f
                || __instance.IsBlocking() || __instance.IsAttached())
            {
                return;
            }
            ___m_attackDrawTime = 0f;
        }

        private static void Postfix(Player __instance, bool __state)
        {
            if (__state)
            {
                WingFlightRuntime.EndAirborneBowUpdate(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "InMinorAction")]
    internal static class PlayerInMinorActionPatch
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            // The result is only ever forced to false. Otherwise the original's answer stands.
            if (WingFlightRuntime.BypassesMinorActionForBow(__instance))
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(GameCamera), "GetCameraPosition")]
    internal static class GameCameraGetPositionPatch
    {
        /// <summary>
        /// Only rot is passed by ref, so the runtime can change the camera rotation but not its
        /// position.
        /// </summary>
        private static void Postfix(float dt, ref Vector3 pos, ref Quaternion rot)
        {
            WingFlightRuntime.AdjustFlightCamera(Player.m_localPlayer, dt, pos, ref rot);
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateFOV")]
    internal static class GameCameraUpdateFovPatch
    {
        /// <summary>
        /// As a prefix, the aim camera update happens before the original computes the field of
        /// view.
        /// </summary>
        private static void Prefix(GameCamera __instance)
        {
            Abilities.Tyr.TyrBladeVolley.UpdateAimCamera(__instance, Player.m_localPlayer);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
    internal static class HumanoidGetAttackDrawPercentagePatch
    {
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            if (!(__instance is Player player) || player != Player.m_localPlayer)
            {
                return;
            }
            var focus = Abilities.Tyr.TyrBladeVolley.GetAimFocus(player);
            // Keeps the larger of the two values. For example, an original of 0.3 and a focus of
            // 0.8 gives 0.8, while a focus of 0.2 leaves 0.3.
            if (focus > __result)
            {
                __result = focus;
            }
        }
    }

    [HarmonyPatch(typeof(Character), "OnRagdollCreated",
        typeof(Ragdoll))]
    internal static class CharacterOnRagdollCreatedPatch
    {
        private static void Postfix(Character __instance, Ragdoll ragdoll)
        {
            // Only players with an equipped wing definition qualify. The display is ensured before
            // the equipment is published onto it.
            if (__instance is Player player
                && Network.WingNetworkState.TryGetEquipped(
                    player,
                    out var definition))
            {
                Visuals.WingRagdollVisual.EnsureNetworkDisplay(ragdoll);
                Network.WingNetworkState.PublishRagdollEquipment(ragdoll, definition);
            }
        }
    }

    [HarmonyPatch(typeof(Ragdoll), "Awake")]
    internal static class RagdollAwakeWingPatch
    {
        private static void Postfix(Ragdoll __instance)
        {
            // Runs for every ragdoll on Awake, without the equipped-player check that
            // CharacterOnRagdollCreatedPatch applies.
            Visuals.WingRagdollVisual.EnsureNetworkDisplay(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateSwimming",
        typeof(float))]
    internal static class CharacterUpdateSwimmingPatch
    {
        private static void Postfix(Character __instance, float dt)
        {
            // Runs after the original swimming update and only for the local player, so the
            // velocity change sees that update's result.
            if (__instance is Player player && player == Player.m_localPlayer)
            {
                WingFlightRuntime.ModifySwimmingVelocity(player, dt);
            }
        }
    }
}

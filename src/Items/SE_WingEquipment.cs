/*
 * Acts as the status effect for wing equipment, connecting the game's status-effect hooks to
 * WingFlightRuntime. SetLevel stores the item level, and GetTooltipString then formats the tooltip
 * from it. The icon text and the cooldown-icon flag both come from the runtime's ability display
 * state. The effect also cancels fall damage, stops stamina regeneration while airborne with
 * wings, passes walk velocity to the runtime, and zeroes run drain whenever the runtime asks for
 * that.
 */
using Jotunn.Managers;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;

namespace WingsOfTheForgottenGods.Items
{
    internal class SE_WingEquipment : StatusEffect
    {
        /// <summary>
        /// Starts at 1, so a tooltip built before SetLevel runs shows level 1.
        /// </summary>
        private int _itemLevel = 1;

        /// <summary>
        /// Returns null here, so the tooltip uses the base text until a subclass supplies a
        /// definition.
        /// </summary>
        protected virtual WingDefinition Definition => null;

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            // The skill level is ignored; only the item level changes the tooltip.
            _itemLevel = itemLevel;
        }

        public override string GetTooltipString()
        {
            if (Definition == null)
            {
                return base.GetTooltipString();
            }

            return WingTooltipFormatter.Format(Definition, _itemLevel);
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Refreshes the cooldown flag every tick, even when the icon text is never requested.
            UpdateAbilityCooldownFlag();
        }

        public override string GetIconText()
        {
            WingAbilityDisplayState state = WingFlightRuntime.GetAbilityDisplayState(m_character as Player, out float remainingSeconds);
            // Aiming counts as a cooldown too, so the icon shows as busy while the player is
            // aiming.
            m_cooldownIcon = state == WingAbilityDisplayState.Aiming || state == WingAbilityDisplayState.Cooldown;

            switch (state)
            {
                case WingAbilityDisplayState.Ready:
                    return LocalizationManager.Instance.TryTranslate("$hud_ready");
                case WingAbilityDisplayState.Aiming:
                    return "...";
                case WingAbilityDisplayState.Cooldown:
                    return GetTimeString(remainingSeconds, false, false);
                default:
                    return base.GetIconText();
            }
        }

        private void UpdateAbilityCooldownFlag()
        {
            WingAbilityDisplayState state = WingFlightRuntime.GetAbilityDisplayState(m_character as Player, out _);
            m_cooldownIcon = state == WingAbilityDisplayState.Aiming || state == WingAbilityDisplayState.Cooldown;
        }

        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            // Every fall does zero damage, whatever the base damage.
            damage = 0f;
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            // The second null check uses Unity's overload, which treats a destroyed player as
            // null.
            if (m_character is Player player && player != null && WingFlightRuntime.IsAirborneWithWings(player))
            {
                staminaRegen = 0f;
            }
        }

        public override void ModifyWalkVelocity(ref Vector3 velocity)
        {
            if (m_character is Player player && player != null)
            {
                WingFlightRuntime.ModifyWalkVelocity(player, ref velocity);
            }
        }

        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            // Run drain is set to zero only when the runtime asks for it; otherwise it is left as
            // it was.
            if (m_character is Player player && player != null && WingFlightRuntime.SuppressVanillaRunDrain(player))
            {
                drain = 0f;
            }
        }
    }
}

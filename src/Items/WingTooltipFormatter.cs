/*
 * Builds the tooltip text for a wing at a given quality by filling a translated template for its
 * ability kind with numbers from WingAbilityProgression and the wing's stamina multipliers.
 * Numbers are formatted with the invariant culture, and quality is clamped before use.
 */
using System.Globalization;

namespace WingsOfTheForgottenGods.Items
{
    internal static class WingTooltipFormatter
    {
        internal static string Format(WingDefinition definition, int quality)
        {
            if (definition == null) return string.Empty;
            // Clamps quality into 1..MaxQuality so both the enemy tier token and the progression
            // lookups stay in range.
            var safeQuality = System.Math.Max(1, System.Math.Min(definition.MaxQuality, quality));
            var enemyTier = Translate("$wfg_enemy_tier_" + safeQuality);
            switch (definition.AbilityKind)
            {
                case WingAbilityKind.Hraesvelgr:
                    // Shows the stamina saving as a whole percent: multiplier 0.7 at quality 3
                    // gives 30.
                    var reduction = (int)System.Math.Round((1f - definition.PoweredStaminaMultiplier(safeQuality)) * 100f);
                    return Fill("$wfg_tooltip_hraesvelgr", reduction,
                        Abilities.WingAbilityProgression.HraesvelgrRadius(safeQuality).ToString("0.0", CultureInfo.InvariantCulture), enemyTier);
                case WingAbilityKind.Tyr:
                    var bladePowerPercent = (int)System.Math.Round(Abilities.WingAbilityProgression.TyrDamageMultiplier(safeQuality) * 100f);
                    return Fill("$wfg_tooltip_tyr", Abilities.WingAbilityProgression.TyrKnifeCount(safeQuality), bladePowerPercent);
                case WingAbilityKind.Nidhogg:
                    // Shows the healing bonus above normal: a multiplier of 1.25 would give 25.
                    var healing = (int)System.Math.Round((Abilities.WingAbilityProgression.NidhoggHealingMultiplier(safeQuality) - 1f) * 100f);
                    return Fill("$wfg_tooltip_nidhogg",
                        Abilities.WingAbilityProgression.NidhoggEitrBonus(safeQuality).ToString("0", CultureInfo.InvariantCulture),
                        healing,
                        Abilities.WingAbilityProgression.NidhoggMaximumBindDuration(safeQuality).ToString("0", CultureInfo.InvariantCulture),
                        enemyTier);
                default:
                    return string.Empty;
            }
        }

        private static string Fill(string token, params object[] values)
        {
            // A "~" in the translated template becomes a line break before the values are
            // inserted.
            var text = Translate(token).Replace("~", "\n");
            return string.Format(CultureInfo.InvariantCulture, text, values);
        }

        private static string Translate(string token)
        {
            return Jotunn.Managers.LocalizationManager.Instance.TryTranslate(token);
        }
    }
}

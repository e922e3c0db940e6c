/*
 * Maps item quality and creature mass to wing ability numbers: radii, mass limits, push distances,
 * knife counts and spreads, damage, healing, Eitr and bind durations. Every quality input passes
 * through ClampQuality, so values outside 1 to 4 take the nearest tier.
 */
namespace WingsOfTheForgottenGods.Abilities;

internal static class WingAbilityProgression
{
    internal static float HraesvelgrStaggerMassLimit(int quality)
    {
        switch (ClampQuality(quality))
        {
            case 1: return 10f;
            case 2: return 15f;
            case 3: return 20f;
            default: return 30f;
        }
    }

    internal static float HraesvelgrRadius(int quality)
    {
        switch (ClampQuality(quality))
        {
            // Base radius 7 scaled per tier: 7.7, 8.4, 9.1, then 10.5 at quality 4 and above.
            case 1: return 7f * 1.1f;
            case 2: return 7f * 1.2f;
            case 3: return 7f * 1.3f;
            default: return 7f * 1.5f;
        }
    }

    internal static float HraesvelgrPushDistance(float effectiveMass)
    {
        // Heavier targets are pushed less; above an effective mass of 50 the distance is 0.
        if (effectiveMass <= 8f)
        {
            return 10f;
        }
        if (effectiveMass <= 10f)
        {
            return 8f;
        }
        if (effectiveMass <= 15f)
        {
            return 6f;
        }
        if (effectiveMass <= 20f)
        {
            return 4f;
        }
        if (effectiveMass <= 50f)
        {
            return 2f;
        }

        return 0f;
    }

    internal static float TyrDamageMultiplier(int quality)
    {
        int clamped = ClampQuality(quality);
        // Adds 10% per quality step: quality 1 gives 1.0, quality 4 gives 1.3.
        return 1f + (clamped - 1) * 0.10f;
    }

    internal static int TyrKnifeCount(int quality)
    {
        // Quality 1 throws 3 knives and quality 4 throws 6.
        return 2 + ClampQuality(quality);
    }

    internal static float TyrFanYawDegrees(int index, int knifeCount)
    {
        if (knifeCount <= 1)
        {
            return 0f;
        }

        // Spreads knives evenly across 5 degrees. Example with 4 knives: index 0 is -2.5, index 1
        // about -0.83, index 3 is 2.5.
        float fraction = index / (knifeCount - 1f);
        return -2.5f + (5f * fraction);
    }

    internal static float NidhoggHealingMultiplier(int quality)
    {
        switch (ClampQuality(quality))
        {
            case 1: return 1.10f;
            case 2: return 1.20f;
            case 3: return 1.30f;
            default: return 1.50f;
        }
    }

    internal static float NidhoggEitrBonus(int quality)
    {
        switch (ClampQuality(quality))
        {
            case 1: return 25f;
            case 2: return 30f;
            case 3: return 35f;
            default: return 40f;
        }
    }

    internal static float NidhoggBindMassLimitForQuality(int quality)
    {
        switch (ClampQuality(quality))
        {
            case 1: return 10f;
            case 2: return 15f;
            case 3: return 20f;
            default: return 30f;
        }
    }

    internal static float NidhoggMaximumBindDuration(int quality)
    {
        return 4f + ClampQuality(quality);
    }

    internal static float NidhoggBindDurationForMass(float effectiveMass, int quality)
    {
        float massLimit = NidhoggBindMassLimitForQuality(quality);
        // Any target heavier than the quality's mass limit gets a flat 4 seconds.
        if (effectiveMass > massLimit)
        {
            return 4f;
        }

        float byMass;
        if (effectiveMass <= 10f)
        {
            byMass = 8f;
        }
        else if (effectiveMass <= 15f)
        {
            byMass = 7f;
        }
        else if (effectiveMass <= 20f)
        {
            byMass = 6f;
        }
        else
        {
            byMass = 5f;
        }

        float qualityMaximum = NidhoggMaximumBindDuration(quality);
        // The mass-based duration is capped by the quality maximum. Example: quality 1 caps at 5,
        // so mass 8 returns 5 instead of 8.
        return byMass < qualityMaximum ? byMass : qualityMaximum;
    }

    private static int ClampQuality(int quality)
    {
        if (quality < 1)
        {
            return 1;
        }

        return quality > 4 ? 4 : quality;
    }
}

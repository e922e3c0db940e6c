/*
 * Creates a new ScriptableObject instance of the status effect subclass that matches a wing
 * definition's ability kind. An unrecognized kind throws ArgumentOutOfRangeException.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities;

internal static class WingEquipmentStatusEffectFactory
{
    internal static SE_WingEquipment Create(WingDefinition definition)
    {
        switch (definition.AbilityKind)
        {
            case WingAbilityKind.Hraesvelgr:
                return ScriptableObject.CreateInstance<Abilities.Hraesvelgr.SE_HraesvelgrWings>();
            case WingAbilityKind.Tyr:
            return ScriptableObject.CreateInstance<Abilities.Tyr.SE_TyrWings>();
            case WingAbilityKind.Nidhogg:
            return ScriptableObject.CreateInstance<Abilities.Nidhogg.SE_NidhoggWings>();
            default:
            throw new System.ArgumentOutOfRangeException(nameof(definition));
        }
    }
}

/*
 * Wing equipment status effect bound to the catalog's Tyr wing definition.
 */
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.Tyr;

internal sealed class SE_TyrWings : SE_WingEquipment
{
    protected override WingDefinition Definition => WingCatalog.Tyr;
}

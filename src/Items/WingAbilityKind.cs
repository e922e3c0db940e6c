/*
 * Wing ability kinds checked by each ability, plus crafting station values.
 */
namespace WingsOfTheForgottenGods.Items
{
    internal enum WingAbilityKind
    {
        Hraesvelgr,
        Tyr,
        Nidhogg,
        CrimsonTar
    }

    internal enum WingCraftingStation
    {
        Workbench,
        Forge
    }
}

/*
 * Wing equipment effect for the Nidhogg wings. On setup it clears existing tar from the wearer,
 * and while NidhoggLeech is building a melee hit it marks that hit.
 */
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.Nidhogg
{
    internal sealed class SE_NidhoggWings : SE_WingEquipment
    {
        protected override WingDefinition Definition => WingCatalog.Nidhogg;

        public override void Setup(Character character)
        {
            base.Setup(character);
            NidhoggImmunity.RemoveExistingTar(character);
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (NidhoggLeech.IsBuildingMeleeHit)
            {
                NidhoggLeech.MarkMeleeHit(ref hitData);
            }
        }
    }
}

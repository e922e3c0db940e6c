/*
 * Wing effect for the CrimsonTar ability. During setup it removes tar already on the wearer, and
 * it marks hits built inside a melee attack so the leech can heal from them.
 */
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.CrimsonTar
{
    internal sealed class SE_CrimsonTarWings : SE_WingEquipment
    {
        public override void Setup(Character character)
        {
            base.Setup(character);
            CrimsonTarImmunity.RemoveExistingTar(character);
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Outside a melee attack the flag is false, so other hits keep their m_healthReturn
            // untouched.
            if (CrimsonTarLeech.IsBuildingMeleeHit)
                CrimsonTarLeech.MarkMeleeHit(ref hitData);
        }
    }
}

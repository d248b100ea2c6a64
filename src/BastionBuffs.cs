using BastionMod.Modules;
using R2API;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// The stance buffs. Each def stays null until Init runs.
    /// </summary>
    public static class BastionBuffs
    {
        /// <summary>Rooted in a deployed form: no walking, bonus armor.</summary>
        public static BuffDef turretRootDef;
        /// <summary>Tank form, on top of the root: driving at BastionTank.MoveSpeedFraction, BastionTank.BonusArmor more armor.</summary>
        public static BuffDef tankDef;
        public static BuffDef redLightsDef;

        /// <summary>
        /// Armor every deployed form gains over recon.
        /// </summary>
        internal const float RootArmor = 20f;

        internal static void Init()
        {
            turretRootDef = AddBuff("BastionTurretRoot", new Color(0.85f, 0.75f, 0.35f));
            tankDef = AddBuff("BastionTank", new Color(0.45f, 0.6f, 0.35f));
            redLightsDef = AddBuff("BastionRedLights", new Color(1f, 0.07f, 0.04f));
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        private static BuffDef AddBuff(string name, Color color)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.buffColor = color;
            buff.canStack = false;
            Content.AddBuffDef(buff);
            return buff;
        }

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender.HasBuff(turretRootDef))
            {
                return;
            }
            args.armorAdd += RootArmor;
            if (BastionTank.IsTank(sender))
            {
                args.armorAdd += BastionTank.BonusArmor;
                args.moveSpeedMultAdd -= 1f - BastionTank.MoveSpeedFraction;
            }
            else
            {
                args.moveSpeedRootCount++;
            }
        }
    }
}

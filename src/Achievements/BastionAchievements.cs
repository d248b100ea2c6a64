using RoR2;
using RoR2.Achievements;

namespace BastionMod.Survivors.Bastion.Achievements
{
    /// <summary>Server tracked: granted when a Teleporter finishes charging while Bastion is not transformed.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionConserveAchievement.BastionConserveServerAchievement))]
    public class BastionConserveAchievement : BaseAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_CONSERVATION_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_CONSERVATION_UNLOCKABLE";
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
        /// <summary>
        /// Server tracking is switched on only after the base bookkeeping runs, and on the line
        /// below it is switched off before the base call, so the server half runs only while the
        /// required body is in play.
        /// </summary>
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
        public override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }

        public class BastionConserveServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // Charging any teleporter reaches this handler until OnUninstall removes it, so
                // the body check in the handler does all the filtering.
                TeleporterInteraction.onTeleporterChargedGlobal += TeleporterInteraction_onTeleporterChargedGlobal;
            }

            void TeleporterInteraction_onTeleporterChargedGlobal(TeleporterInteraction obj)
            {
                CharacterBody body = GetCurrentBody();
                // With no current body, or a body without BastionController, the controller is
                // null and nothing is granted.
                var controller = body ? body.GetComponent<Survivors.Bastion.Components.BastionController>() : null;
                if (controller && !controller.CheckForTransformation())
                {
                    Grant();
                    ServerTryToCompleteActivity();
                }
            }

            public override void OnUninstall()
            {
                base.OnUninstall();
                TeleporterInteraction.onTeleporterChargedGlobal -= TeleporterInteraction_onTeleporterChargedGlobal;
            }
        }
    }

    /// <summary>Server tracked: kill Aurelionite with a Crowdfunder inflictor.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionCrowdfunderAchievement.CrowdfunderServerAchievement))]
    public class BastionCrowdfunderAchievement : BaseAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_CROWDFUNDER_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_CROWDFUNDER_UNLOCKABLE";
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
        public override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }

        public class CrowdfunderServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // Every character death reported through GlobalEventManager passes through
                // OnCharacterDeathGlobal while this is installed.
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeathGlobal;
            }

            public override void OnUninstall()
            {
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeathGlobal;
                base.OnUninstall();
            }

            void OnCharacterDeathGlobal(DamageReport damageReport)
            {
                CharacterBody body = GetCurrentBody();
                // Only kills made by the tracked player's own body count, and a report without a
                // victim body is ignored.
                if (!body || damageReport.attackerBody != body || !damageReport.victimBody) return;
                // The victim must be the body registered as TitanGoldBody; any other kill returns
                // before the inflictor is inspected.
                if (damageReport.victimBody.bodyIndex != BodyCatalog.FindBodyIndex("TitanGoldBody")) return;
                // The inflictor is matched by name prefix, so an instantiated copy whose name
                // carries a suffix still qualifies; a missing damageInfo or inflictor ends the
                // check without a grant.
                if (damageReport.damageInfo?.inflictor && damageReport.damageInfo.inflictor.name.StartsWith("GoldGatController"))
                    Grant();
            }
        }
    }

    /// <summary>Per-survivor decompile achievement for Bastion.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 5u, null)]
    public class BastionDecompileAchievement : BasePerSurvivorDecompileAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_DECOMPILE_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_DECOMPILE_UNLOCKABLE";
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
    }
}

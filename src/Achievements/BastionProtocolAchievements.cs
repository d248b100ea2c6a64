/*
 * Declares BAS-10's achievements; each registered class is client side and, when given a server
 * type in its attribute, pairs with a nested BaseServerAchievement that listens to global game
 * events and calls Grant. The shared base switches server tracking on while the local user is
 * playing the "BastionRobot" body and off when that stops, so body-bound challenges are judged
 * only during such a run. The unlock achievement is tracked from install for any body, and the
 * purge achievement listens on the client instead of the server. Server handlers subscribe in
 * OnInstall and unsubscribe in OnUninstall, and the counting challenges keep their counters in
 * fields on the server instance.
 */
using System.Linq;
using BastionMod.Survivors.Bastion.Components;
using RoR2;
using RoR2.Achievements;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Achievements
{
    /// <summary>Tracked on the server while BAS-10 is being played.</summary>
    public abstract class BastionServerTrackedAchievement : BaseAchievement
    {
        /// <summary>
        /// The required body is looked up by name each time it is asked for.
        /// </summary>
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
        /// <summary>
        /// Tracking starts after the base has handled the met requirement and stops before the base
        /// handles the broken one, so the two calls mirror each other.
        /// </summary>
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
        public override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }
    }

    /// <summary>Server tracked for anyone: awaken the dormant BAS-10. Unlocks the character.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 5u, typeof(BastionUnlockAchievement.BastionUnlockServerAchievement))]
    public class BastionUnlockAchievement : BaseAchievement
    {
        // Spelled as BastionTokens registers it.
        public const string IDENTIFIER = "SYSAVAN_BASTION_UNLOCK_ACHIEVMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_CHARACTER_UNLOCKABLE";

        /// <summary>BAS-10's icon, from the bundle; null until it is loaded.</summary>
        public static Sprite Sprite => Modules.Asset.MainAssetBundle ? Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("texBastionIcon") : null;

        /// <summary>
        /// Tracked from install, with no body requirement, so the unlock can be earned while
        /// playing any survivor.
        /// </summary>
        public override void OnInstall() { base.OnInstall(); SetServerTracked(true); }
        public override void OnUninstall() { SetServerTracked(false); base.OnUninstall(); }

        public class BastionUnlockServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                GlobalEventManager.OnInteractionsGlobal += OnInteraction;
            }

            public override void OnUninstall()
            {
                GlobalEventManager.OnInteractionsGlobal -= OnInteraction;
                base.OnUninstall();
            }

            void OnInteraction(Interactor interactor, PurchaseInteraction interaction, GameObject target)
            {
                // GetCurrentBody is the body of the user this server achievement belongs to; with
                // no body, nothing counts.
                CharacterBody body = GetCurrentBody();
                // Only this user's own body awakening the dormant unit counts.
                if (body && interactor && interactor.gameObject == body.gameObject && target && target.GetComponent<BastionInteractableComponent>())
                    Grant();
            }
        }
    }

    /// <summary>As BAS-10, beat the game or obliterate on Monsoon.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, null)]
    public class BastionMasteryAchievement : BasePerSurvivorClearGameMonsoonAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_MASTERY_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_MASTERY_UNLOCKABLE";
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
    }

    /// <summary>As BAS-10, reject the offering of the Collective.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 5u, null)]
    public class BastionPurgeAchievement : BaseAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_PURGE_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_PURGE_UNLOCKABLE";
        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("BastionRobot");
        /// <summary>
        /// The listener exists only while the local user plays BAS-10 and is removed when that
        /// ends.
        /// </summary>
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); CollectiveOffering.onOfferingResolvedGlobal += OnOfferingResolved; }
        public override void OnBodyRequirementBroken() { CollectiveOffering.onOfferingResolvedGlobal -= OnOfferingResolved; base.OnBodyRequirementBroken(); }

        void OnOfferingResolved(CharacterBody body, bool accepted)
        {
            // Grants only on a rejection made by the local user's own cached body; an acceptance,
            // or another player's choice, is ignored.
            if (!accepted && body && body == localUser.cachedBody) Grant();
        }
    }

    /// <summary>Server tracked: kill a teleporter boss within 10 seconds of the teleporter summoning it.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionQuickKillAchievement.QuickKillServerAchievement))]
    public class BastionQuickKillAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_QUICK_KILL_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_QUICK_KILL_UNLOCKABLE";
        /// <summary>
        /// Seconds from the start of charging within which the boss kill must land.
        /// </summary>
        public const float Window = 10f;

        public class QuickKillServerAchievement : BaseServerAchievement
        {
            // Negative until a teleporter starts charging.
            float summonedAt = -1f;

            public override void OnInstall()
            {
                base.OnInstall();
                TeleporterInteraction.onTeleporterBeginChargingGlobal += OnBeginCharging;
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeathGlobal;
            }

            public override void OnUninstall()
            {
                TeleporterInteraction.onTeleporterBeginChargingGlobal -= OnBeginCharging;
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeathGlobal;
                base.OnUninstall();
            }

            /// <summary>
            /// Records the fixed time at which any teleporter starts charging; a later charge
            /// overwrites the earlier time.
            /// </summary>
            void OnBeginCharging(TeleporterInteraction teleporter) => summonedAt = Time.fixedTime;

            void OnCharacterDeathGlobal(DamageReport damageReport)
            {
                CharacterBody body = GetCurrentBody();
                // The kill must be made by this user's body, and the victim must have a master
                // flagged as a boss.
                if (!body || damageReport.attackerBody != body || !damageReport.victimMaster || !damageReport.victimMaster.isBoss) return;
                // Counts from when charging began: a charge at 100 s and a boss death at 109.5 s
                // gives 9.5 ≤ 10 and grants, while a death at 110.1 s does not.
                if (summonedAt >= 0f && Time.fixedTime - summonedAt <= Window)
                    Grant();
            }
        }
    }

    /// <summary>Server tracked: activate The Back-up with 2 or more mechanical allies alive.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionDroneBuddyAchievement.DroneBuddyServerAchievement))]
    public class BastionDroneBuddyAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_DRONEBUDDY_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_DRONEBUDDY_UNLOCKABLE";
        public const int RequiredAllies = 2;

        public class DroneBuddyServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                EquipmentSlot.onServerEquipmentActivated += OnEquipmentActivated;
            }

            public override void OnUninstall()
            {
                EquipmentSlot.onServerEquipmentActivated -= OnEquipmentActivated;
                base.OnUninstall();
            }

            void OnEquipmentActivated(EquipmentSlot slot, EquipmentIndex equipment)
            {
                CharacterBody body = GetCurrentBody();
                // Only The Back-up activated by this user's body counts; the handler returns early
                // if that equipment def is not loaded.
                if (!body || slot.characterBody != body || !RoR2Content.Equipment.DroneBackup || equipment != RoR2Content.Equipment.DroneBackup.equipmentIndex) return;
                // Mechanical allies: living bodies on BAS-10's team other than himself.
                int allies = Object.FindObjectsOfType<CharacterBody>().Count(b => b != body && b.teamComponent && b.teamComponent.teamIndex == body.teamComponent.teamIndex
                    && (b.bodyFlags & CharacterBody.BodyFlags.Mechanical) != 0 && b.healthComponent && b.healthComponent.alive);
                // BAS-10 himself is excluded even though he is mechanical, so two living
                // mechanical allies on his team grant, and one does not.
                if (allies >= RequiredAllies)
                    Grant();
            }
        }
    }

    /// <summary>Server tracked: kill 5 or more enemies with one bombard or artillery shell.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionBombardMultiAchievement.BombardMultiServerAchievement))]
    public class BastionBombardMultiAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_BOMBARDMULTI_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_BOMBARDMULTI_UNLOCKABLE";
        public const int RequiredKills = 5;

        public class BombardMultiServerAchievement : BaseServerAchievement
        {
            GameObject lastShell;
            int kills;

            public override void OnInstall()
            {
                base.OnInstall();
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
                GameObject shell = damageReport.damageInfo?.inflictor;
                // BAS-10's shells carry the marker component; kills are counted per shell.
                if (!body || damageReport.attackerBody != body || !shell || !shell.GetComponent<BastionBombardShellComponent>()) return;
                // Consecutive kills by the same shell object count up, so five deaths from one
                // shell reach 5, and a kill by a different shell restarts at 1. Kills not made by
                // a shell return earlier and leave the count as it is.
                kills = shell == lastShell ? kills + 1 : 1;
                lastShell = shell;
                if (kills >= RequiredKills)
                    Grant();
            }
        }
    }

    /// <summary>Server tracked: kill 5 enemies in a row while below 25% health.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionLastResortAchievement.LastResortServerAchievement))]
    public class BastionLastResortAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_LASTRESORT_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_LASTRESORT_UNLOCKABLE";
        public const int RequiredKills = 5;
        public const float HealthFraction = 0.25f;

        public class LastResortServerAchievement : BaseServerAchievement
        {
            int kills;

            public override void OnInstall()
            {
                base.OnInstall();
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
                if (!body || damageReport.attackerBody != body || !body.healthComponent) return;
                // A kill made at or above the threshold starts the count over.
                kills = body.healthComponent.health < body.healthComponent.fullHealth * HealthFraction ? kills + 1 : 0;
                if (kills >= RequiredKills)
                    Grant();
            }
        }
    }

    /// <summary>Server tracked: complete the event on Prime Meridian.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionMeridianAchievement.MeridianServerAchievement))]
    public class BastionMeridianAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_MERIDIAN_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_MERIDIAN_UNLOCKABLE";

        public class MeridianServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                MeridianEventTriggerInteraction.onMeridianEventCompletedGlobal += OnEventCompleted;
            }

            public override void OnUninstall()
            {
                MeridianEventTriggerInteraction.onMeridianEventCompletedGlobal -= OnEventCompleted;
                base.OnUninstall();
            }

            void OnEventCompleted()
            {
                // Any completion of the event grants, as long as this user has a body at that
                // moment.
                if (GetCurrentBody())
                    Grant();
            }
        }
    }

    /// <summary>Server tracked: defeat what lies beyond the door of Soulbound Threshold.</summary>
    [RegisterAchievement(IDENTIFIER, UNLOCKABLE_IDENTIFIER, null, 10, typeof(BastionUltimaAchievement.UltimaServerAchievement))]
    public class BastionUltimaAchievement : BastionServerTrackedAchievement
    {
        public const string IDENTIFIER = "SYSAVAN_BASTION_ULTIMA_ACHIEVEMENT";
        public const string UNLOCKABLE_IDENTIFIER = "SYSAVAN_BASTION_ULTIMA_UNLOCKABLE";

        public class UltimaServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                SoulboundThreshold.onGuardianDefeatedGlobal += OnGuardianDefeated;
            }

            public override void OnUninstall()
            {
                SoulboundThreshold.onGuardianDefeatedGlobal -= OnGuardianDefeated;
                base.OnUninstall();
            }

            void OnGuardianDefeated()
            {
                // Grants on any guardian defeat, as long as this user has a body at that moment.
                if (GetCurrentBody())
                    Grant();
            }
        }
    }
}

/*
 * Holds sound event names and timing constants, and on Init subscribes a client damage handler
 * that plays a hit sound when a rooted Bastion takes damage. The handler drops the hit when the
 * config toggle is missing or off, the damage is zero or less, the hit is self-inflicted or damage
 * over time, or the last sound was under 0.3 seconds ago.
 */
using RoR2;
using UnityEngine;
using On;
using ILogger = BastionMod.Log;

namespace BastionMod.Survivors.Bastion {
    internal static class BastionSounds {
        // --- Sounds -----------------------------------------------------------
        internal const string SniperShootRemote = "Play_MULT_m1_snipe_shoot";
        internal const string TreadLoopStart = "Play_MULT_move_loop";
        internal const string TreadLoopStop = "Stop_MULT_move_loop";
        internal const string EmoteRest = "Play_MULT_shift_end";
        internal const string EmoteBird = "Play_MULT_R_toSnipe";

        internal const float NoBirdSlumpTime = 29f / 12f;  // 2.417s
        internal const string EmoteDanceBeat = "Play_engi_R_walkingTurret_step";
        internal const string CasingSmall = "Play_bandit2_m1_reload_bullet";
        internal const string CasingBig = "Play_commando_M2_grenade_bounce";
        internal const string DeployedHit = "Play_item_proc_repulsionArmor";

        private const float DeployedHitGap = 0.3f;
        /// <summary>
        /// One timestamp shared by all victims, so two Bastions hit together produce only one sound
        /// per gap.
        /// </summary>
        private static float lastDeployedHitTime;
        internal const float DanceBeatInterval = 0.5f;

        internal static void Init() {
            RoR2.GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
        }

        private static void OnClientDamageNotified(RoR2.DamageDealtMessage message) {
            if (BastionConfig.deployedHitSound == null || !BastionConfig.deployedHitSound.Value ||
                !message.victim || message.damage <= 0f) {
                return;
            }

            if (Time.time - lastDeployedHitTime < DeployedHitGap ||
                message.attacker == message.victim ||
                ((int) message.damageType.damageType & (int) DamageType.DoT) != 0) {
                return;
            }

            CharacterBody body = message.victim.GetComponent<CharacterBody>();
            if (!body || body.bodyIndex != BastionPlugin.bodyIndex || !body.HasBuff(BastionBuffs.turretRootDef)) {
                return;
            }

            // Updated only when a sound actually plays, so dropped hits do not extend the gap.
            lastDeployedHitTime = Time.time;
            RoR2.Util.PlaySound(DeployedHit, message.victim);
        }

        /// <summary>
        /// True only for the player-controlled body this peer has authority over.
        /// </summary>
        internal static bool IsLocalPlayers(CharacterBody body) {
            return body && body.hasEffectiveAuthority && body.isPlayerControlled;
        }
    }
}

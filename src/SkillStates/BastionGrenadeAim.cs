/*
 * Sets up a thrown-projectile aim for the grenade. The AimThrowableBase fields are filled in
 * before the base state starts, so they are in place when it runs. An arc visualizer is shown
 * without an endpoint marker, and the base handles aiming and release.
 */
using RoR2;
using UnityEngine;
using BastionMod.Modules;
using EntityStates;
using EntityStates.Huntress;
using BastionMod.Survivors.Bastion.Components;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    // direction-only grenade aim
    public class BastionGrenadeAim : AimThrowableBase
    {
        public static float grenadeDamageCoefficient = 7f;

        public override void OnEnter()
        {
            this.maxDistance = 35f;
            this.rayRadius = 1f;
            this.arcVisualizerPrefab = BastionAssets.grenadeArcVisualizer;
            this.endpointVisualizerPrefab = null;
            this.projectilePrefab = BastionAssets.grenadeProjectile;
            this.setFuse = false;
            this.damageCoefficient = grenadeDamageCoefficient;
            this.baseMinimumDuration = 0.15f;
            this.originOverrideString = "";

            base.OnEnter();

            // If the base state leaves the launch speed at zero or below, 55 is used so the
            // grenade still flies.
            if (this.projectileBaseSpeed <= 0f)
            {
                this.projectileBaseSpeed = 55f;
            }
        }

        public override void OnProjectileFiredLocal()
        {
            Util.PlaySound("BAS10_PlayBombardShoot", gameObject);
        }
    }
}

/*
 * Builds and registers the Bastion's runtime assets from the mod's asset bundle and from base-game
 * Addressables, storing each in a public static field for other code to use. Init must run first
 * because it stores the bundle that the later steps read, then sets up the unlock interactable and
 * the Ganymede bird model and animators. After that it builds effects before projectiles, since
 * the bombard shell's impact effect is the explosion clone. Minions come last; the drone-spawning
 * shell only reads the drone master when it hits something. The nested DroneShellImpact turns a
 * shell impact into a ring of summoned temporary drones.
 */
using UnityEngine;
using R2API;
using UnityEngine.AddressableAssets;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using static BastionMod.Modules.Content;
using BastionMod.Survivors.Bastion.Components;
using RoR2BepInExPack;

namespace BastionMod.Survivors.Bastion
{
    public static class BastionAssets
    {
        private static AssetBundle _assetBundle;

        public static GameObject explosion;
        public static GameObject bombardShell;
        public static GameObject artilleryShell;
        public static GameObject droneShell;
        public static GameObject grenadeProjectile;
        public static GameObject grenadeArcVisualizer;

        public static GameObject gunnerDroneMaster;
        public static GameObject gunnerDronePrefab;

        public static GameObject healVFX;
        public static GameObject sparksEffect;
        public static GameObject activateEffect;

        public static GameObject bas10Interactable;

        public static GameObject ganymedePrefab;
        public static RuntimeAnimatorController ganymedeController;
        public static RuntimeAnimatorController ganymedePerchController;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // The unlock interactable gets a BastionInteractableComponent, and any
            // PurchaseInteraction on it is made free: no cost type, zero cost and no difficulty
            // scaling.
            bas10Interactable = _assetBundle.LoadAsset<GameObject>("BastionUnlockable");
            bas10Interactable.AddComponent<BastionInteractableComponent>();
            var interaction = bas10Interactable.GetComponent<PurchaseInteraction>();
            if (interaction)
            {
                interaction.costType = CostTypeIndex.None;
                interaction.cost = 0;
                interaction.automaticallyScaleCostWithDifficulty = false;
            }

            ganymedePrefab = _assetBundle.LoadAsset<GameObject>("ganamede");
            if (ganymedePrefab)
            {
                Modules.Asset.ConvertAllRenderersToHopooShader(ganymedePrefab);
            }
            // A second controller is built from the bird controller that swaps its flap clip for
            // its perch clip. States that would play the flap animation then play the perch one
            // instead. Clip names are matched by substring, and the last matching clip wins. A
            // name with both "Flap" and "Perch" counts as flap, because that test comes first. If
            // either clip is missing, ganymedePerchController stays null.
            ganymedeController = _assetBundle.LoadAsset<RuntimeAnimatorController>("bird");
            if (ganymedeController != null)
            {
                AnimationClip flapClip = null, perchClip = null;
                foreach (var clip in ganymedeController.animationClips)
                {
                    if (clip == null) continue;
                    if (clip.name.Contains("Flap")) flapClip = clip;
                    else if (clip.name.Contains("Perch")) perchClip = clip;
                }
                if (flapClip != null && perchClip != null)
                {
                    var perchOverride = new AnimatorOverrideController(ganymedeController);
                    perchOverride[flapClip] = perchClip;
                    ganymedePerchController = perchOverride;
                }
            }

            CreateEffects();
            CreateProjectiles();
            CreateMinions();
        }

        private static void CreateMinions()
        {
            // Clones the base gunner drone body and registers it for networking, then shrinks it
            // to 60% scale and sets its own name token and base stats.
            gunnerDronePrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.Drone1Body_prefab).WaitForCompletion().InstantiateClone("BastionGunnerDrone", true);
            gunnerDronePrefab.transform.localScale *= 0.6f;
            var body = gunnerDronePrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "SYSAVAN_BASTION_TEMPORARY_DRONE";
            body.baseMaxHealth = 50;
            body.baseAttackSpeed = 5;
            body.baseMoveSpeed = 40;
            body.baseAcceleration = 24;
            body.baseDamage = 2;

            var deathBehavior = gunnerDronePrefab.GetComponent<CharacterDeathBehavior>();
            // Dying drones enter BastionMinionDeath instead of the base drone's death state.
            deathBehavior.deathState = new SerializableEntityStateType(typeof(BastionMinionDeath));

            gunnerDroneMaster = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.Drone1Master_prefab).WaitForCompletion().InstantiateClone("BastionGunnerDroneMaster", true);
            // The cloned master must point at the cloned body, otherwise summons would spawn the
            // unmodified base drone.
            gunnerDroneMaster.GetComponent<CharacterMaster>().bodyPrefab = gunnerDronePrefab;
        }

        private static void CreateEffects()
        {
            // The explosion is cloned without network registration and added as an EffectDef so it
            // can be spawned as an effect.
            explosion = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.ExplosionVFX_prefab).WaitForCompletion().InstantiateClone("BastionExplosion", false);
            Modules.Content.CreateAndAddEffectDef(explosion);

            // Sparks and activate effects are the base-game prefabs themselves, not clones, so
            // editing them would also change them wherever the game uses them.
            sparksEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.Hitspark1_prefab).WaitForCompletion();
            activateEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.LevelUpEffect_prefab).WaitForCompletion();

            CreateHealing();
        }

        private static void CreateHealing()
        {
            healVFX = Modules.Asset.LoadEffect(_assetBundle, "healing", "", false);
            // The healing-cross material is instantiated so the copy on the heal particle renderer
            // can change without touching the shared base-game material. The bundle's healing
            // effect must have a child named "particle" with a ParticleSystemRenderer.
            Material healVFXMat = Object.Instantiate(Addressables.LoadAssetAsync<Material>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.matHealingCross_mat).WaitForCompletion());
            healVFX.transform.Find("particle").GetComponent<ParticleSystemRenderer>().material = healVFXMat;
        }

        private static void CreateProjectiles()
        {
            bombardShell = _assetBundle.LoadAsset<GameObject>("bombardShell");
            ProjectileImpactExplosion explosive = bombardShell.GetComponent<ProjectileImpactExplosion>();
            explosive.impactEffect = explosion;
            // The bombard shell keeps the bundle's impact explosion, uses the explosion clone as
            // its impact effect and gets BastionBombardShellComponent.
            bombardShell.AddComponent<BastionBombardShellComponent>();

            artilleryShell = PrefabAPI.InstantiateClone(_assetBundle.LoadAsset<GameObject>("bombardShell"), "artilleryShell");
            ProjectileExplosion artilleryExplosive = artilleryShell.GetComponent<ProjectileImpactExplosion>();
            explosive.impactEffect = explosion;
            // The artillery shell is a renamed clone of the bombard shell prefab with its blast
            // radius scaled to 65%; for example, a 10 m radius becomes 6.5 m.
            artilleryExplosive.blastRadius *= 0.65f;

            AddProjectilePrefab(bombardShell);
            AddProjectilePrefab(artilleryShell);

            droneShell = PrefabAPI.InstantiateClone(_assetBundle.LoadAsset<GameObject>("bombardShell"), "droneShell");
            ProjectileExplosion droneExplosive = droneShell.GetComponent<ProjectileImpactExplosion>();
            // With zero radius and zero damage coefficient the drone shell's explosion deals no
            // damage, and DroneShellImpact does the actual impact work.
            droneExplosive.blastRadius = 0;
            droneExplosive.blastDamageCoefficient = 0;
            droneShell.AddComponent<DroneShellImpact>();
            AddProjectilePrefab(droneShell);

            grenadeProjectile = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoGrenadeProjectile_prefab).WaitForCompletion().InstantiateClone("BastionGrenadeProjectile", true);
            var grenadeMain = grenadeProjectile.GetComponent<ProjectileImpactExplosion>();
            // With every destroy and detonate flag off, the grenade bounces off enemies and
            // terrain. Because timerAfterImpact is off, the 5 second lifetime counts from spawn,
            // not from first contact.
            grenadeMain.destroyOnEnemy = false;
            grenadeMain.detonateOnEnemy = false;
            grenadeMain.destroyOnWorld = false;
            grenadeMain.timerAfterImpact = false;
            grenadeMain.lifetime = 5;
            grenadeProjectile.AddComponent<BastionGrenadeKnockback>();
            AddProjectilePrefab(grenadeProjectile);

            // The throw-arc visualizer is the base-game prefab used as is.
            grenadeArcVisualizer = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.BasicThrowableVisualizer_prefab).WaitForCompletion();
        }

        /// <summary>
        /// On impact, spawns droneCount gunner drones in a flat ring around the projectile on
        /// behalf of its owner, then destroys the projectile.
        /// </summary>
        [RequireComponent(typeof(ProjectileController))]
        internal class DroneShellImpact : MonoBehaviour, IProjectileImpactBehavior
        {
            public int droneCount = 4;

            public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
            {
                var projectileController = GetComponent<ProjectileController>();
                var pos = projectileController.transform.position;
                for (var i = 0; i < droneCount; i++)
                {
                    var summon = new MasterSummon();
                    var placementRadius = 3f;
                    // With droneCount 4 the angle step is π/2. The drones land 3 m out at angles
                    // 0, 90, 180 and 270 degrees, at offsets (3, 0.25, 0), (0, 0.25, 3), (-3,
                    // 0.25, 0) and (0, 0.25, -3). Each is lifted 0.25 m above the impact point.
                    var angleStep = Mathf.PI * 2f / droneCount;
                    var offset = new Vector3(Mathf.Cos(angleStep * i) * placementRadius, 0.25f, Mathf.Sin(angleStep * i) * placementRadius);
                    summon.masterPrefab = gunnerDroneMaster;
                    summon.position = pos + offset;
                    summon.rotation = default;
                    summon.summonerBodyObject = projectileController.owner;
                    // Summons ignore the team member limit and use the ambient level, so neither
                    // the team cap nor the owner's level affects them.
                    summon.ignoreTeamMemberLimit = true;
                    summon.useAmbientLevel = true;
                    summon.enablePrintController = true;
                    var result = summon.Perform();
                    var inventory = result.GetComponent<Inventory>();
                    // Each drone's inventory gets 20 permanent HealthDecay stacks.
                    if (inventory)
                        inventory.GiveItemPermanent(RoR2Content.Items.HealthDecay, 20);
                }
                Object.Destroy(base.gameObject);
            }
        }
    }
}

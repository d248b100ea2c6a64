/*
 * Clones the game's Commando body and generic monster master, then turns them into BAS-10 with its
 * own stats, bundle model, death state, skills, skins and components, and registers each piece
 * with Content. The order inside Init matters: SetupModel returns the CharacterModel that
 * CreateSkins, the display clone and the item displays all use, and CreateSkills fills
 * BastionStaticValues.BastionSkillList and sets default stance skill sets. A body-start hook then
 * refills those shared stance sets from the utility and special variants of each BAS-10 that
 * spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using BastionMod.Survivors.Bastion.SkillStates;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Builds BAS-10 as the game sees a survivor: the body, its model, skills, skins, master, display and
    /// SurvivorDef. Needs the bundle, the unlockables and the buffs first.
    /// </summary>
    internal static class BastionSurvivor
    {
        private const string prefix = "SYSAVAN_BASTION_";

        internal static GameObject bodyPrefab;
        internal static GameObject displayPrefab;

        internal static GameObject Init()
        {
            // The clone is registered for networking (true), so the body can be spawned across
            // clients under BastionPlugin.bodyName.
            bodyPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").InstantiateClone(BastionPlugin.bodyName, true);
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = prefix + "NAME";
            body.subtitleNameToken = prefix + "SUBTITLE";
            body.bodyColor = new Color(0.42f, 0.62f, 0.38f);
            body.baseMaxHealth = BastionConfig.Stat(BastionConfig.baseHealth, 175f);
            body.levelMaxHealth = BastionConfig.Stat(BastionConfig.healthGrowth, 25f);
            body.baseRegen = BastionConfig.Stat(BastionConfig.baseRegen, 1.5f);
            // Per-level regen is a fifth of base regen, so a base of 1.5 gives 0.3 more per level.
            body.levelRegen = body.baseRegen * 0.2f;
            body.baseArmor = BastionConfig.Stat(BastionConfig.baseArmor, 5f);
            body.baseDamage = BastionConfig.Stat(BastionConfig.baseDamage, 12f);
            body.levelDamage = BastionConfig.Stat(BastionConfig.damageGrowth, 2.4f);
            body.baseMoveSpeed = BastionConfig.Stat(BastionConfig.baseMoveSpeed, 8f);
            body.baseCrit = BastionConfig.Stat(BastionConfig.baseCrit, 1f);
            // OR keeps the flags the Commando template already carries and adds Mechanical.
            body.bodyFlags |= CharacterBody.BodyFlags.Mechanical;

            // The model must be built before skills and skins, since CreateSkins reads this
            // model's renderer infos and the treads component that SetupModel adds.
            CharacterModel characterModel = SetupModel(body);
            // Replaces the template's death state, so BAS-10 dies through BastionDeath.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(BastionDeath));
            CreateSkills(bodyPrefab);
            bodyPrefab.AddComponent<BastionController>();
            bodyPrefab.AddComponent<ArtilleryImpactIndicator>();
            bodyPrefab.AddComponent<BombardTrajectoryVisualizer>();
            CreateSkins(characterModel);
            Content.AddCharacterBodyPrefab(bodyPrefab);

            // Only the master's bodyPrefab is changed; everything else comes from the generic
            // monster master template.
            GameObject masterPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/MonsterMaster").InstantiateClone("BastionMonsterMaster", true);
            masterPrefab.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            Content.AddMasterPrefab(masterPrefab);

            // Cloned after the skins exist, so the lobby display copies the model with its skin
            // controller and Roost kit parts; false leaves the display off the network.
            displayPrefab = characterModel.gameObject.InstantiateClone("BastionDisplay", false);
            displayPrefab.AddComponent<BastionCSS>().bodyPrefab = bodyPrefab;
            displayPrefab.AddComponent<BastionDisplayCosmetics>();

            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            // The SurvivorDef uses the same name as the body prefab.
            survivor.name = survivor.cachedName = BastionPlugin.bodyName;
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.displayNameToken = prefix + "NAME";
            survivor.descriptionToken = prefix + "DESCRIPTION";
            survivor.outroFlavorToken = prefix + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = prefix + "OUTRO_FAILURE";
            survivor.primaryColor = body.bodyColor;
            survivor.desiredSortPosition = 100f;
            // The survivor stays locked until BastionUnlockables.CharacterUnlock is earned.
            survivor.unlockableDef = BastionUnlockables.CharacterUnlock;
            Content.AddSurvivorDef(survivor);

            // Item displays wait until the item catalog is available, because they refer to item
            // definitions that do not exist earlier.
            ItemCatalog.availability.CallWhenAvailable(() => new BastionItemDisplays().SetItemDisplays(characterModel));
            // Registered once per Init; the handler runs for every body in the game and filters
            // for BAS-10 itself.
            CharacterBody.onBodyStartGlobal += OnBodyStartGlobal;
            return bodyPrefab;
        }

        /// <summary>The stance skill sets follow the variants the spawned BAS-10 carries.</summary>
        private static void OnBodyStartGlobal(CharacterBody body)
        {
            // Checking bodyIndex skips every other survivor and monster; the skillLocator check
            // skips a body without one.
            if (body.bodyIndex == BastionPlugin.bodyIndex && body.skillLocator)
            {
                // baseSkill is the variant picked in the loadout. Because TurretDef and
                // ArtilleryDef are static, each BAS-10 that starts overwrites the sets for all of
                // them with its own choice.
                BastionStaticValues.FillStateDefs(body.skillLocator.utility.baseSkill, body.skillLocator.special.baseSkill);
            }
        }

        /// <summary>Swaps the template's model for BAS-10's from the bundle.</summary>
        private static CharacterModel SetupModel(CharacterBody body)
        {
            ModelLocator modelLocator = body.GetComponent<ModelLocator>();
            // The template's model is removed at once, before the new one is parented, so the body
            // ends up holding a single model.
            UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            GameObject model = UnityEngine.Object.Instantiate(Modules.Asset.MainAssetBundle.LoadAsset<GameObject>("mdlBastion"), body.transform);
            model.name = "mdlBastion";
            modelLocator.modelTransform = model.transform;
            // CharacterDirection turns this transform, so it has to point at the new model and not
            // the destroyed one.
            body.GetComponent<CharacterDirection>().targetTransform = model.transform;
            Modules.Asset.ConvertAllRenderersToHopooShader(model);

            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            // Passing true also collects inactive renderers, so parts hidden at load still get
            // renderer infos that skins can refer to.
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                infos.Add(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial });
            }
            characterModel.baseRendererInfos = infos.ToArray();
            model.AddComponent<BastionEmotePlayer>();
            // The treads are set up from the body's skinned renderer, found through the model's
            // child locator under the name "body".
            BastionTreads.AddTo(characterModel, BodyRenderer(characterModel));
            BastionAttachmentPoints.AddTo(characterModel);
            return characterModel;
        }

        private static SkinnedMeshRenderer BodyRenderer(CharacterModel model) =>
            model.GetComponent<ChildLocator>().FindChild("body").GetComponent<SkinnedMeshRenderer>();

        /// <summary>
        /// Token names are built from the prefix, so token "PRIMARY_RECON" becomes
        /// SYSAVAN_BASTION_PRIMARY_RECON_NAME and SYSAVAN_BASTION_PRIMARY_RECON_DESCRIPTION. Each
        /// skill is registered with Content as it is made.
        /// </summary>
        private static T Skill<T>(string name, string token, Type state, string machine, float cooldown, Sprite icon = null) where T : SkillDef
        {
            T skill = ScriptableObject.CreateInstance<T>();
            skill.name = skill.skillName = name;
            skill.skillNameToken = prefix + token + "_NAME";
            skill.skillDescriptionToken = prefix + token + "_DESCRIPTION";
            skill.activationState = new SerializableEntityStateType(state);
            skill.activationStateMachineName = machine;
            skill.baseRechargeInterval = cooldown;
            skill.icon = icon;
            skill.interruptPriority = InterruptPriority.Skill;
            Content.AddSkillDef(skill);
            return skill;
        }

        /// <summary>A weapon that fires as long as its key is held.</summary>
        private static T Weapon<T>(string name, string token, Type state, Sprite icon = null) where T : SkillDef
        {
            // With no stock needed or spent and no cooldown, the skill can fire again each time
            // its state ends, and any other skill may interrupt it.
            T skill = Skill<T>(name, token, state, "Weapon", 0f, icon);
            skill.interruptPriority = InterruptPriority.Any;
            skill.requiredStock = 0;
            skill.stockToConsume = 0;
            return skill;
        }

        /// <summary>A reconfiguration: taken on a key press, on the body's own state machine.</summary>
        private static T Stance<T>(string name, string token, Type state, float cooldown, Sprite icon = null) where T : SkillDef
        {
            // mustKeyPress stops a held key from switching stance again and again; running on the
            // "Body" machine leaves the "Weapon" machine free.
            T skill = Skill<T>(name, token, state, "Body", cooldown, icon);
            skill.interruptPriority = InterruptPriority.PrioritySkill;
            skill.mustKeyPress = true;
            skill.isCombatSkill = false;
            return skill;
        }

        /// <summary>
        /// A null unlockable leaves the variant open from the start.
        /// </summary>
        private static SkillFamily.Variant Variant(SkillDef skill, UnlockableDef unlockable = null) =>
            new SkillFamily.Variant { skillDef = skill, unlockableDef = unlockable };

        /// <summary>
        /// The family is named from the prefab and slot, for example the prefab name followed by
        /// "UtilityFamily", and the slot on the body points at it.
        /// </summary>
        private static GenericSkill AddSlot(GameObject prefab, string name, params SkillFamily.Variant[] variants)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = prefab.name + name + "Family";
            family.variants = variants;
            Content.AddSkillFamily(family);
            GenericSkill slot = prefab.AddComponent<GenericSkill>();
            slot.skillName = name;
            slot._skillFamily = family;
            return slot;
        }

        private static void CreateSkills(GameObject prefab)
        {
            AssetBundle bundle = Modules.Asset.MainAssetBundle;
            float artilleryCooldown = BastionConfig.Stat(BastionConfig.artilleryCooldown, 12f);
            // A fresh BastionSkills is stored in the shared static before its fields are filled,
            // so FillStateDefs at the end sees every skill made below.
            BastionSkills s = BastionStaticValues.BastionSkillList = new BastionSkills();

            s.reconPrimary = Weapon<SkillDef>("BastionReconPrimary", "PRIMARY_RECON", typeof(Primary));
            s.reconSniperPrimary = Weapon<SkillDef>("BastionSniperPrimary", "PRIMARY_RECON_SNIPER", typeof(SniperPrimary), bundle.LoadAsset<Sprite>("iconSniper"));
            // The shotgun is held in a local only, for the primary slot below; FillStateDefs reads
            // nothing about it.
            SkillDef shotgun = Weapon<SkillDef>("BastionShotgunPrimary", "PRIMARY_RECON_SHOTGUN", typeof(ShotgunPrimary), bundle.LoadAsset<Sprite>("iconShotgun"));
            s.assaultPrimary = Weapon<SkillDef>("BastionAssaultPrimary", "PRIMARY_ASSAULT", typeof(AssaultPrimary));
            s.bombardPrimary = Weapon<SteppedSkillDef>("BastionBombardPrimary", "PRIMARY_BOMBARD", typeof(BombardPrimary), bundle.LoadAsset<Sprite>("iconBombard"));
            // Made with Skill, not Weapon, so it keeps normal stock rules: three shots, each
            // spends one, and rechargeStock 0 means the cooldown timer never gives any back.
            s.artilleryPrimary = Skill<SkillDef>("BastionArtilleryPrimary", "PRIMARY_ARTILLERY", typeof(ArtilleryPrimary), "Weapon", 0f, bundle.LoadAsset<Sprite>("iconArtillery"));
            s.artilleryPrimary.baseMaxStock = 3;
            s.artilleryPrimary.rechargeStock = 0;
            s.artilleryDronePrimary = Skill<SteppedSkillDef>("BastionArtilleryDronePrimary", "PRIMARY_DRONE", typeof(ArtilleryDronePrimary), "Weapon", 0f);
            s.artilleryDronePrimary.rechargeStock = 0;

            // Heal and grenade run on the "Weapon" machine but at PrioritySkill, so they can cut
            // into a primary that allows any interrupt.
            SkillDef heal = Skill<SkillDef>("BastionHealSelf", "SECONDARY_HEAL", typeof(HealSelf), "Weapon", 8f, bundle.LoadAsset<Sprite>("iconHeal"));
            heal.interruptPriority = InterruptPriority.PrioritySkill;
            SkillDef grenade = Skill<SkillDef>("BastionGrenade", "SECONDARY_GRENADE", typeof(BastionGrenadeAim), "Weapon", BastionConfig.Stat(BastionConfig.grenadeCooldown, 5f));
            grenade.interruptPriority = InterruptPriority.PrioritySkill;

            s.reconToAssault = Stance<BastionSkillDef>("BastionReconToAssault", "RECON_TO_ASSAULT", typeof(ReconToAssault), 1f);
            s.reconToBombard = Stance<BastionSkillDef>("BastionReconToBombard", "RECON_TO_BOMBARD", typeof(ReconToBombard), 1f, bundle.LoadAsset<Sprite>("iconBombard"));
            // Only the two entries into artillery from recon use the configured artillery cooldown
            // (12 by default); the other stance changes take 1 second or 0.5 seconds.
            s.reconToArtillery = Stance<BastionSkillDef>("BastionReconToArtillery", "ARTILLERY", typeof(ReconToArtillery), artilleryCooldown, bundle.LoadAsset<Sprite>("iconArtillery"));
            s.reconToDroneArtillery = Stance<BastionSkillDef>("BastionReconToDroneArtillery", "DRONE_ARTILLERY", typeof(ReconToDroneArtillery), artilleryCooldown);
            // The three ways back to recon share one token, so they show the same name and
            // description.
            s.assaultToRecon = Stance<BastionSkillDef>("BastionAssaultToRecon", "UTILITY_ASSAULTTORECON", typeof(AssaultToRecon), 0.5f);
            s.bombardToRecon = Stance<BastionSkillDef>("BastionBombardToRecon", "UTILITY_ASSAULTTORECON", typeof(BombardToRecon), 0.5f);
            s.artilleryToRecon = Stance<BastionSkillDef>("BastionArtilleryToRecon", "UTILITY_ASSAULTTORECON", typeof(ArtilleryToRecon), 0.5f);
            s.artilleryToAssault = Stance<BastionSkillDef>("BastionArtilleryToAssault", "RECON_TO_ASSAULT", typeof(ArtilleryToAssault), 0.5f);
            s.artilleryToBombard = Stance<BastionSkillDef>("BastionArtilleryToBombard", "RECON_TO_BOMBARD", typeof(ArtilleryToBombard), 0.5f);
            // Entering artillery from a turret stance uses ArtilleryEntryGateSkillDef, not
            // BastionSkillDef.
            s.assaultToArtillery = Stance<ArtilleryEntryGateSkillDef>("BastionAssaultToArtillery", "ARTILLERY", typeof(AssaultToArtillery), 0.5f);
            s.bombardToArtillery = Stance<ArtilleryEntryGateSkillDef>("BastionBombardToArtillery", "ARTILLERY", typeof(BombardToArtillery), 0.5f);

            SkillLocator locator = prefab.GetComponent<SkillLocator>();
            // Only the recon skills fill the loadout slots; the turret and artillery skills are
            // reached through TurretDef and ArtilleryDef instead.
            locator.primary = AddSlot(prefab, "Primary", Variant(s.reconPrimary), Variant(s.reconSniperPrimary, BastionUnlockables.SniperUnlock), Variant(shotgun, BastionUnlockables.ShotgunUnlock));
            locator.secondary = AddSlot(prefab, "Secondary", Variant(heal), Variant(grenade, BastionUnlockables.GrenadeUnlock));
            locator.utility = AddSlot(prefab, "Utility", Variant(s.reconToAssault), Variant(s.reconToBombard, BastionUnlockables.BombardUnlock));
            locator.special = AddSlot(prefab, "Special", Variant(s.reconToArtillery), Variant(s.reconToDroneArtillery, BastionUnlockables.DroneUnlock));
            // Sets the default stance sets, assault and the standard artillery primary, which stay
            // in place until a spawned BAS-10 refills them.
            BastionStaticValues.FillStateDefs(s.reconToAssault, s.reconToArtillery);
        }

        /// <summary>
        /// The seven skins, at the indices GanymedeFollower reads. Wire and kit parts are worn where the skin's
        /// art has them.
        /// </summary>
        private static void CreateSkins(CharacterModel model)
        {
            SkinnedMeshRenderer bodyRenderer = BodyRenderer(model);
            SkinDef Skin(string name, string token, UnlockableDef unlockable, params string[] wireGroups)
            {
                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                skin.name = name;
                skin.nameToken = token;
                skin.rootObject = model.gameObject;
                skin.rendererInfos = model.baseRendererInfos;
                // When the config unlocks all skins, the requirement is dropped for every skin.
                skin.unlockableDef = BastionConfig.unlockAllSkins.Value ? null : unlockable;
                // A skin uses its unlockable's achievement icon when there is one; otherwise, as
                // for the default skin, it gets a generated four-colour icon.
                skin.icon = unlockable && unlockable.achievementIcon ? unlockable.achievementIcon
                    : Skins.CreateSkinIcon(new Color(0.42f, 0.62f, 0.38f), new Color(0.72f, 0.7f, 0.62f), new Color(0.2f, 0.22f, 0.2f), new Color(0.55f, 0.5f, 0.4f));
                List<SkinDef.MeshReplacement> wire = new List<SkinDef.MeshReplacement>();
                // Each skinned renderer is tried against each wire group given; a replacement is
                // added only where BastionWireMesh returns a mesh, so the alloyed skin's four
                // groups can give a renderer zero to four entries.
                foreach (SkinnedMeshRenderer renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    foreach (string group in wireGroups)
                    {
                        Mesh mesh = BastionWireMesh.Get(renderer.sharedMesh, group);
                        if (mesh) wire.Add(new SkinDef.MeshReplacement { renderer = renderer, mesh = mesh });
                    }
                }
                skin.meshReplacements = wire.ToArray();
                return skin;
            }

            SkinDef alloyed = Skin("skinBastionAlloyed", prefix + "ALLOYED_SKIN_NAME", BastionUnlockables.DecompileSkinUnlock,
                BastionWireMesh.Armor, BastionWireMesh.Frame, BastionWireMesh.Weapon, BastionWireMesh.Optic);
            BastionTreads treads = model.GetComponent<BastionTreads>();
            // The alloyed tread mesh is added only when the treads component, its renderer and
            // that mesh all exist.
            if (treads && treads.treadRenderer && BastionTreads.GetMesh(true))
            {
                alloyed.meshReplacements = alloyed.meshReplacements.Append(new SkinDef.MeshReplacement { renderer = treads.treadRenderer, mesh = BastionTreads.GetMesh(true) }).ToArray();
            }
            SkinDef purge = Skin("skinBastionPurge", prefix + "PURGE_SKIN_NAME", BastionUnlockables.PurgeSkinUnlock, BastionWireMesh.Purge);
            purge.gameObjectActivations = PurgeKit(model, bodyRenderer);

            ModelSkinController skins = model.gameObject.AddComponent<ModelSkinController>();
            // The default skin has no unlockable and no wire groups, so it is always open and uses
            // the base meshes.
            skins.skins = new[]
            {
                Skin("skinBastionDefault", "DEFAULT_SKIN", null),
                Skin("skinBastionVeteran", prefix + "MASTERY_SKIN_NAME", BastionUnlockables.masterySkinUnlockableDef),
                Skin("skinBastionGilded", prefix + "GILDED_SKIN_NAME", BastionUnlockables.GildedSkinUnlock),
                alloyed,
                purge,
                Skin("skinBastionMeridian", prefix + "MERIDIAN_SKIN_NAME", BastionUnlockables.MeridianSkinUnlock, BastionWireMesh.Meridian),
                Skin("skinBastionHollow", prefix + "HOLLOW_SKIN_NAME", BastionUnlockables.HollowSkinUnlock,
                    BastionWireMesh.Hollow, BastionWireMesh.HollowTar, BastionWireMesh.HollowTarStow, BastionWireMesh.HollowFloat),
            };
        }

        /// <summary>
        /// The Roost skin's kit: one skinned part per piece, shown by that skin; stowed pieces hide while the
        /// head is collapsed.
        /// </summary>
        private static SkinDef.GameObjectActivation[] PurgeKit(CharacterModel model, SkinnedMeshRenderer body)
        {
            // A body with no shared mesh passes null bindposes to the kit builder.
            List<BastionPurgeKit.Piece> pieces = BastionPurgeKit.Get(BastionPurgeKit.BodyRecipe, body.sharedMesh ? body.sharedMesh.bindposes : null, body.localBounds);
            List<SkinDef.GameObjectActivation> activations = new List<SkinDef.GameObjectActivation>();
            // The stow component is added only when there is at least one piece; with none, the
            // loop never runs, so the null stow is not used.
            BastionPurgeStow stow = pieces.Count > 0 ? model.gameObject.AddComponent<BastionPurgeStow>() : null;
            foreach (BastionPurgeKit.Piece piece in pieces)
            {
                GameObject part = new GameObject("Purge" + piece.name);
                part.transform.SetParent(body.transform, false);
                // Each part starts inactive; the purge skin's activation list turns it on.
                part.SetActive(false);
                SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
                renderer.sharedMesh = piece.mesh;
                renderer.sharedMaterial = piece.material;
                // The part shares the body's bones and root bone, so it bends with the same
                // skeleton.
                renderer.bones = body.bones;
                renderer.rootBone = body.rootBone;
                renderer.localBounds = body.localBounds;
                if (piece.stow) stow.stowed.Add(renderer);
                activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true });
            }
            if (stow) stow.skeleton = body;
            return activations.ToArray();
        }
    }
}

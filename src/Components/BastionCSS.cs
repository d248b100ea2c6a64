/*
 * Character-select preview controller that, while enabled, pulses the preview model's emission
 * three times, plays a selection sound and then a ready tone, and copies the shown user's loadout
 * into static turret and artillery skill definitions. OnEnable takes a pooled Loadout, subscribes
 * to global loadout changes and queues a first Refresh. OnLoadoutChangedGlobal copies the user's
 * loadout and picks skills from the utility and special variants. OnDisable restores the emission,
 * unsubscribes and returns the pooled Loadout.
 */
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    public class BastionCSS : CharacterSelectSurvivorPreviewDisplayController
    {
        /// <summary>
        /// Taken from bodyPrefab, not the preview instance, so the utility and special families
        /// checked below are the prefab's.
        /// </summary>
        private SkillLocator skillLocator;
        private BodyIndex bastionBodyIndex;

        //selected-moment light pulse
        private const float PulseTime = 1.2f;
        private const float PulseBoost = 2.5f; //multiplies the lights' natural emission
        private Renderer momentRenderer;
        private Material momentMaterial;
        /// <summary>
        /// Emission read when momentMaterial was captured; every boost multiplies this value, so
        /// repeated calls scale from the original instead of compounding.
        /// </summary>
        private Color momentBaseColor;

        private void OnEnable()
        {
            skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // Pooled instance held until OnDisable hands it back; each matching loadout change
            // overwrites its contents.
            currentLoadout = Loadout.RequestInstance();
            bastionBodyIndex = BastionPlugin.bodyIndex;
            Log.Message($"BodyIndex {bastionBodyIndex}");
            NetworkUser.onLoadoutChangedGlobal += OnLoadoutChangedGlobal;
            // Queues a first sync for the next update instead of waiting for a loadout change
            // event.
            RoR2Application.onNextUpdate += Refresh;
            PlaySelectSound();
            StartCoroutine(SelectMoment());
        }

        //brighten the lights, hold, dim back, then play the charged-loadout tone so turret-on-hover can't double up
        private System.Collections.IEnumerator SelectMoment()
        {
            float time = 0f;
            while (time < PulseTime)
            {
                time += Time.deltaTime;
                // time / PulseTime * 3π spans one and a half sine periods, so t² peaks three
                // times: at time 0.2 t is 1 and the factor is 1 + 2.5 = 3.5, and at 0.4 t is 0 and
                // the factor is 1.
                float t = Mathf.Sin(time / PulseTime * 3f * Mathf.PI);
                SetLightBoost(1f + PulseBoost * t * t);
                yield return null;
            }
            // The last frame can overshoot PulseTime and leave a partial boost, so the factor is
            // set back to exactly 1.
            SetLightBoost(1f);
            yield return new WaitForSeconds(0.4f);
            // Falls back to this object when there is no main camera.
            GameObject soundTarget = Camera.main != null ? Camera.main.gameObject : gameObject;
            if (soundTarget)
            {
                Util.PlaySound("BAS10_ShotgunReady", soundTarget);
            }
        }

        private void SetLightBoost(float factor)
        {
            // The renderer is looked up once: the ChildLocator's "body" child first, then any
            // SkinnedMeshRenderer; with neither, the boost is skipped.
            if (!momentRenderer)
            {
                ChildLocator childLocator = GetComponentInChildren<ChildLocator>();
                Transform bodyTransform = childLocator ? childLocator.FindChild("body") : null;
                momentRenderer = bodyTransform ? bodyTransform.GetComponent<Renderer>() : null;
                if (!momentRenderer)
                {
                    momentRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                }
                if (!momentRenderer)
                {
                    return;
                }
            }
            // Renderer.material returns a per-renderer instance, so the tint stays off the shared
            // asset.
            Material material = momentRenderer.material;
            if (!material || BastionWireMesh.IsWireMaterial(material) || !material.HasProperty("_EmColor"))
            {
                return; 
            }
            // A different material instance, for example after a skin swap, has its base color
            // recaptured before it is scaled.
            if (material != momentMaterial)
            {
                momentMaterial = material;
                momentBaseColor = material.GetColor("_EmColor");
            }
            material.SetColor("_EmColor", momentBaseColor * factor);
        }

        private void RestoreLights()
        {
            // Only a material that was actually boosted gets its base color written back.
            if (momentMaterial != null)
            {
                momentMaterial.SetColor("_EmColor", momentBaseColor);
            }
            momentMaterial = null; //so we dont restore it and contaminate the preview SO to have dark back
        }

        private void PlaySelectSound()
        {
            GameObject soundTarget = Camera.main != null ? Camera.main.gameObject : gameObject;
            if (soundTarget)
            {
                Util.PlaySound("BAS10_Transform", soundTarget);
            }
        }

        private void OnDisable()
        {
            RestoreLights();
            NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChangedGlobal;
            // The field takes the return value of ReturnInstance, releasing the pooled Loadout.
            currentLoadout = Loadout.ReturnInstance(currentLoadout);
        }

        private void Refresh()
        {
            // `this` is checked first because the queued callback can run after the component is
            // destroyed; without a networkUser there is no loadout to read.
            if (this && this.networkUser)
            {
                Log.Message("Changed characters");
                OnLoadoutChangedGlobal(networkUser);
            }
        }

        private void OnLoadoutChangedGlobal(NetworkUser changedNetworkUser)
        {
            // BodyIndex.None means it isn't set up, so there's nothing to match variants
            // against.
            if (changedNetworkUser != networkUser || bastionBodyIndex == BodyIndex.None) //handles either local player or CSS dummy?
            {
                return;
            }
            Log.Message("Changed loadout");
            changedNetworkUser.networkLoadout.CopyLoadout(currentLoadout);   //cos not us personally

            //things are weird so we must do all variants ignoring config setting one, but as long as it spawns
            if (CharacterSelectSurvivorPreviewDisplayController.HasSkillVariantEnabled(currentLoadout,
                bastionBodyIndex,
                skillLocator.utility.skillFamily,
                BastionStaticValues.BastionSkillList.reconToAssault))
            {
                // These fields are static, so the chosen variant persists beyond this preview; a
                // family holds one variant, so only one of the two utility branches applies.
                BastionStaticValues.TurretDef.primary = BastionStaticValues.BastionSkillList.assaultPrimary;
                BastionStaticValues.TurretDef.utility = BastionStaticValues.BastionSkillList.assaultToRecon;
                BastionStaticValues.TurretDef.special = BastionStaticValues.BastionSkillList.assaultToArtillery;
                BastionStaticValues.ArtilleryDef.utility = BastionStaticValues.BastionSkillList.artilleryToAssault;
            }
            if (CharacterSelectSurvivorPreviewDisplayController.HasSkillVariantEnabled(currentLoadout,
                bastionBodyIndex,
                skillLocator.utility.skillFamily,
                BastionStaticValues.BastionSkillList.reconToBombard))
            {
                BastionStaticValues.TurretDef.primary = BastionStaticValues.BastionSkillList.bombardPrimary;
                BastionStaticValues.TurretDef.utility = BastionStaticValues.BastionSkillList.bombardToRecon;
                BastionStaticValues.TurretDef.special = BastionStaticValues.BastionSkillList.bombardToArtillery;
                BastionStaticValues.ArtilleryDef.utility = BastionStaticValues.BastionSkillList.artilleryToBombard;
            }

            if (CharacterSelectSurvivorPreviewDisplayController.HasSkillVariantEnabled(currentLoadout,
                bastionBodyIndex,
                skillLocator.special.skillFamily,
                BastionStaticValues.BastionSkillList.reconToArtillery))
            {
                // The special family picks ArtilleryDef's primary the same way, either the
                // standard artillery or the drone variant.
                BastionStaticValues.ArtilleryDef.primary = BastionStaticValues.BastionSkillList.artilleryPrimary;
            }
            if (CharacterSelectSurvivorPreviewDisplayController.HasSkillVariantEnabled(currentLoadout,
                bastionBodyIndex,
                skillLocator.special.skillFamily,
                BastionStaticValues.BastionSkillList.reconToDroneArtillery))
            {
                BastionStaticValues.ArtilleryDef.primary = BastionStaticValues.BastionSkillList.artilleryDronePrimary;
            }

            // Model visuals are deferred to the next update, after the static defs are set.
            RoR2Application.onNextUpdate += SetModelVisuals;
        }

        private void SetModelVisuals()
        {
            //we setup everything in the serialized primary family, so it updates
            //here we dont need to do anything. but for other mods its something like we do 3 swap everytime u change model?
        }
    }
}

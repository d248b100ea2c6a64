using UnityEngine;
using RoR2;
using BastionMod;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Attached to the purchase interactable that unlocks Bastion. Keeps the
    /// device's context prompt up to date for the local player, and when the
    /// device is used (it stops being available) plays the activation sequence
    /// once: a sound and effects, a perched Ganymede placed on the shoulder
    /// anchor, a short shake with trailing sparks, then the device settles.
    /// </summary>
    internal class BastionInteractableComponent : MonoBehaviour
    {
        private PurchaseInteraction purchaseInteraction;
        private bool wasAvailable;

        // Sequence state, ticked independently once it starts.
        private bool perched;
        private bool activating;
        private float activationClock;
        private float sparkTrailClock;
        private Vector3 restPosition;
        private Quaternion restRotation;
        private const float activationDelay = 0.5f; // sparks fire this long after
        private const float trailDuration = 1.4f;   // shake window before it settles

        // Context prompt refresh, on a half-second cadence.
        private float contextPromptClock;

        private void Start()
        {
            purchaseInteraction = GetComponent<PurchaseInteraction>();
            // Seeded from the current state, so a device that is already unavailable at Start
            // never plays the sequence.
            wasAvailable = purchaseInteraction && purchaseInteraction.available;
        }

        private void Update()
        {
            // Activation is ticked before the perched return so it keeps running after being
            // triggered.
            if (activating)
            {
                AdvanceActivation();
            }

            // Once perched, prompt refreshes and availability checks stop for good, so the
            // sequence plays only once.
            if (perched || !purchaseInteraction)
            {
                return;
            }

            UpdateContextPrompt();

            bool available = purchaseInteraction.available;
            // This fires only on the available-to-unavailable transition.
            if (wasAvailable && !available)
            {
                perched = true;
                activating = true;
                activationClock = 0f;
            }
            wasAvailable = available;
        }

        private void UpdateContextPrompt()
        {
            contextPromptClock -= Time.deltaTime;
            if (contextPromptClock > 0f) return;
            // The first call runs at once because the clock starts at 0.
            contextPromptClock = 0.5f;

            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody localBody = user?.cachedBody;
            // This is the fallback when there is no local body. Otherwise the checks run in
            // priority order: Bastion body, then a permanent Ganymede item, then the unlock.
            string token = "LOCKEDBAS10_CONTEXT_NEEDBIRD";
            if (localBody)
            {
                if (localBody.bodyIndex == BastionPlugin.bodyIndex)
                {
                    token = "LOCKEDBAS10_CONTEXT";
                }
                else if (localBody.inventory && BastionItems.ganymedeItem != null
                    && localBody.inventory.GetItemCountPermanent(BastionItems.ganymedeItem) > 0)
                {
                    token = "LOCKEDBAS10_CONTEXT_OFFER";
                }
                else if (BastionItems.HasBastionUnlocked(localBody))
                {
                    token = "LOCKEDBAS10_CONTEXT";
                }
            }
            // The token is written only when it changes.
            if (purchaseInteraction.contextToken != token)
                purchaseInteraction.contextToken = token;
        }

        // At +activationDelay the sound and effects fire and the perch is
        // spawned; for the next trailDuration seconds sparks trail off the
        // device while it shakes in place, easing out before it settles back
        // to its rest pose.
        private void AdvanceActivation()
        {
            float previous = activationClock;
            activationClock += Time.deltaTime;

            // The crossing test fires once even if a single frame jumps past the delay.
            if (previous < activationDelay && activationClock >= activationDelay)
            {
                RoR2.Util.PlaySound("BAS10_Transform", gameObject);
                SpawnEffectAt(BastionAssets.activateEffect, 1.5f);
                SpawnEffectAt(BastionAssets.sparksEffect, 2f);
                SpawnPerch();
                // The rest pose is captured before any shake so it can be restored exactly.
                restPosition = transform.position;
                restRotation = transform.rotation;
            }
            else if (activationClock >= activationDelay && activationClock < activationDelay + trailDuration)
            {
                // Sparks fire every 0.18 s, about 7 bursts over the 1.4 s window.
                sparkTrailClock += Time.deltaTime;
                if (sparkTrailClock >= 0.18f)
                {
                    sparkTrailClock = 0f;
                    SpawnEffectAt(BastionAssets.sparksEffect, 1f);
                }

                // Shake in place, scaling down as the device settles.
                float t = 1f - (activationClock - activationDelay) / trailDuration;
                // t falls from 1 to 0 across the window. The shake starts at 0.05 units and 3
                // degrees; halfway through it is 0.025 and 1.5.
                transform.position = restPosition + Random.insideUnitSphere * (0.05f * t);
                transform.rotation = restRotation * Quaternion.Euler(Random.insideUnitSphere * (3f * t));
            }

            // This can run in the same frame as the firing branch when a long frame spans both
            // thresholds, so the device ends at rest either way.
            if (activationClock >= activationDelay + trailDuration)
            {
                transform.position = restPosition;
                transform.rotation = restRotation;
                activating = false;
            }
        }

        // Local spawn, not networked.
        private void SpawnEffectAt(GameObject effect, float scale)
        {
            if (effect == null) return;

            // By default effects spawn 1.5 units above the pivot, unless a "Head" exists anywhere
            // under the device.
            Vector3 origin = transform.position + Vector3.up * 1.5f;
            Transform headMarker = FindDeep(transform, "Head");
            if (headMarker != null) origin = headMarker.position;

            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = origin,
                scale = scale
            }, false);
        }

        // Places Ganymede on the device's right shoulder anchor with her
        // colliders off, turned around, and her animator set up to play the
        // perch controller right away.
        private void SpawnPerch()
        {
            if (BastionAssets.ganymedePrefab == null) return;

            // Parented to the device, so the perch moves with the shake.
            GameObject perch = Instantiate(BastionAssets.ganymedePrefab, transform);

            foreach (Collider col in perch.GetComponentsInChildren<Collider>(true))
            {
                col.enabled = false; // she must never bump Bastion
            }

            Transform shoulder = FindDeep(transform, "Shoulder.R");
            if (shoulder != null)
            {
                perch.AddComponent<GanymedePerchRider>().anchor = shoulder;
                perch.transform.position = shoulder.position + Vector3.up * 0.1f;
            }
            else
            {
                // Without a shoulder, this fixed offset is in the device's local space.
                perch.transform.localPosition = new Vector3(0.45f, 1.42f, 0.15f);
            }

            // The 180 degree yaw relative to the device applies in both branches.
            perch.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            Animator animator = perch.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                RuntimeAnimatorController perchController = BastionAssets.ganymedePerchController != null
                    ? BastionAssets.ganymedePerchController
                    : BastionAssets.ganymedeController;
                if (perchController != null)
                {
                    animator.runtimeAnimatorController = perchController;
                }
                // AlwaysAnimate keeps the perch animating when it is not visible.
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                animator.applyRootMotion = false;
                // Rebind and Update(0) apply the new controller's first pose immediately instead
                // of a frame later.
                animator.Rebind();
                animator.Update(0f);
            }
        }

        private static Transform FindDeep(Transform root, string childName)
        {
            // Depth-first search; the root is checked first and the first match in child order
            // wins.
            if (root.name == childName) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindDeep(root.GetChild(i), childName);
                if (found != null) return found;
            }
            return null;
        }
    }
}

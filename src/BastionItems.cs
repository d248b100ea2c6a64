/*
 * Defines the Ganymede companion item, renders its pickup icon when the item is created, and hooks
 * game events so the item both unlocks a purchasable interactable and grants stats. For any
 * interactable carrying BastionInteractableComponent, the purchase hooks let a body afford it if
 * it is the Bastion body, has the character unlock, or holds a permanent Ganymede. After the
 * purchase, a non-Bastion buyer loses one Ganymede and the server closes the interactable. Each
 * stack adds flat stats through RecalculateStatsAPI. At body start, the server gives each Bastion
 * master one Ganymede per run, and player or item-holding bodies get a GanymedeFollower.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using On;
using BastionMod.Survivors.Bastion.Components;
using ILogger = BastionMod.Log;

namespace BastionMod.Survivors.Bastion {
    public static class BastionItems {
        /// <summary>
        /// Set by Init; every hook below checks it for null and then skips its Ganymede logic.
        /// </summary>
        public static ItemDef ganymedeItem;

        /// <summary>
        /// Guards the subscriptions, so a repeated Init builds and registers a fresh ItemDef but
        /// never attaches any handler twice.
        /// </summary>
        private static bool hooked;

        // item icon
        private const int iconSize = 256;
        /// <summary>
        /// Rotation of the posed bird about the vertical axis, in degrees.
        /// </summary>
        private const float iconYaw = 70f;
        private const float iconZoom = 1f;        // bird fills the icon frame
        /// <summary>
        /// Seconds the animator is stepped after rebinding, which picks the idle frame that gets
        /// captured.
        /// </summary>
        private const float iconPoseTime = 0.2f;
        private const float iconLightIntensity = 1.4f;

        /// <summary>
        /// Makes the Jade Thrinch, and on the first call hooks every handler below.
        /// </summary>
        public static void Init() {
            ganymedeItem = ScriptableObject.CreateInstance<ItemDef>();
            ganymedeItem.name = "BastionGanymede";
            ganymedeItem.nameToken = "BASTION_GANYMEDE_NAME";
            ganymedeItem.pickupToken = "BASTION_GANYMEDE_PICKUP";
            ganymedeItem.descriptionToken = "BASTION_GANYMEDE_DESC";
            ganymedeItem.loreToken = "BASTION_GANYMEDE_LORE";
            ganymedeItem.tier = ItemTier.NoTier;
            ganymedeItem.pickupModelPrefab = BastionAssets.ganymedePrefab;
            // RenderIconFromPrefab returns null when the prefab is missing or the render throws,
            // so the item can register with no icon.
            ganymedeItem.pickupIconSprite = RenderIconFromPrefab(BastionAssets.ganymedePrefab);
            Modules.Content.AddItemDef(ganymedeItem);

            if (hooked) {
                return;
            }

            hooked = true;
            On.RoR2.PurchaseInteraction.CanBeAffordedByInteractor += CanAffordBastionUnlock;
            On.RoR2.PurchaseInteraction.OnInteractionBegin += GateBastionUnlock;
            On.RoR2.Chat.AddMessage_string += SwallowBirdPingChat;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            Run.onRunStartGlobal += OnRunStartGlobal;
            CharacterBody.onBodyStartGlobal += OnBodyStartGlobal;
        }

        /// <summary>
        /// Replaces the affordability test only for interactables with
        /// BastionInteractableComponent; all others go to the original. The tests run in order:
        /// Bastion body, then character unlock, then a permanent Ganymede. A null activator, or one
        /// with no CharacterBody, fails all three.
        /// </summary>
        private static bool CanAffordBastionUnlock(On.RoR2.PurchaseInteraction.orig_CanBeAffordedByInteractor orig,
            PurchaseInteraction self, Interactor activator) {
            if (self && self.GetComponent<Components.BastionInteractableComponent>()) {
                CharacterBody activatorBody = activator ? activator.GetComponent<CharacterBody>() : null;
                if (activatorBody && activatorBody.bodyIndex == BastionPlugin.bodyIndex) {
                    return true;
                }

                if (HasBastionUnlocked(activatorBody)) {
                    return true;
                }

                // Only permanent stacks count, which matches the permanent removal in
                // GateBastionUnlock.
                return activatorBody && activatorBody.inventory && ganymedeItem != null &&
                       activatorBody.inventory.GetItemCountPermanent(ganymedeItem) > 0;
            }

            return orig(self, activator);
        }

        /// <summary>
        /// While GanymedeFollower's flag is set, every plain-string chat message is dropped, not
        /// just ping text.
        /// </summary>
        private static void SwallowBirdPingChat(On.RoR2.Chat.orig_AddMessage_string orig, string message) {
            if (Components.GanymedeFollower.SuppressVanillaPingChat) {
                return;
            }

            orig(message);
        }

        /// <summary>
        /// Resolves the body's NetworkUser, so a body with no user, a null body, or a missing
        /// unlockable all return false.
        /// </summary>
        internal static bool HasBastionUnlocked(CharacterBody body) {
            if (!body || BastionUnlockables.CharacterUnlock == null) {
                return false;
            }

            NetworkUser user = Util.LookUpBodyNetworkUser(body);
            return user != null && user.unlockables.Contains(BastionUnlockables.CharacterUnlock);
        }

        /// <summary>
        /// The component check and body lookup run before orig, and the item removal and closing
        /// run after it, so the purchase itself completes first.
        /// </summary>
        private static void GateBastionUnlock(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig,
            RoR2.PurchaseInteraction self, RoR2.Interactor activator) {
            bool bastionUnlock = self && self.GetComponent<Components.BastionInteractableComponent>();
            CharacterBody body = bastionUnlock && activator
                ? activator.GetComponent<CharacterBody>() : null;

            orig(self, activator);

            if (bastionUnlock) {
                // Bastion starts with the Gany, so he never consumes one.
                if (body && body.bodyIndex != BastionPlugin.bodyIndex &&
                    body.inventory && ganymedeItem != null &&
                    body.inventory.GetItemCountPermanent(ganymedeItem) > 0) {
                    // Exactly one stack is taken per purchase, even when the buyer holds several.
                    body.inventory.RemoveItemPermanent(ganymedeItem, 1);
                }

                if (NetworkServer.active) {
                    // Only the server changes availability, which closes the interactable after
                    // one successful interaction.
                    self.SetAvailable(false);
                }
            }
        }

        /// <summary>
        /// Stats scale linearly with the stack count: for example, 3 stacks add 3 regen, 15 armor,
        /// 6 damage, 60 health, 1.2 move speed and 0.12 attack speed.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args) {
            if (!sender || !sender.inventory || ganymedeItem == null) {
                return;
            }

            int stack = sender.inventory.GetItemCount(ganymedeItem);
            if (stack <= 0) {
                return;
            }

            args.baseRegenAdd += 1 * stack;
            args.armorAdd += 5 * stack;
            args.baseDamageAdd += 2 * stack;
            args.baseHealthAdd += 20 * stack;
            args.baseMoveSpeedAdd += 0.4f * stack;
            args.baseAttackSpeedAdd += 0.04f * stack;
        }

        /// <summary>
        /// Poses a copy of the prefab and photographs it with a throwaway camera.
        /// </summary>
        private static Sprite RenderIconFromPrefab(GameObject prefab) {
            if (prefab == null) {
                return null;
            }

            GameObject rig = null;
            RenderTexture tex = null;
            // Saved so the finally block can restore the render target that was active before the
            // readback changed it.
            RenderTexture oldActive = RenderTexture.active;
            try {
                rig = new GameObject("GanymedeIconRig");
                rig.transform.position = new Vector3(0f, 6000f, 0f);   // far above the play area
                // Parented to the rig, so destroying the rig in finally removes the bird, camera
                // and light together.
                GameObject bird = UnityEngine.Object.Instantiate(prefab, rig.transform);
                bird.transform.localPosition = Vector3.zero;
                bird.transform.localRotation = Quaternion.Euler(0f, iconYaw, 0f);

                // Swap in the plain idle controller and evaluate it at a fixed pose time.
                Animator birdAnimator = bird.GetComponentInChildren<Animator>();
                if (birdAnimator != null && BastionAssets.ganymedeController != null) {
                    birdAnimator.runtimeAnimatorController = BastionAssets.ganymedeController;
                    // Rebind resets the animator onto the new controller, and Update then steps it
                    // iconPoseTime seconds forward.
                    birdAnimator.Rebind();
                    birdAnimator.Update(iconPoseTime);
                }

                // Measured after posing, so the framing fits the posed mesh rather than the
                // prefab's rest pose.
                Bounds bounds = ComputeRendererBounds(bird);

                // Frame the bird's bounding box with an orthographic camera looking down +Z.
                GameObject camObj = new GameObject("GanymedeIconCam");
                Camera cam = camObj.AddComponent<Camera>();
                cam.transform.parent = rig.transform;
                // Disabled so it never draws on its own each frame; it renders only on the
                // explicit Render call below.
                cam.enabled = false;
                cam.orthographic = true;
                // Orthographic size is half the view height, so the largest extent fits the whole
                // box: extents 0.4, 0.6 and 0.5 give size 0.6 and a 1.2-unit square view.
                cam.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z) * iconZoom;
                cam.clearFlags = CameraClearFlags.SolidColor;
                // Zero alpha, kept by the ARGB32 target, leaves the icon's empty area transparent.
                cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
                cam.nearClipPlane = 0.01f;
                cam.farClipPlane = 5000f;
                // Backed 100 units along -Z and raised by 35% of the half-height before aiming at
                // the center, so the view tilts slightly down.
                cam.transform.position = bounds.center + new Vector3(0f, bounds.extents.y * 0.35f, -100f);
                cam.transform.LookAt(bounds.center);

                // A directional light of its own so the icon is lit.
                GameObject lightObj = new GameObject("GanymedeIconLight");
                Light iconLight = lightObj.AddComponent<Light>();
                iconLight.transform.parent = rig.transform;
                iconLight.type = LightType.Directional;
                iconLight.transform.rotation = Quaternion.Euler(35f, 35f, 0f);
                iconLight.intensity = iconLightIntensity;

                tex = RenderTexture.GetTemporary(iconSize, iconSize, 16, RenderTextureFormat.ARGB32);
                cam.targetTexture = tex;
                cam.Render();

                // ReadPixels copies from the active render texture, so tex must be made active
                // first.
                RenderTexture.active = tex;
                Texture2D icon2D = new Texture2D(iconSize, iconSize, TextureFormat.RGBA32, false);
                icon2D.ReadPixels(new Rect(0f, 0f, iconSize, iconSize), 0, 0);
                // Apply uploads the copied pixels so the sprite shows them.
                icon2D.Apply();
                // Detached before finally releases the temporary texture.
                cam.targetTexture = null;

                return Sprite.Create(icon2D, new Rect(0f, 0f, iconSize, iconSize), new Vector2(0.5f, 0.5f));
            } catch (Exception e) {
                Log.Error($"Ganymede icon render failed: {e}");
                return null;
            } finally {
                RenderTexture.active = oldActive;
                if (tex != null) {
                    RenderTexture.ReleaseTemporary(tex);
                }

                if (rig != null) {
                    // Object.Destroy defers removal to the end of the frame, which is after the
                    // render and readback are already done.
                    UnityEngine.Object.Destroy(rig);
                }
            }
        }

        /// <summary>
        /// Unions the world bounds of every mesh and skinned-mesh renderer under go and ignores all
        /// other renderer kinds. With none found, it returns a unit cube at go's position, so the
        /// camera size becomes 0.5 rather than zero.
        /// </summary>
        private static Bounds ComputeRendererBounds(GameObject go) {
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            bool found = false;
            Bounds result = new Bounds(go.transform.position, Vector3.zero);
            foreach (Renderer renderer in renderers) {
                if (!(renderer is SkinnedMeshRenderer || renderer is MeshRenderer)) {
                    continue;
                }
                if (renderer is SkinnedMeshRenderer smr) {
                    // Lets the skinned renderer work out its bounds from the current bones even
                    // though it is not on screen.
                    smr.updateWhenOffscreen = true;
                }

                if (!found) {
                    // The first renderer replaces the zero-size placeholder, so go's pivot
                    // position is not folded into the box.
                    result = renderer.bounds;
                    found = true;
                } else {
                    result.Encapsulate(renderer.bounds);
                }
            }

            if (!found) {
                return new Bounds(go.transform.position, Vector3.one);
            }

            return result;
        }

        /// <summary>
        /// Keys are master instance IDs, or body IDs when there is no master; each key gets at most
        /// one starting Ganymede per run.
        /// </summary>
        private static readonly HashSet<int> grantedStartingBirdMasterIds = new HashSet<int>();

        private static void OnRunStartGlobal(Run run) {
            // Cleared at run start so the next run grants the starting item again.
            grantedStartingBirdMasterIds.Clear();
        }

        private static void OnBodyStartGlobal(CharacterBody body) {
            if (!body) {
                return;
            }

            bool follower = body.inventory && ganymedeItem != null && body.inventory.GetItemCount(ganymedeItem) > 0;
            if (NetworkServer.active && body.inventory && ganymedeItem != null &&
                body.bodyIndex == BastionPlugin.bodyIndex && !follower) {
                CharacterMaster master = body.master;
                // A respawned Bastion keeps the same master key, so it is not given a second bird
                // in the same run.
                int masterKey = master ? master.GetInstanceID() : body.GetInstanceID();
                if (grantedStartingBirdMasterIds.Add(masterKey)) {
                    body.inventory.GiveItem(ganymedeItem, 1);
                    // Set here because the count read above was taken before this gift.
                    follower = true;
                }
            }

            // A follower is added at most once per body, for any player body or any body holding
            // the item.
            if ((body.isPlayerControlled || follower) && !body.GetComponent<GanymedeFollower>()) {
                body.gameObject.AddComponent<GanymedeFollower>();
            }
        }
    }
}

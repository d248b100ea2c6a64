/*
 * Gives a body holding the Ganymede item one companion bird while its item count is above zero,
 * rechecked on each inventory change. Update drives the bird through sweepPhase: it hovers beside
 * the body or lands on an emote perch. When sweepCooldown runs out it targets the nearest plate or
 * available interactable 15 to 60 units away, flies there, pings it or holds the plate with a
 * trigger collider, then returns; more stacks shorten the wait. Spawning recolors the bird for
 * some Bastion skins through a static per-skin cache, and pings appear only for the first local
 * user's own body.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Spawns the Ganymede bird for a body holding the item, keeps it hovering beside the body and
    /// periodically sends it to ping a nearby interactable or hold down a nearby pressure plate.
    /// </summary>
    public class GanymedeFollower : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        private Transform birdTransform;
        private float bobTimer;
        /// <summary>
        /// Records whether onInventoryChanged was hooked, so OnDestroy only unhooks what Start
        /// added.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Velocity carried between frames by SmoothDamp while hovering; it is zeroed while
        /// perching so hovering resumes without a stale push.
        /// </summary>
        private Vector3 followVel;

        // --- Sweep state ---
        // Sweep phases: 0 = hovering, 1 = flying to target, 2 = holding over target, 3 = returning
        private int sweepPhase;
        /// <summary>
        /// When a sweep starts exactly one of sweepInteraction and sweepPlate is set and the other
        /// cleared; phase 1 and phase 2 branch on whether sweepPlate is non-null.
        /// </summary>
        private RoR2.PurchaseInteraction sweepInteraction;
        private RoR2.PressurePlateController sweepPlate;
        /// <summary>
        /// Trigger object created on arrival at a plate and destroyed when the hold ends, when the
        /// return finishes, or on despawn.
        /// </summary>
        private GameObject platePresser;
        /// <summary>
        /// Seconds left before the next target search; it only counts down in phase 0.
        /// </summary>
        private float sweepCooldown;
        /// <summary>
        /// Seconds spent in the current non-hover phase, reset at every phase change and compared
        /// with the hold and timeout limits.
        /// </summary>
        private float sweepClock;

        private const float hoverHeight = 3f;
        private const float baseSweepInterval = 30f;
        /// <summary>
        /// Distances are compared squared: a target counts only when its squared distance is at
        /// least 225 (15 units) and below 3600 (60 units).
        /// </summary>
        private const float sweepMinRange = 15f;
        private const float sweepMaxRange = 60f;
        private const float flySpeed = 10f;
        private const float arriveDist = 2.5f;
        private const float lingerDuration = 1f;
        private const float plateHoldDuration = 10f;
        /// <summary>
        /// Caps both the outbound flight and the return trip at 20 seconds, so an unreachable
        /// target or a fleeing body ends the sweep anyway.
        /// </summary>
        private const float maxSweepDuration = 20f;

        private Animator birdAnimator;

        /// <summary>
        /// Compared against the body's skinIndex; RecolorsBird accepts only Veteran, Gilded and
        /// Purge.
        /// </summary>
        internal const int VeteranSkinIndex = 1;
        internal const int GildedSkinIndex = 2;
        internal const int PurgeSkinIndex = 4;
        internal const int MeridianSkinIndex = 5;
        internal const int HollowSkinIndex = 6;

        private BastionEmotePlayer emotePlayer;
        /// <summary>
        /// Last perch state sent to the animator, so the cross-fade fires only when the state
        /// changes rather than every frame.
        /// </summary>
        private bool perchedForEmote;
        /// <summary>
        /// Perch approach speed runs from emoteLandSpeed at the perch up to emoteFlySpeed at 1.5
        /// units or more away.
        /// </summary>
        private const float emoteFlySpeed = 4.5f;
        private const float emoteLandSpeed = 1.2f;

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        void Start()
        {
            // On an object without a CharacterBody no hook is made and Refresh sees a count of
            // zero, so no bird appears.
            body = GetComponent<RoR2.CharacterBody>();
            if (body)
            {
                body.onInventoryChanged += OnInventoryChanged;
                subscribed = true;
            }
            // The first target search comes a full 30 seconds after start.
            sweepCooldown = baseSweepInterval;
            Refresh();
        }

        void OnInventoryChanged()
        {
            Refresh();
        }

        int GanymedeCount()
        {
            // Returns zero when the body, its inventory or the item definition is missing, which
            // Refresh treats as not holding the item.
            return body && body.inventory && BastionItems.ganymedeItem != null
                ? body.inventory.GetItemCount(BastionItems.ganymedeItem) : 0;
        }

        void Refresh()
        {
            int count = GanymedeCount();
            // Only the change across zero matters: extra stacks spawn no extra bird and only raise
            // flockSize in Update.
            if (count > 0 && birdTransform == null)
                SpawnBird();
            else if (count <= 0 && birdTransform != null)
                DespawnBird();
        }

        void SpawnBird()
        {
            // Without the prefab nothing spawns and birdTransform stays null, so Update idles and
            // the next inventory change tries again.
            if (BastionAssets.ganymedePrefab == null) return;

            GameObject birdObject = Instantiate(BastionAssets.ganymedePrefab);
            // No physics: disable every collider so the bird never displaces anything.
            foreach (Collider col in birdObject.GetComponentsInChildren<Collider>(true))
                col.enabled = false;

            birdTransform = birdObject.transform;
            // Placing the bird above the body first keeps the opening SmoothDamp frames from
            // flying in from wherever the prefab was positioned.
            if (body)
                birdTransform.position = body.corePosition + Vector3.up * hoverHeight;

            // Drive the bird with its own flap controller.
            birdAnimator = birdObject.GetComponentInChildren<Animator>();
            if (birdAnimator != null)
            {
                if (BastionAssets.ganymedeController != null)
                    birdAnimator.runtimeAnimatorController = BastionAssets.ganymedeController;
                // AlwaysAnimate keeps the flap loop running while the bird is off screen, and
                // Rebind plus Update(0) evaluate the swapped controller immediately.
                birdAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                birdAnimator.applyRootMotion = false;
                birdAnimator.Rebind();
                birdAnimator.Update(0f);
            }

            // Recolor the bird material to match the active Bastion's skin.
            ApplyBirdSkinTint(birdObject);
        }

        /// <summary>Recolored bird materials, cached per Bastion skin index.</summary>
        static readonly Dictionary<int, Material> tintedBirdMaterials = new Dictionary<int, Material>();

        /// <summary>
        /// Only Veteran (1), Gilded (2) and Purge (4) recolor; every other skin keeps the prefab's
        /// gold material.
        /// </summary>
        static bool RecolorsBird(int skinIndex)
        {
            return skinIndex == VeteranSkinIndex || skinIndex == GildedSkinIndex || skinIndex == PurgeSkinIndex;
        }

        /// <summary>
        /// The recolored overlay material for a Bastion skin, or the unchanged base material when
        /// the skin keeps the gold bird.
        /// </summary>
        internal static Material GetTintedBirdMaterial(int skinIndex, Material baseMaterial)
        {
            // The cache is keyed by skin index alone, so the first base material seen for a skin
            // fixes the copy every later caller gets, whatever material they pass.
            if (!RecolorsBird(skinIndex) || baseMaterial == null) return baseMaterial;
            if (!tintedBirdMaterials.TryGetValue(skinIndex, out Material tinted))
            {
                // Veteran selects the amber branch and Purge the vulture branch; Gilded passes
                // false for both and gets the bronze branch.
                tinted = BuildRecoloredBirdMaterial(baseMaterial, skinIndex == VeteranSkinIndex, skinIndex == PurgeSkinIndex);
                tintedBirdMaterials[skinIndex] = tinted;
            }
            return tinted;
        }

        /// <summary>Recolors the spawned bird's material to the owning Bastion's skin color.</summary>
        void ApplyBirdSkinTint(GameObject birdObject)
        {
            // Only bodies with the Bastion body index are tinted; any other carrier of the item
            // keeps the gold bird.
            if (!body || body.bodyIndex != BastionPlugin.bodyIndex) return;
            int skinIndex = (int)body.skinIndex;
            if (!RecolorsBird(skinIndex)) return;

            Renderer renderer = birdObject.GetComponentInChildren<Renderer>();
            if (!renderer || renderer.sharedMaterial == null) return;
            Material tinted = GetTintedBirdMaterial(skinIndex, renderer.sharedMaterial);
            // A null result leaves the prefab material in place; Purge additionally hands the
            // renderer to BastionBabyVulture.Set.
            if (tinted) renderer.material = tinted;
            if (skinIndex == PurgeSkinIndex) BastionBabyVulture.Set(renderer, true);
        }

        /// <summary>
        /// Builds a copy of the gold bird material recolored for a Bastion skin:
        /// <list type="bullet">
        /// <item>Purge blends the gold band from a pale cool highlight into a dim blue-grey shadow.</item>
        /// <item>Veteran steers the upper gold hue band toward a deeper amber.</item>
        /// <item>Gilded shifts the gold hue band toward bronze.</item>
        /// </list>
        /// The normal/specular maps are left untouched.
        /// </summary>
        static Material BuildRecoloredBirdMaterial(Material baseMaterial, bool amber, bool vulture)
        {
            // The Material constructor copies shader and properties from the base, which is how
            // the normal and specular maps carry over; only _MainTex is replaced below.
            Material tinted = new Material(baseMaterial);
            tinted.name = baseMaterial.name + (vulture ? "Vulture" : (amber ? "Ganymede" : "Gold"));

            // Read the base texture back through a temp RenderTexture so the source can be
            // non-readable.
            Texture baseTex = baseMaterial.HasProperty("_MainTex") ? baseMaterial.GetTexture("_MainTex") : null;
            // Without a main texture the copy is returned unrecolored, and GetTintedBirdMaterial
            // still caches it for that skin.
            if (baseTex == null) return tinted;

            // Blit draws the texture into a temporary render target, and ReadPixels copies from
            // whichever RenderTexture is active, hence rt is made active, the previous target
            // restored afterwards, and the temporary released.
            RenderTexture rt = RenderTexture.GetTemporary(baseTex.width, baseTex.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(baseTex, rt);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = rt;
            // Created with mipmaps, so the Apply calls also rebuild the mip chain from the edited
            // pixels.
            Texture2D source = new Texture2D(baseTex.width, baseTex.height, TextureFormat.RGBA32, true);
            source.ReadPixels(new Rect(0, 0, baseTex.width, baseTex.height), 0, 0);
            source.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);

            // Only saturated gold (S > 0.12) in the hue band up to 0.5 is recolored; dark and
            // white areas pass through untouched.
            Color[] pixels = source.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                // Hue, saturation and value all come back in the 0 to 1 range; every threshold
                // below is on that scale.
                Color.RGBToHSV(pixels[i], out float h, out float s, out float v);
                if (vulture)
                {
                    // Blend from a pale cool highlight to a dim blue-grey shadow across the gold band.
                    if (s <= 0.12f || h > 0.5f) continue;
                    // Worked example: a gold pixel at H 0.12 gives norm 0.5 and lands halfway
                    // between highlight and shadow; H 0.135 or above takes the full shadow, H
                    // 0.105 or below the full highlight.
                    float norm = Mathf.Clamp01(Mathf.InverseLerp(0.105f, 0.135f, h));
                    // lift rises from 0 at H 0.15 to 1 at H 0.35, brightening the shadow from 30%
                    // to 46% of the source value while its saturation drops from 0.30 to 0.22.
                    float lift = Mathf.Clamp01(Mathf.InverseLerp(0.15f, 0.35f, h));
                    const float shadowHue = 0.55f;
                    float shadowS = Mathf.Lerp(0.30f, 0.22f, lift);
                    Color shadow = Color.HSVToRGB(shadowHue, shadowS, Mathf.Min(1f, v * Mathf.Lerp(0.30f, 0.46f, lift)));
                    // The highlight is an almost white blue at 130% of the source value, capped at
                    // 1.
                    Color highlight = Color.HSVToRGB(0.66f, 0.07f, Mathf.Min(1f, v * 1.3f));
                    Color wild = Color.Lerp(highlight, shadow, norm);
                    // Alpha is copied from the source pixel in every branch, so transparency in
                    // the texture is kept.
                    wild.a = pixels[i].a;
                    pixels[i] = wild;
                    continue;
                }
                // Amber also leaves strongly saturated pixels (S 0.9 and up) and hues at or below
                // 0.105 unchanged, then blends each remaining pixel toward a steered color by a
                // smoothed weight t.
                if (amber)
                {
                    // Only the mid-saturation gold above H 0.105 steers amber.
                    if (s <= 0.12f || s >= 0.9f || h <= 0.105f || h > 0.5f) continue;
                    // Steer the gold hue band toward amber and deepen it.
                    float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.105f, 0.135f, h));
                    float lift = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.15f, 0.35f, h));
                    // Worked example for t: H 0.12 stays at 0.5, while H 0.11 gives a raw 0.167
                    // that smooths to about 0.074, so the band edge barely moves. The target is
                    // hue 0.135, saturation min(0.7, 1.6S) and 1.2 times the value at lift 0, up
                    // to hue 0.15, saturation 0.82 and 1.42 times the value at lift 1, capped at
                    // 1.
                    Color steered = Color.HSVToRGB(
                        Mathf.Lerp(0.135f, 0.15f, lift),
                        Mathf.Lerp(Mathf.Min(0.7f, s * 1.6f), 0.82f, lift),
                        Mathf.Min(1f, v * Mathf.Lerp(1.2f, 1.42f, lift)));
                    Color blend = Color.Lerp(pixels[i], steered, t);
                    blend.a = pixels[i].a;
                    pixels[i] = blend;
                    continue;
                }
                // Bronze starts at H 0.13, not 0.105. Worked example: H 0.275 sits halfway through
                // 0.15..0.40 and maps to hue 0.125; H up to 0.15 maps to 0.10, H 0.40 or above to
                // 0.15; saturation rises 10%, capped at 1.
                if (s <= 0.12f || h < 0.13f || h > 0.5f) continue;
                // Steer the gold hue band (0.13..0.5) toward bronze; brightness is kept as is.
                Color bronzed = Color.HSVToRGB(
                    Mathf.Lerp(0.10f, 0.15f, Mathf.InverseLerp(0.15f, 0.40f, h)),
                    Mathf.Min(1f, s * 1.1f), v);
                bronzed.a = pixels[i].a;
                pixels[i] = bronzed;
            }
            source.SetPixels(pixels);
            source.Apply();

            // The edited texture lives only on the tinted copy; the base material keeps its
            // original texture.
            tinted.SetTexture("_MainTex", source);
            return tinted;
        }

        void DespawnBird()
        {
            if (birdTransform != null)
                Destroy(birdTransform.gameObject);
            birdTransform = null;
            // Clearing the sweep state with the bird means a later respawn starts hovering with no
            // stale target or presser.
            sweepPhase = 0;
            sweepInteraction = null;
            sweepPlate = null;
            DestroyPresser();
        }

        bool TryGetEmotePerch(out Vector3 perch)
        {
            perch = Vector3.zero;
            // The emote player is looked up on the model and cached once found; until then the
            // lookup repeats each call.
            if (!emotePlayer && body.modelLocator && body.modelLocator.modelTransform)
                emotePlayer = body.modelLocator.modelTransform.GetComponent<BastionEmotePlayer>();
            // Reports a perch only when that component exists and supplies one; perch stays zero
            // otherwise.
            return emotePlayer && emotePlayer.TryGetPerch(out perch);
        }

        Vector3 HoverPosition()
        {
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : Vector3.forward;
            aim.y = 0f;
            // Aim is flattened to the horizontal plane; looking almost straight up or down leaves
            // it zero, which drops the side and back offsets.
            aim = aim.sqrMagnitude > 0.001f ? aim.normalized : Vector3.zero;

            // Trail behind the body's horizontal motion.
            Vector3 vel = body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
            Vector3 horizVel = new Vector3(vel.x, 0f, vel.z);
            // Moving faster than 1 unit per second horizontally pushes the hover point 1.1 units
            // opposite the motion.
            Vector3 wind = horizVel.sqrMagnitude > 1f ? -horizVel.normalized * 1.1f : Vector3.zero;

            // Worked example: aiming along +Z gives side +X, so the bird sits 1.6 units right, 0.4
            // behind and 3 plus up to 0.12 of bob above the core position.
            Vector3 side = Vector3.Cross(Vector3.up, aim);
            float bob = Mathf.Sin(bobTimer * 4f) * 0.12f;
            return body.corePosition
                   + Vector3.up * (hoverHeight + bob)
                   + side * 1.6f
                   - aim * 0.4f
                   + wind;
        }

        /// <summary>
        /// bestSqr is both cap and result: it starts as the squared max range and shrinks to the
        /// chosen target's squared distance, which then limits the plate search that follows.
        /// </summary>
        PurchaseInteraction FindNearestInteractable(ref float bestSqr)
        {
            Vector3 pos = body.corePosition;
            PurchaseInteraction best = null;
            foreach (PurchaseInteraction pi in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                // Interactables whose available flag is cleared are skipped.
                if (!pi || !pi.available) continue;
                float d = (pi.transform.position - pos).sqrMagnitude;
                // Targets inside the 15-unit minimum are ignored, and a tie with the current best
                // keeps the earlier one.
                if (d < sweepMinRange * sweepMinRange || d >= bestSqr) continue;
                bestSqr = d;
                best = pi;
            }
            return best;
        }

        PressurePlateController FindNearestPlate(ref float bestSqr)
        {
            Vector3 pos = body.corePosition;
            PressurePlateController best = null;
            // Plates come from a full scene search on each attempt, and only those with
            // enableOverlapSphere set are considered.
            foreach (PressurePlateController pp in UnityEngine.Object.FindObjectsOfType<PressurePlateController>())
            {
                if (!pp || !pp.enableOverlapSphere) continue;
                float d = (pp.transform.position - pos).sqrMagnitude;
                if (d < sweepMinRange * sweepMinRange || d >= bestSqr) continue;
                bestSqr = d;
                best = pp;
            }
            return best;
        }

        void SpawnPresser(Vector3 platePosition)
        {
            // An existing presser is just moved, which lets phase 2 call this every frame to keep
            // it on the plate without creating duplicates.
            if (platePresser)
            {
                platePresser.transform.position = platePosition;
                return;
            }
            platePresser = new GameObject("GanymedePlatePresser")
            {
                layer = LayerIndex.fakeActor.intVal,
            };
            platePresser.transform.position = platePosition;
            SphereCollider col = platePresser.AddComponent<SphereCollider>();
            col.radius = 0.5f;
            col.isTrigger = true;
        }

        void DestroyPresser()
        {
            if (platePresser)
                Destroy(platePresser);
            // Unity's Destroy takes effect at the end of the frame, so the field is cleared now to
            // keep SpawnPresser from reusing the dying object.
            platePresser = null;
        }

        // ------------------------------------------------------------------
        // Update — movement + sweep
        // ------------------------------------------------------------------

        void Update()
        {
            // Nothing runs until a bird exists and the body has not been destroyed.
            if (birdTransform == null || !body) return;
            bobTimer += Time.deltaTime;
            Vector3 cur = birdTransform.position;
            // At least 1, so the cooldown division at the end of a sweep never divides by zero.
            int flockSize = Math.Max(1, GanymedeCount());

            if (sweepPhase == 0)
            {
                // --- Emote perch: ride at the survivor's feet while an owner emote plays ---
                Vector3 perch;
                if (TryGetEmotePerch(out perch))
                {
                    float dist = (perch - cur).magnitude;
                    // Worked example: 3 units from the perch the speed is the full 4.5, at 0.75
                    // units it is 2.85, easing to 1.2 on landing.
                    float speed = Mathf.Lerp(emoteLandSpeed, emoteFlySpeed, Mathf.Clamp01(dist / 1.5f));
                    birdTransform.position = Vector3.MoveTowards(cur, perch, speed * Time.deltaTime);
                    followVel = Vector3.zero;
                    // Holding the cooldown at 1 second keeps the subtraction below from reaching
                    // zero, so no sweep starts while perched for an emote.
                    sweepCooldown = Mathf.Max(sweepCooldown, lingerDuration);
                }
                else
                {
                    // --- Hover beside the body ---
                    Vector3 target = HoverPosition();
                    // A 0.28 second smoothing time makes the bird lag and ease after the moving
                    // hover point.
                    birdTransform.position = Vector3.SmoothDamp(cur, target, ref followVel, 0.28f);
                }

                // --- Sweep cooldown ---
                sweepCooldown -= Time.deltaTime;
                if (sweepCooldown <= 0f)
                {
                    // Only targets nearer than sweepMaxRange qualify.
                    float bestSqr = sweepMaxRange * sweepMaxRange;
                    PurchaseInteraction interaction = FindNearestInteractable(ref bestSqr);
                    PressurePlateController plate = FindNearestPlate(ref bestSqr);

                    // The plate search only accepts plates nearer than the interactable found
                    // first, so checking the plate first picks the nearest target overall.
                    if (plate != null)
                    {
                        sweepPlate = plate;
                        sweepInteraction = null;
                        sweepPhase = 1;
                        sweepClock = 0f;
                    }
                    else if (interaction != null)
                    {
                        sweepInteraction = interaction;
                        sweepPlate = null;
                        sweepPhase = 1;
                        sweepClock = 0f;
                    }
                    else
                    {
                        // With nothing in range the search retries after 5 seconds instead of a
                        // full interval.
                        sweepCooldown = 5f;
                    }
                }
            }
            else
            {
                // One clock serves every non-hover phase and is reset at each transition.
                sweepClock += Time.deltaTime;

                // Phase 1: fly to the target.
                if (sweepPhase == 1)
                {
                    bool onPlate = sweepPlate != null;
                    Transform aimPoint = onPlate
                        ? sweepPlate.transform
                        : (sweepInteraction ? sweepInteraction.transform : null);
                    // If the target was destroyed before arrival, both references test null and
                    // the bird heads straight home.
                    if (aimPoint == null) { sweepPhase = 3; sweepClock = 0f; }
                    else
                    {
                        // The bird aims 1.4 units above the target and counts as arrived within
                        // 2.5 units, so it need not reach the exact point.
                        Vector3 tp = aimPoint.position + Vector3.up * 1.4f;
                        birdTransform.position = Vector3.MoveTowards(cur, tp, flySpeed * Time.deltaTime);
                        if ((birdTransform.position - tp).sqrMagnitude < arriveDist * arriveDist)
                        {
                            if (onPlate)
                            {
                                SpawnPresser(sweepPlate.transform.position);
                                // The presser is placed before the ping, and both happen once, on
                                // the arrival frame.
                                PingPlate(sweepPlate);
                            }
                            else
                            {
                                PingInteractable(sweepInteraction);
                            }
                            sweepPhase = 2;
                            sweepClock = 0f;
                        }
                        else if (sweepClock > maxSweepDuration)
                        {
                            // After 20 seconds without arriving the sweep is abandoned with no
                            // ping.
                            sweepPhase = 3;
                            sweepClock = 0f;
                        }
                    }
                }
                // Phase 2: hold over the target.
                else if (sweepPhase == 2)
                {
                    if (sweepPlate != null)
                    {
                        // Re-placed on the plate every frame for the whole 10-second hold.
                        SpawnPresser(sweepPlate.transform.position);
                        Vector3 holdPos = sweepPlate.transform.position + Vector3.up * (0.9f + Mathf.Sin(sweepClock * 4f) * 0.06f);
                        birdTransform.position = Vector3.MoveTowards(cur, holdPos, flySpeed * Time.deltaTime);
                        // After plateHoldDuration the presser is removed and the bird returns.
                        if (sweepClock >= plateHoldDuration)
                        {
                            DestroyPresser();
                            sweepPhase = 3;
                            sweepClock = 0f;
                        }
                    }
                    else
                    {
                        // If the interactable disappears mid-hold the bird stops moving this frame
                        // and the check below sends it home.
                        if (sweepInteraction)
                        {
                            // Circles 0.8 units around the target at 3 radians per second, bobbing
                            // 0.2 units, for lingerDuration.
                            float orbit = sweepClock * 3f;
                            Vector3 orb = new Vector3(Mathf.Cos(orbit), 0f, Mathf.Sin(orbit)) * 0.8f;
                            Vector3 holdPos = sweepInteraction.transform.position
                                              + Vector3.up * (1.4f + Mathf.Sin(sweepClock * 5f) * 0.2f)
                                              + orb;
                            birdTransform.position = Vector3.MoveTowards(cur, holdPos, flySpeed * Time.deltaTime);
                        }
                        if (sweepClock >= lingerDuration || !sweepInteraction)
                        {
                            sweepPhase = 3;
                            sweepClock = 0f;
                        }
                    }
                }
                // Phase 3 (return) or timeout
                else
                {
                    // The home point is recomputed every frame, so the bird chases the body as it
                    // moves.
                    Vector3 homePos = HoverPosition();
                    birdTransform.position = Vector3.MoveTowards(cur, homePos, flySpeed * Time.deltaTime);
                    if ((birdTransform.position - homePos).sqrMagnitude < arriveDist * arriveDist
                        || sweepClock > maxSweepDuration)
                    {
                        DestroyPresser();
                        sweepPhase = 0;
                        sweepInteraction = null;
                        sweepPlate = null;
                        // Worked example: with 3 stacks the next sweep waits 30 / 3 = 10 seconds;
                        // one stack waits the full 30.
                        sweepCooldown = baseSweepInterval / flockSize;
                    }
                }
            }

            // --- Emote perch: idle loop on a perch, flap loop while flying ---
            bool perched = sweepPhase == 0 && TryGetEmotePerch(out Vector3 perchNow)
                && (birdTransform.position - perchNow).sqrMagnitude < 0.05f * 0.05f;
            // Perched means hovering phase and within 0.05 units of the perch; IdleLoop or FlyLoop
            // is cross-faded only when that state flips.
            if (perched != perchedForEmote)
            {
                perchedForEmote = perched;
                if (birdAnimator)
                    birdAnimator.CrossFadeInFixedTime(perched ? "IdleLoop" : "FlyLoop", 0.2f);
            }

            // --- Orientation: face the direction of travel; face the body while perched ---
            Vector3 moveDelta = birdTransform.position - cur;
            // Only horizontal travel steers the heading, so climbing or diving does not tip the
            // bird.
            moveDelta.y = 0f;
            Vector3 faceDir;
            // Perched birds face the body; otherwise a frame's movement above about 0.024 units
            // sets the heading, and slower frames fall back to the aim direction.
            if (perched)
            {
                faceDir = body.corePosition - birdTransform.position;
                faceDir.y = 0f;
            }
            else if (moveDelta.sqrMagnitude > 0.0006f)
            {
                faceDir = moveDelta.normalized;
            }
            else
            {
                faceDir = body.inputBank ? body.inputBank.aimDirection : birdTransform.forward;
                faceDir.y = 0f;
            }
            if (faceDir.sqrMagnitude > 0.0001f)
            {
                // The direction is negated before LookRotation, so the transform's forward axis
                // points away from the facing direction; the Slerp turns toward it gradually at 5
                // times the frame time.
                Quaternion target = Quaternion.LookRotation(-faceDir.normalized, Vector3.up);
                birdTransform.rotation = Quaternion.Slerp(birdTransform.rotation, target, Time.deltaTime * 5f);
            }
        }

        /// <summary>
        /// Set while the bird rebuilds its ping marker, so the vanilla ping chat message can be
        /// skipped in favour of the bird's own message.
        /// </summary>
        public static bool SuppressVanillaPingChat;

        /// <summary>
        /// Pings the interactable with the game's ping marker and chats its name.
        /// </summary>
        void PingInteractable(PurchaseInteraction pi)
        {
            // A destroyed interactable is skipped; the localized message is formatted with the
            // interactable's localized display name.
            if (pi)
                PingTarget(pi.gameObject, pi.transform.position,
                    string.Format(Language.GetString("BASTION_GANYMEDE_PING_MSG"),
                        Language.GetString(pi.displayNameToken)));
        }

        /// <summary>Pings a pressure plate, chatting a plate-specific name.</summary>
        void PingPlate(PressurePlateController plate)
        {
            if (plate)
            {
                PingTarget(plate.gameObject, plate.transform.position,
                    string.Format(Language.GetString("BASTION_GANYMEDE_PING_MSG"),
                        Language.GetString("BASTION_GANYMEDE_PLATE_NAME")));
            }
        }

        /// <summary>
        /// When the first local user owns this body, shows a ping marker on the target labelled
        /// with the bird's name and posts the chat message.
        /// </summary>
        void PingTarget(GameObject target, Vector3 origin, string chatMessage)
        {
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            // The marker and chat line appear only when the first local user's current body is
            // this body; other players' birds ping nothing here.
            if (localUser == null || localUser.cachedBody != body || target == null) return;

            // Loaded on every ping; if the instance has no PingIndicator it is destroyed at once
            // and nothing is shown.
            GameObject prefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/PingIndicator");
            GameObject indicator = UnityEngine.Object.Instantiate(prefab);
            var pingIndicator = indicator.GetComponent<RoR2.UI.PingIndicator>();
            if (!pingIndicator)
            {
                UnityEngine.Object.Destroy(indicator);
                return;
            }

            // pingOwner is set to this body's own object.
            pingIndicator.pingOwner = gameObject;
            pingIndicator.pingOrigin = origin;
            pingIndicator.pingNormal = Vector3.up;
            pingIndicator.pingTarget = target;
            // The flag is true only during RebuildPing, and the finally block clears it even if
            // RebuildPing throws, so it cannot stay set.
            SuppressVanillaPingChat = true;
            try { pingIndicator.RebuildPing(); }
            finally { SuppressVanillaPingChat = false; }

            // Label the ping marker with the bird's name instead of the target's own.
            if (pingIndicator.pingText)
                pingIndicator.pingText.text = Language.GetString("BASTION_GANYMEDE_NAME");

            Chat.AddMessage(chatMessage);
        }

        void OnDestroy()
        {
            // Unhooks only if Start hooked the event and the body still exists, then removes the
            // bird and any presser.
            if (subscribed && body)
                body.onInventoryChanged -= OnInventoryChanged;
            DespawnBird();
        }
    }
}

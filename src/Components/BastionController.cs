using BastionMod.Survivors.Bastion.SkillStates;
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Runs after default-order scripts in each Update and FixedUpdate phase, so the root, animator
    /// and aim overrides here land after theirs.
    /// </summary>
    [DefaultExecutionOrder(50)]
    public class BastionController : MonoBehaviour
    {
        /// <summary>
        /// Cleared in OnEnter. CheckForTransformation only reports it.
        /// </summary>
        public bool HasTransformedThisStage = false;

        /// <summary>
        /// Only SyncTankBuff clears this, as soon as the root buff is gone, so every tank needs a
        /// fresh deploy.
        /// </summary>
        public bool TurretDeployed = false;

        public SkillDef PrimaryStorage;
        public SkillDef UtilityStorage;
        public SkillDef SpecialStorage;

        //stops stuff happening if u skip the transformation,
        //because we fire the bool only in the intermediatephase oncharacterbodyrebuildskill
        public bool StanceSkillsStored = false;

        //recon utility OR tank scepter skill (same slot, same collapse window)
        public int UtilityStockStored;
        public float UtilityStopwatchStored;

        //in-form artillery cooldown (the group-up skill only has its base 30s CD)
        public int SpecialStockStored;
        public float SpecialStopwatchStored;
        /// <summary>
        /// Fixed time when the stock and stopwatch were banked. Elapsed cooldown is the stopwatch
        /// plus the time since this.
        /// </summary>
        public float SkillsCapturedAt;

        //0..1, builds up while firing and winds down after firing stops
        public float MinigunSpin;
        private float lastMinigunFireTime;
        public const float MinigunSpinUpTime = 2f;       // seconds from base rate to overdrive
        public const float MinigunSpinDownTime = 1f;       // seconds overdrive back to base rate, after the grace window
        public const float MinigunSpinGrace = 0.25f;      // how long spin holds after firing stops before it starts winding down. breather basically if u stop for whatever reason
        public const float MinigunMinRate = 0.25f;      //less than this and it windsdown

        //Bombard clamp
        public Vector3 BombardFacing = Vector3.forward;
        public const float BombardMaxYaw = 45f; // 90 degree arc
        public const float BombardMuzzleLift = 0.75f;  // lift the shot origin so it clears the terrain between sweeps

        private CharacterBody cachedBody;
        private CharacterDirection cachedDirection;

        //tank mode gets its own crosshairs because we fire things other than bullets
        private SkillDef crosshairFor;
        private CrosshairUtils.OverrideRequest crosshairRequest;

        private bool starterScepterDone;

        //tank smooth model mode
        private Animator cachedModelAnimator;
        private bool setUnmovable;
        private AimAnimator cachedAimAnimator;

        //for red lights state mostly here but might use for other things
        private Renderer cachedBodyRenderer;
        private Material lastBodyMaterial;
        private Color bodyBaseEmColor;

        //the barrel mat also controls exhaust things so we cant spam buff for it, so use this controller
        private Renderer cachedBarrelRenderer;
        public float Heat;
        public const float HeatGlowMax = 1f;
        public const float HeatDecayTime = 5f;
        private static readonly int aimPitchCycleParam = Animator.StringToHash("aimPitchCycle");
        private static readonly int aimWeightParam = Animator.StringToHash("aimWeight");

        //in-form artillery needs remaining cd, on voided skills form artillery and the stock/stopwatch fields
        public float GetStoredSpecialCooldownRemaining()
        {
            // No special banked, a charge still in stock, or no skill stored all mean there's no
            // cooldown to carry over.
            if (!StanceSkillsStored || SpecialStockStored > 0 || !SpecialStorage)
            {
                return 0f;
            }
            // Example: 4s on the banked stopwatch, captured 10s ago, 30s base interval gives 30 -
            // (4 + 10) = 16s left. Never goes below 0.
            float elapsed = SpecialStopwatchStored + (Time.fixedTime - SkillsCapturedAt);
            return Mathf.Max(0f, SpecialStorage.baseRechargeInterval - elapsed);
        }

        // artillery absorbed the reconmode special, drop the banked back up skill so it doesnt leak
        public void NotifyInFormArtilleryEntry()
        {
            if (!StanceSkillsStored)
            {
                return;
            }
            // Zeroing the stock and restarting the capture clock makes the next lookup count the
            // full base interval again.
            SpecialStockStored = 0;
            SpecialStopwatchStored = 0f;
            SkillsCapturedAt = Time.fixedTime;
        }

        //minigun fired, overdrive the barrel. Harder it spins then spins slower
        public void NotifyMinigunFired(float cycleDuration)
        {
            // Each shot adds cycleDuration / 2, so a 0.1s cycle adds 0.05 and 20 unbroken shots
            // reach full spin. Capped at 1.
            MinigunSpin = Mathf.Min(1f, MinigunSpin + cycleDuration / MinigunSpinUpTime);
            // Time.time is checked against the grace window in FixedUpdate, so both sides stay on
            // the same clock.
            lastMinigunFireTime = Time.time;
        }

        //clamps direction to the deployed facing no moving mid bombard
        public static Vector3 ClampToBombardArc(Vector3 aimDirection, Vector3 deployedFacing)
        {
            // Only yaw is clamped. Both vectors are flattened onto the horizontal plane first.
            Vector3 facing = deployedFacing;  
            facing.y = 0f;
            Vector3 aim = aimDirection;
            aim.y = 0f;
            // Straight up or down aim, or a vertical facing, has no usable yaw, so the aim passes
            // through untouched.
            if (facing.sqrMagnitude < 0.0001f || aim.sqrMagnitude < 0.0001f)
            {
                return aimDirection; 
            }
            float angleFromFacing = Vector3.SignedAngle(facing.normalized, aim.normalized, Vector3.up);
            float clampedAngle = Mathf.Clamp(angleFromFacing, -BombardMaxYaw, BombardMaxYaw);
            // Inside the arc the original vector is returned as is, with its exact pitch.
            if (Mathf.Approximately(clampedAngle, angleFromFacing))
            {
                return aimDirection; 
            }
            // Example: facing +Z with aim 60 degrees to the right gives a yaw of 45 degrees to the
            // right.
            Vector3 clampedYaw = Quaternion.AngleAxis(clampedAngle, Vector3.up) * facing.normalized;
            //re-apply the dampened aim's pitch so looking down still bombs short, just within the cone
            float pitch = aimDirection.normalized.y; //sin(pitch)
            float horizScale = Mathf.Sqrt(Mathf.Max(0f, 1f - pitch * pitch));  //cos(pitch)
            // Example: an aim y of -0.5 (30 degrees down) keeps a horizontal part of 0.866, so the
            // result points down at the same angle.
            return (clampedYaw * horizScale + Vector3.up * pitch).normalized;
        }

        private void UpdateCrosshair()
        {
            SkillLocator skillLocator = cachedBody ? cachedBody.skillLocator : null;
            GenericSkill primary = skillLocator ? skillLocator.primary : null;
            SkillDef primarySkill = primary ? primary.skillDef : null;
            // The override is rebuilt only when the primary skill changes. A null primary counts
            // as a value too.
            if (primarySkill == crosshairFor)
            {
                return;
            }
            crosshairFor = primarySkill;
            // Release the previous override before asking for another, so only one from this
            // component is live.
            crosshairRequest?.Dispose();
            crosshairRequest = null;
            GameObject crosshair = BastionCrosshairs.For(primarySkill);
            // Skills with no crosshair here leave the body's default in place.
            if (crosshair)
            {
                crosshairRequest = CrosshairUtils.RequestOverrideForBody(cachedBody, crosshair, CrosshairUtils.OverridePriority.Skill);
            }
        }

        private void OnDestroy()
        {
            // Dropping the override here keeps it from outliving this component.
            crosshairRequest?.Dispose();
            crosshairRequest = null;
        }

        //store skills before vanilla purge at rebuildskill stage
        public void Awake()
        {
            SkillLocator skillLocator = gameObject.GetComponent<SkillLocator>();
            // These are whatever the locator holds at Awake, before any stance swap rebuilds the
            // slots.
            PrimaryStorage = skillLocator.primary.skillDef;
            UtilityStorage = skillLocator.utility.skillDef;
            SpecialStorage = skillLocator.special.skillDef;
            cachedBody = gameObject.GetComponent<CharacterBody>();
            cachedDirection = gameObject.GetComponent<CharacterDirection>();
        }

        //bughunt helper to stop moving again, proly because we hold local axis
        //local authority can still be clobbered via overridden axis cos smth else was wriggling but we handle it ground up
        private void HoldFacingWhileRooted()
        {
            if (cachedBody && cachedDirection)
            {
                if (cachedBody.HasBuff(BastionBuffs.turretRootDef))
                {
                    if (BastionTank.IsTank(cachedBody))
                    {
                        //tank stays rooted, but we'll aim independent to the body, keep the body direction
                        Vector3 facing = cachedDirection.forward;
                        facing.y = 0f;
                        // A near-vertical forward has no usable yaw, so the last BombardFacing is
                        // kept instead of normalizing a tiny vector.
                        if (facing.sqrMagnitude > 0.001f)
                        {
                            BombardFacing = facing.normalized;
                        }

                        //spool window lets the dampened body direction through, pin the
                        //mek upper body to turret-primary aim too or it barrel rolls
                        SkillLocator skillLocator = cachedBody.skillLocator;
                        if (skillLocator && skillLocator.primary && skillLocator.primary.skillDef == BastionStaticValues.BastionSkillList.bombardPrimary)
                        {
                            // Refreshed every frame while bombard is the primary, so the 0.5s aim
                            // timer never runs out while rooted.
                            cachedBody.SetAimTimer(0.5f);
                        }

                        return;
                    }

                    // For a non-tank root, zeroing moveVector in both Update and FixedUpdate keeps
                    // the body from turning toward movement input.
                    cachedDirection.moveVector = Vector3.zero;
                }
            }
        }

        //tank needs root buff to unroot, then it's safe to grant the old turret skills back
        private void SyncTankBuff()
        {
            // Buffs are added and removed only on the server, and only once the tank buff exists.
            if (!NetworkServer.active || !cachedBody || (BastionBuffs.tankDef == null))
            {
                return;
            }
            if (!starterScepterDone)
            {
                // Retried every frame until it reports success, then never again.
                starterScepterDone = BastionTank.TryGiveStarterScepter(cachedBody);
            }
            bool rooted = cachedBody.HasBuff(BastionBuffs.turretRootDef);
            //if we stopped deploying drop back to mecha, so transforming from tank always restarts
            if (!rooted)
            {
                TurretDeployed = false;
            }
            // Tank needs all three: the root buff, a deploy since the last unroot, and a scepter.
            bool wantTank = rooted && TurretDeployed && BastionTank.HasScepter(cachedBody);
            bool hasTank = cachedBody.HasBuff(BastionBuffs.tankDef);
            // The buff is only added or removed on a mismatch, so this never stacks it past one.
            if (wantTank && !hasTank)
            {
                cachedBody.AddBuff(BastionBuffs.tankDef);
            }
            else if (!wantTank && hasTank)
            {
                cachedBody.RemoveBuff(BastionBuffs.tankDef);
            }
        }
        private void HoldUnmovableWhileRooted()
        {
            if (!cachedBody)
            {
                return;
            }
            bool rooted = cachedBody.HasBuff(BastionBuffs.turretRootDef);
            // setUnmovable records that this component set the flag. It's cleared once on unroot
            // and left alone until the next root.
            if (rooted && !setUnmovable)
            {
                cachedBody.bodyFlags |= CharacterBody.BodyFlags.Unmovable;  
                setUnmovable = true;
            }
            else if (!rooted && setUnmovable)
            {
                cachedBody.bodyFlags &= ~CharacterBody.BodyFlags.Unmovable;
                setUnmovable = false;
            }
        }
        //force grounded+ aimpitch every frame whie rooted so aim anim doesnt contradict itself, thats why we couldnt aim up before
        private void HoldGroundedAnimWhileRooted()
        {
            // reconwalk base states write these in FixedUpdate, so re-assert in LateUpdate (animator writes after Update)
            if (!cachedBody || !cachedBody.HasBuff(BastionBuffs.turretRootDef))
            {
                return;
            }
            // The Animator is found lazily and kept. Until the model has one, the rest is skipped,
            // and so is FixAimPitchInversionWhileRooted.
            if (!cachedModelAnimator)
            {
                ModelLocator modelLocator = cachedBody.modelLocator;
                Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
                cachedModelAnimator = modelTransform ? modelTransform.GetComponent<Animator>() : null;
                if (!cachedModelAnimator)
                {
                    return;
                }
            }
            //lock movement in place, ground
            cachedModelAnimator.SetBool("isGrounded", true);
            cachedModelAnimator.SetFloat("upSpeed", 0f);
            cachedModelAnimator.SetBool("isSprinting", false);
            cachedModelAnimator.SetBool("isMoving", false);

            // Crossfade only outside a transition, otherwise every frame would restart the 0.1s
            // blend and it would never finish.
            if (!cachedModelAnimator.IsInTransition(0))
            {
                AnimatorStateInfo stateInfo = cachedModelAnimator.GetCurrentAnimatorStateInfo(0);
                if (!stateInfo.IsName("Idle"))
                {
                    cachedModelAnimator.CrossFadeInFixedTime("Idle", 0.1f, 0);
                }
            }
        }
        private void FixAimPitchInversionWhileRooted()
        {
            //when rooted, we manually drive the aim animator already, but before this, the facing wasnt following correctly so it just locked the pitch?
            if (!cachedBody || !cachedBody.HasBuff(BastionBuffs.turretRootDef) || !cachedModelAnimator)
            {
                return;
            }
            if (!cachedAimAnimator)
            {
                cachedAimAnimator = cachedModelAnimator.GetComponentInChildren<AimAnimator>();
                if (!cachedAimAnimator)
                {
                    return;
                }
            }
            AimAnimator.AimAngles localAngles = cachedAimAnimator.currentLocalAngles;
            float cosYaw = Mathf.Cos(localAngles.yaw * Mathf.Deg2Rad);
            // Acts only when the aim is turned past about 93 degrees from the model's forward (cos
            // yaw below -0.05). This also keeps the division below away from zero.
            if (cosYaw >= -0.05f)
            {
                return;
            }
            // Dividing by a negative cosine flips the pitch sign for the behind-facing case. The
            // result is clamped to the animator's pitch range.
            float desiredSlotPitch = Mathf.Clamp(localAngles.pitch / cosYaw, cachedAimAnimator.pitchRangeMin, cachedAimAnimator.pitchRangeMax);
            float weight = cachedAimAnimator.enableAimWeight ? cachedModelAnimator.GetFloat(aimWeightParam) : 1f;
            // Example: range -70..70 with pitch 35 at full weight gives frac 0.75, written as
            // cycle 0.999 * 0.25 ≈ 0.25. Top of the range maps to 0, bottom to 0.999.
            float frac = (desiredSlotPitch * weight - cachedAimAnimator.pitchRangeMin) / (cachedAimAnimator.pitchRangeMax - cachedAimAnimator.pitchRangeMin);
            // overwrite what AimAnimator said for this frame (it runs earlier in LateUpdate)
            cachedModelAnimator.SetFloat(aimPitchCycleParam, Mathf.LerpUnclamped(0.999f, 0f, frac));
        }

        private void HandleLightToggle()
        {
            if (!Input.GetKeyDown(KeyCode.CapsLock))
            {
                return;
            }
            // Only the first local user's own body reacts, so other players' copies of this
            // component ignore the key.
            LocalUser local = LocalUserManager.GetFirstLocalUser();
            if (local == null || local.cachedBody != cachedBody)
            {
                return;
            }
            NetworkIdentity identity = cachedBody.GetComponent<NetworkIdentity>();
            if (!identity || !BastionBuffs.redLightsDef)
            {
                return;
            }

            bool wantOn = !cachedBody.HasBuff(BastionBuffs.redLightsDef);
            RedLightsMessage msg = new RedLightsMessage(identity.netId, wantOn);
            // The host applies the message directly. A client asks the server to do it.
            if (NetworkServer.active)
            {
                msg.OnReceived(); 
            }
            else
            {
                msg.Send(R2API.Networking.NetworkDestination.Server);
            }
        }

        private void ApplyLightTint()
        {
            if (!cachedBody || !BastionBuffs.redLightsDef)
            {
                return;
            }
            if (!cachedBodyRenderer)
            {
                ModelLocator modelLocator = cachedBody.modelLocator;
                Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
                ChildLocator childLocator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
                Transform bodyTransform = childLocator ? childLocator.FindChild("body") : null;
                cachedBodyRenderer = bodyTransform ? bodyTransform.GetComponent<Renderer>() : null;
                if (!cachedBodyRenderer)
                {
                    return;
                }
            }
            Material material = cachedBodyRenderer.material;
            if (!material)
            {
                return;
            }
            // .material is this renderer's own instance. The base glow is recaptured whenever that
            // instance changes.
            if (material != lastBodyMaterial)
            {
                lastBodyMaterial = material;
                bodyBaseEmColor = material.GetColor("_EmColor");
            }
            bool lightsOn = cachedBody.HasBuff(BastionBuffs.redLightsDef);
            // Red is scaled to at least the base glow's brightest channel. Example: base max 3
            // gives (3, 0.21, 0.12).
            Color redEm = new Color(1f, 0.07f, 0.04f) * Mathf.Max(1f, bodyBaseEmColor.maxColorComponent);
            material.SetColor("_EmColor", lightsOn ? redEm : bodyBaseEmColor);
        }

        private void Update()
        {
            // SyncTankBuff runs first so the tank check in HoldFacingWhileRooted sees this frame's
            // buff. HoldGroundedAnimWhileRooted must come before FixAimPitchInversionWhileRooted
            // because it caches the animator that one needs.
            SyncTankBuff();
            HoldFacingWhileRooted();
            HoldGroundedAnimWhileRooted();
            FixAimPitchInversionWhileRooted();
            HandleLightToggle();
            ApplyLightTint();
            UpdateCrosshair();
            HandleEmoteInput();
        }

        //C/V/B emotes, gated to grounded free mek (not rooted/aerial)
        private void HandleEmoteInput()
        {
            int index = BastionEmotes.PressedEmote();
            // A negative index means no emote key was pressed. Only the authoritative,
            // player-controlled body handles it.
            if (index < 0 || !cachedBody || !cachedBody.hasEffectiveAuthority || !cachedBody.isPlayerControlled)
            {
                return;
            }
            if (cachedBody.HasBuff(BastionBuffs.turretRootDef) || (cachedBody.characterMotor && !cachedBody.characterMotor.isGrounded))
            {
                return;
            }

            LocalUser localUser = null;
            foreach (LocalUser candidate in LocalUserManager.readOnlyLocalUsersList)
            {
                if (candidate.cachedBody == cachedBody)
                {
                    localUser = candidate;
                    break;
                }
            }
            // While this user's UI has focus, the keys don't emote.
            if (localUser == null || localUser.isUIFocused)
            {
                return;
            }

            EntityStateMachine bodyStateMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            // Also allowed mid-emote, so a new key replaces the current emote.
            if (!bodyStateMachine || (!bodyStateMachine.IsInMainState() && !(bodyStateMachine.state is BastionEmote)))
            {
                return;
            }
            //ganymede nuzzle gates here instead of the activate button (that trips on the scanner skill swap)
            if (index == BastionEmotes.Bird)
            {
                if (!cachedBody.inventory || !BastionItems.ganymedeItem || cachedBody.inventory.GetItemCount(BastionItems.ganymedeItem) <= 0)
                {
                    // Without the item, the bird emote falls back to the slump.
                    index = BastionEmotes.NoBird;
                }
            }
            bodyStateMachine.SetInterruptState(new BastionEmote { emoteIndex = index }, InterruptPriority.Any);
        }

        public void OnEnter()
        {
            HasTransformedThisStage = false;
        }

        //called froms econdary overheat detonations and all skill use
        public void AddHeat(float amount)
        {
            // Capped at 1. DriveHeatGlow decays it back toward 0.
            Heat = Mathf.Min(1f, Heat + amount);
        }
        private bool TryCacheBarrelRenderer()
        {
            if (cachedBarrelRenderer)
            {
                return true;
            }
            ModelLocator modelLocator = cachedBody ? cachedBody.modelLocator : null;
            Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
            ChildLocator childLocator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
            Transform barrel = childLocator ? childLocator.FindChild("barrel") : null;
            cachedBarrelRenderer = barrel ? barrel.GetComponent<Renderer>() : null;
            return cachedBarrelRenderer;
        }

        //heat came from secondary detonation
        public bool Overheated => Heat >= (BastionConfig.igniteHeatThreshold != null ? BastionConfig.igniteHeatThreshold.Value : 0.95f);

        private void DriveHeatGlow()
        {
            // decay
            float decayTime = (BastionConfig.heatDecayTime != null && BastionConfig.heatDecayTime.Value > 0.1f) ? BastionConfig.heatDecayTime.Value : HeatDecayTime;
            // The config decay time is used only above 0.1s, otherwise 5s. At the default, full
            // heat drops to 0 after 5s of fixed updates.
            Heat = Mathf.Max(0f, Heat - Time.fixedDeltaTime / decayTime);
            if (!TryCacheBarrelRenderer())
            {
                return;
            }
            //empty floaters dont hold our cached color values so set them every frame at 0
            if (!BastionWireMesh.IsWireMaterial(cachedBarrelRenderer.sharedMaterial))
            {
                Material material = cachedBarrelRenderer.material;
                // The base emission is captured once, from the first instance, and every lerp
                // starts from it.
                if (!capturedBarrelEmColor)
                {
                    capturedBarrelEmColor = true;
                    barrelBaseEmColor = material.GetColor("_EmColor");
                }
                // holy burned skin turns the overheat glow white so the two read as one
                Color hot = (!cachedBody || cachedBody.skinIndex == 0) ? barrelBaseEmColor
                         : (cachedBody.skinIndex == GanymedeFollower.MeridianSkinIndex) ? Color.white * barrelHotColor.maxColorComponent
                         : barrelHotColor;
                // Skin 0 uses its base colour as "hot", so only _EmPower changes there. The colour
                // reaches full hot at heat 1 / 1.4 ≈ 0.71, while _EmPower keeps rising linearly to
                // 1.
                material.SetColor("_EmColor", Color.Lerp(barrelBaseEmColor, hot, Mathf.Clamp01(Heat * 1.4f)));
                material.SetFloat("_EmPower", Heat * HeatGlowMax);
            }
            if (Overheated)
            {
                steamClock -= Time.fixedDeltaTime;
                if (steamClock <= 0f)
                {
                    // One steam puff every 0.6s while over the threshold.
                    steamClock = 0.6f;
                    if (!steamEffect)
                    {
                        // Loaded once and shared by all instances through the static field.
                        steamEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.MuzzleflashSmokeRing_prefab).WaitForCompletion();
                    }
                    if (steamEffect)
                    {
                        GameObject steam = Object.Instantiate(steamEffect, cachedBarrelRenderer.transform.position, cachedBarrelRenderer.transform.rotation, cachedBarrelRenderer.transform);
                        steam.transform.localScale = Vector3.one * 0.5f;
                        // Shake emitters are stripped so the puffs don't shake the camera.
                        foreach (ShakeEmitter shake in steam.GetComponentsInChildren<ShakeEmitter>())
                        {
                            Object.Destroy(shake);
                        }
                        // Parented to the barrel so it follows it, and destroyed after 2s either
                        // way.
                        Object.Destroy(steam, 2f);
                    }
                }
            }
        }

        public void FixedUpdate()
        {
            // The holds repeat here so they also apply on physics steps.
            HoldFacingWhileRooted();
            HoldGroundedAnimWhileRooted();
            HoldUnmovableWhileRooted();
            // After the 0.25s grace, spin falls at 1 per second, so full spin reaches 0 in 1s.
            if (MinigunSpin > 0f && Time.time - lastMinigunFireTime > MinigunSpinGrace)
            {
                MinigunSpin = Mathf.Max(0f, MinigunSpin - Time.fixedDeltaTime / MinigunSpinDownTime);
            }
            DriveHeatGlow();
        }

        public bool CheckForTransformation()
        {
            return HasTransformedThisStage;
        }


        //VFX on the barrel, defaults to its mat emission, overheat overrides this to make it look hot to us
        private static readonly Color barrelHotColor = new Color(1f, 0.32f, 0.06f);
        private Color barrelBaseEmColor;  
        private bool capturedBarrelEmColor;
        private float steamClock;
        private static GameObject steamEffect;

    }
}

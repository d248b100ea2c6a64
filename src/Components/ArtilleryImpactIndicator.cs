using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    // Shows where an artillery shot would land, using the game's Arrow Rain area indicator sized
    // to the shell's blast radius. Only runs for the body the local player controls.
    public class ArtilleryImpactIndicator : MonoBehaviour
    {
        CharacterBody body;

        GameObject indicator;
        bool triedPrefab;
        Transform cachedMuzzle;
        /// <summary>
        /// RaycastNonAlloc fills at most 16 hits in no set order. With more colliders along the
        /// ray, the nearest one may be among those dropped.
        /// </summary>
        readonly RaycastHit[] raycastBuffer = new RaycastHit[16]; // the game's non-alloc buffer idiom

        // Fallback radius when the shell's blast radius is unknown
        const float CapsuleMarkerRadius = 3f;

        // Maximum distance of the impact ray
        const float Range = 500f;

        void Start()
        {
            body = GetComponent<CharacterBody>();
        }

        // 0 = not targeting (idle, or a skill that isn't an artillery primary)
        float WantedRadius()
        {
            // Any missing body, skill locator, primary slot or skill list means no marker.
            if (!body || !body.skillLocator || !body.skillLocator.primary || BastionStaticValues.BastionSkillList == null)
                return 0f;
            // Only the body the local player controls shows the indicator
            if (!(LocalUserManager.GetFirstLocalUser() is LocalUser user) || user.cachedBody != body)
                return 0f;
            var skill = body.skillLocator.primary.skillDef;
            if (skill == BastionStaticValues.BastionSkillList.artilleryPrimary)
            {
                var shell = BastionAssets.artilleryShell;
                var impact = shell ? shell.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>() : null;
                // Uses the shell's blast radius when it is above 0, otherwise 3.
                return impact && impact.blastRadius > 0f ? impact.blastRadius : CapsuleMarkerRadius;
            }
            // The drone launcher uses the fallback radius
            if (skill == BastionStaticValues.BastionSkillList.artilleryDronePrimary)
            {
                return CapsuleMarkerRadius;
            }
            return 0f;
        }

        void Update()
        {
            float radius = WantedRadius();
            // The marker is hidden, not destroyed, whenever nothing is targeted or the ray hits
            // nothing.
            if (radius <= 0f || !FindImpact(out var point, out var normal))
            {
                if (indicator && indicator.activeSelf) indicator.SetActive(false);
                return;
            }

            if (!indicator)
            {
                // The lookup runs once per component. If it fails, this component never shows a
                // marker.
                if (triedPrefab) return; // prefab lookup already failed once; not gonna churn
                triedPrefab = true;
                var marker = EntityStates.Huntress.ArrowRain.areaIndicatorPrefab;
                if (!marker)
                    marker = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressArrowRainIndicator");
                if (!marker)
                {
                    Log.Warning("Artillery impact circle: the game's area marker could not be found.");
                    return;
                }
                // Without a parent, the marker stays at the world hit point and does not move or
                // turn with the body. OnDestroy must remove it.
                indicator = Object.Instantiate(marker); // deliberately no parent
            }
            if (!indicator.activeSelf) indicator.SetActive(true);

            indicator.transform.position = point;
            indicator.transform.up = normal; // lies flat on whatever it hit - roofs and walls included
            // The uniform scale is the radius, for example (3, 3, 3) with the fallback.
            indicator.transform.localScale = new Vector3(radius, radius, radius);
        }

        // Where the shot would land: a ray along the aim direction from the artillery muzzle.
        // Hits on this body's own hurtboxes are ignored.
        bool FindImpact(out Vector3 point, out Vector3 normal)
        {
            point = default;
            normal = Vector3.up;
            var bank = body.inputBank;
            if (!bank) return false;

            // The muzzle child is looked up once and cached; aimOrigin is the fallback.
            if (!cachedMuzzle)
            {
                var childLocator = body.modelLocator && body.modelLocator.modelTransform
                               ? body.modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
                cachedMuzzle = childLocator ? childLocator.FindChild("ArtilleryMuzzle") : null;
            }

            Vector3 origin = cachedMuzzle ? cachedMuzzle.position : bank.aimOrigin;
            int hits = Physics.RaycastNonAlloc(
                new Ray(origin, bank.aimDirection),
                raycastBuffer, Range, LayerIndex.CommonMasks.bullet);

            var bestDist = float.MaxValue;
            var found = false;
            // The buffer is unsorted, so every hit is checked and the nearest one not on this body
            // is kept.
            for (int i = 0; i < hits; i++)
            {
                var hit = raycastBuffer[i];
                // Farther hits are skipped before the HurtBox lookup.
                if (hit.distance >= bestDist) continue;
                var hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent == body.healthComponent) continue;
                bestDist = hit.distance;
                point = hit.point;
                normal = hit.normal;
                found = true;
            }

            if (!found) return false; // nothing hit - nothing to show

            // A steep hit (a wall or ledge) is moved down to the ground below it.
            if (normal.y < 0.5f && Physics.Raycast(
                    point + normal * 0.5f, Vector3.down, out var ground, 200f,
                    LayerIndex.world.mask))
            {
                point = ground.point;
                normal = ground.normal;
            }
            return true;
        }

        void OnDisable()
        {
            // Disabling the component hides the marker, because Update no longer runs to manage
            // it.
            if (indicator) indicator.SetActive(false);
        }

        void OnDestroy()
        {
            if (indicator) Object.Destroy(indicator);
        }

    }
}

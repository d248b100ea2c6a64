/*
 * Death state that, after the generic death entry, spawns an explosion and spark effect at the
 * body's core and hides the model's renderers.
 */
using EntityStates;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.Components
{
    public class BastionDeath : GenericCharacterDeath
    {
        private const float explosionScale = 2.5f;
        private const float sparksScale = 3f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Falls back to the state's transform position when the body is gone.
            Vector3 corePosition = characterBody ? characterBody.corePosition : transform.position;

            //visuals only, the explosionservercomponent does the actual damage + self proc so it's not doubled
            if (NetworkServer.active && (BastionAssets.explosion != null))
            {
                // Spawned on the server and transmitted, so clients each see one explosion.
                EffectManager.SpawnEffect(BastionAssets.explosion, new EffectData
                {
                    origin = corePosition,
                    scale = explosionScale
                }, transmit: true);
            }
            if (BastionAssets.sparksEffect != null)
            {
                // Not transmitted, so every instance running this state spawns its own sparks
                // locally, server or not.
                EffectManager.SpawnEffect(BastionAssets.sparksEffect, new EffectData
                {
                    origin = corePosition,
                    scale = sparksScale
                }, transmit: false);
            }
            if (cachedModelTransform)
            {
                // Every renderer under the model is disabled, leaving only the effects visible.
                foreach (Renderer renderer in cachedModelTransform.GetComponentsInChildren<Renderer>())
                {
                    renderer.enabled = false;
                }
            }
        }
    }
}

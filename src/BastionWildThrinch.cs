/*
 * Init builds a networked prefab from the ganymede model, with a free PurchaseInteraction, a
 * collider, a highlight and WildThrinchBehavior. It hooks stage start and
 * PurchaseInteraction.OnInteractionBegin only on the first call. On the server, each stage begin
 * on either Black Beach scene spawns one copy, perched on a random conifer near the ground nodes
 * or, failing that, above the highest ground node. The interaction hook recognises the bird by its
 * behavior component and chooses the reward. It then either destroys the bird or sends it flying
 * away.
 */
using BastionMod.Modules;
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using R2API;
using SimpleChatMessage = RoR2.Chat.SimpleChatMessage;

namespace BastionMod.Survivors.Bastion
{
    // the Wild Thrinch: an interactable bird built from the ganymede prefab that spawns
    // on Black Beach, hands out a reward when used and then leaves.
    public static class BastionWildThrinch
    {
        public static GameObject wildThrinchPrefab;

        /// <summary>
        /// Guards the event subscriptions so repeated Init calls don't subscribe twice. BuildPrefab
        /// still runs on every call and replaces wildThrinchPrefab.
        /// </summary>
        private static bool hooked;

        public static void Init()
        {
            BuildPrefab();

            if (!hooked)
            {
                hooked = true;
                Stage.onServerStageBegin += OnServerStageBegin;
                On.RoR2.PurchaseInteraction.OnInteractionBegin += OnWildThrinchInteraction;
            }
        }

        private static void BuildPrefab()
        {
            if (BastionAssets.ganymedePrefab == null)
            {
                Log.Error("WildThrinch: ganymede prefab missing");
                return;
            }

            //networked root cloned through PrefabAPI
            var root = new GameObject("WildJadeThrinchTemp");
            // The temporary object needs a NetworkIdentity before it is cloned with
            // registerNetwork true, so the clone can later go through NetworkServer.Spawn. The
            // temporary object is destroyed once the clone exists.
            root.AddComponent<NetworkIdentity>();
            wildThrinchPrefab = root.InstantiateClone("WildJadeThrinch", true);
            UnityEngine.Object.Destroy(root);

            // The model becomes a child named Visual at 1.35 times scale. The highlight below
            // outlines the first Renderer found under it.
            var visual = UnityEngine.Object.Instantiate(BastionAssets.ganymedePrefab, wildThrinchPrefab.transform);
            visual.name = "Visual";
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localScale = Vector3.one * 1.35f;

            // Cost type None and a cost of 0 make the interaction free, and turning off difficulty
            // scaling keeps the cost at 0.
            var purchase = wildThrinchPrefab.AddComponent<PurchaseInteraction>();
            purchase.displayNameToken = "BASTION_WILD_THRINCH_NAME";
            purchase.contextToken = "BASTION_WILD_THRINCH_CONTEXT";
            purchase.costType = CostTypeIndex.None;
            purchase.cost = 0;
            purchase.automaticallyScaleCostWithDifficulty = false;
            purchase.available = true;

            // The 1-unit sphere gives the interactor a collider to find, and the EntityLocator
            // pointing at the root lets lookups from that collider reach the object that carries
            // the PurchaseInteraction.
            var collider = wildThrinchPrefab.AddComponent<SphereCollider>();
            collider.radius = 1f;

            var locator = wildThrinchPrefab.AddComponent<EntityLocator>();
            locator.entity = wildThrinchPrefab;

            var highlight = wildThrinchPrefab.AddComponent<Highlight>();
            highlight.targetRenderer = visual.GetComponentInChildren<Renderer>();
            highlight.strength = 1f;
            highlight.highlightColor = Highlight.HighlightColor.interactive;

            wildThrinchPrefab.AddComponent<Survivors.Bastion.Components.WildThrinchBehavior>();
        }

        private static void OnServerStageBegin(Stage stage)
        {
            // If BuildPrefab failed, the prefab is null and nothing spawns.
            if (wildThrinchPrefab == null || stage == null || stage.sceneDef == null)
            {
                return;
            }

            string scene = stage.sceneDef.cachedName;
            if (scene != "blackbeach" && scene != "blackbeach2")
            {
                return; //only spawns on Black Beach
            }

            //perch him on a conifer, otherwise stand him on the highest ground node
            var rotation = Quaternion.identity;
            Vector3 position;
            if (!TryFindConiferPerch(out position, out rotation))
            {
                position = HighestGroundNode();
            }

            // This runs from the server stage event, so NetworkServer.Spawn replicates the bird to
            // clients. Each stage begin spawns exactly one bird.
            var thrinch = UnityEngine.Object.Instantiate(wildThrinchPrefab, position, rotation);
            NetworkServer.Spawn(thrinch);
            Log.Debug("WildThrinch spawned at " + position);
        }

        //picks a random conifer in the playable area and a perch point on it
        private static bool TryFindConiferPerch(out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;

            var conifers = new List<Transform>();
            // Conifers are recognised by the shared mesh name of their first LOD, found by
            // scanning every MeshFilter in the scene.
            foreach (var meshFilter in UnityEngine.Object.FindObjectsOfType<MeshFilter>())
            {
                if (meshFilter.sharedMesh && meshFilter.sharedMesh.name == "spmBbConif_LOD0")
                {
                    conifers.Add(meshFilter.transform);
                }
            }

            //keep only conifers within 30 units of a ground node
            var sceneInfo = SceneInfo.instance;
            var nodeGraph = sceneInfo ? sceneInfo.groundNodes : null;
            // Without a ground node graph the filter is skipped, and every conifer found stays a
            // candidate.
            if (nodeGraph != null && conifers.Count > 0)
            {
                var nodes = nodeGraph.nodes;
                var playable = new List<Transform>();
                foreach (var conifer in conifers)
                {
                    Vector3 p = conifer.position;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        // 900 is 30 squared, so comparing squared distances avoids a square root.
                        // A conifer is kept as soon as any one node is close enough.
                        if ((nodes[i].position - p).sqrMagnitude <= 900f)
                        {
                            playable.Add(conifer);
                            break;
                        }
                    }
                }
                Log.Debug($"WildThrinch: {playable.Count}/{conifers.Count} conifers in playable area");
                conifers = playable;
            }

            if (conifers.Count == 0)
            {
                Log.Warning("WildThrinch: no playable-area conifers found, falling back to highest node");
                return false;
            }

            // Using the stage RNG makes the choice follow the stage seed. Without a run, the first
            // conifer and the first perch are used.
            var rng = Run.instance != null ? Run.instance.stageRng : null;
            var tree = conifers[rng != null ? rng.RangeInt(0, conifers.Count) : 0];
            Vector3 local = conifPerchLocals[rng != null ? rng.RangeInt(0, conifPerchLocals.Length) : 0];
            // Perch points are in the tree's local space, so TransformPoint applies the tree's
            // position, rotation and scale. For example, the first perch sits 18.85 local units up
            // the trunk.
            position = tree.TransformPoint(local);

            //face outward from the tree's trunk axis
            Vector3 away = position - tree.TransformPoint(new Vector3(0f, local.y, 0f));
            away.y = 0f;
            if (away.sqrMagnitude > 0.01f)
            {
                rotation = Quaternion.LookRotation(away.normalized);
            }
            return true;
        }

        //stand above the tallest ground node so he lands on the terrain
        private static Vector3 HighestGroundNode()
        {
            Vector3 position = Vector3.zero;
            bool found = false;
            var sceneInfo = SceneInfo.instance;
            var nodeGraph = sceneInfo ? sceneInfo.groundNodes : null;
            if (nodeGraph != null)
            {
                foreach (NodeGraph.Node node in nodeGraph.nodes)
                {
                    // The found flag makes the first node the starting maximum, so the search
                    // works even if every height is negative.
                    if (!found || node.position.y > position.y)
                    {
                        position = node.position;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                // With no node graph, or a graph with no nodes, the bird falls back to 10 units
                // above the world origin.
                return Vector3.up * 10f;
            }
            return position + Vector3.up * 1.5f;
        }

        // gives the ganymede item if the activator lacks it and removes the bird;
        // otherwise drops a Seed of Life, or gives a Feather when that isn't available,
        // and the bird flies away
        private static void OnWildThrinchInteraction(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig,
            PurchaseInteraction self, Interactor activator)
        {
            // The behavior is fetched before orig runs, and its presence is what marks this
            // PurchaseInteraction as the bird. Every other interactable returns right after the
            // original method.
            var behavior = self ? self.GetComponent<Survivors.Bastion.Components.WildThrinchBehavior>() : null;
            orig(self, activator);

            // Rewards are handed out only on the server.
            if (behavior == null || !NetworkServer.active)
            {
                return;
            }

            // Records that the ganymede item was given, which decides below whether the bird is
            // destroyed or flies away.
            bool spent = false;

            var activatorBody = activator ? activator.GetComponent<CharacterBody>() : null;
            // Without a body, an inventory or a loaded ganymede item, no reward is given, but the
            // effect still plays and the bird still flies away.
            if (activatorBody && activatorBody.inventory && BastionItems.ganymedeItem != null)
            {
                if (activatorBody.inventory.GetItemCount(BastionItems.ganymedeItem) <= 0)
                {
                    spent = true;
                    activatorBody.inventory.GiveItem(BastionItems.ganymedeItem, 1);
                    if (activatorBody.master)
                    {
                        // GiveItem has already added the item, so this only sends the pickup
                        // notification for the activator's master.
                        GenericPickupController.SendPickupMessage(activatorBody.master,
                            new UniquePickup(PickupCatalog.FindPickupIndex(BastionItems.ganymedeItem.itemIndex)));
                    }
                }
                else
                {
                    var seedOfLife = TryGetSeedOfLife();
                    if (seedOfLife != null)
                    {
                        // The droplet launches straight up at 12 units per second from the bird's
                        // position, and the chat message is broadcast to every player.
                        PickupDropletController.CreatePickupDroplet(
                            PickupCatalog.FindPickupIndex(seedOfLife.equipmentIndex),
                            self.transform.position, Vector3.up * 12f);
                        Chat.SendBroadcastChat(new SimpleChatMessage { baseToken = "BASTION_WILD_THRINCH_SEED_MSG" });
                    }
                    else
                    {
                        activatorBody.inventory.GiveItem(RoR2Content.Items.Feather, 1);
                        if (activatorBody.master)
                        {
                            GenericPickupController.SendPickupMessage(activatorBody.master,
                                new UniquePickup(PickupCatalog.FindPickupIndex(RoR2Content.Items.Feather.itemIndex)));
                        }
                        Chat.SendBroadcastChat(new SimpleChatMessage { baseToken = "BASTION_WILD_THRINCH_FEATHER_MSG" });
                    }
                }
            }

            // The effect is skipped if the asset is null. The true argument transmits it to
            // clients.
            if (BastionAssets.activateEffect != null)
            {
                EffectManager.SpawnEffect(BastionAssets.activateEffect,
                    new EffectData { origin = self.transform.position, scale = 0.6f }, true);
            }

            // Making the interaction unavailable first prevents a second use while the bird flies
            // away.
            self.SetAvailable(false);
            if (spent)
            {
                NetworkServer.Destroy(self.gameObject);
            }
            else
            {
                behavior.FlyAway();
            }
        }

        //null unless the equipment's expansion is enabled in the current run
        private static EquipmentDef TryGetSeedOfLife()
        {
            // Loads the asset synchronously on every call, blocking until WaitForCompletion
            // returns.
            var equipmentDef = Addressables.LoadAssetAsync<EquipmentDef>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC2_HealAndRevive.HealAndRevive_asset).WaitForCompletion();
            if (equipmentDef == null)
            {
                return null;
            }
            // An equipment that requires an expansion is returned only when a run exists and has
            // that expansion enabled. An equipment with no requirement is returned as long as it
            // loaded.
            if (equipmentDef.requiredExpansion != null)
            {
                if (Run.instance == null || !Run.instance.IsExpansionEnabled(equipmentDef.requiredExpansion))
                {
                    return null;
                }
            }
            return equipmentDef;
        }

        /// <summary>
        /// Perch offsets in conifer local space, about 19 to 31 units up the trunk. One is picked
        /// at random for each spawn.
        /// </summary>
        private static readonly Vector3[] conifPerchLocals =
        {
            new Vector3(2.68f, 18.85f, 0.21f),
            new Vector3(-0.34f, 21.19f, -3.74f),
            new Vector3(-2.2f, 25.16f, 0.52f),
            new Vector3(-1.76f, 31.21f, -3.37f),
            new Vector3(1.2f, 31.37f, -1.91f),
        };
    }
}

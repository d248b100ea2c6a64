using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    //reacts to skin changes for ganamede and barrel emission killer(floaters mat)
    public class BastionDisplayCosmetics : MonoBehaviour
    {
        private RoR2.ModelSkinController skinController;
        private Renderer birdRenderer;
        private Material originalBirdMaterial;
        private Renderer barrelRenderer;
        /// <summary>
        /// int.MinValue never matches a real skin index, so the first Update always applies the
        /// skin.
        /// </summary>
        private int lastSkinIndex = int.MinValue;

        private void Start()
        {
            skinController = GetComponent<RoR2.ModelSkinController>();
            if (!skinController)
            {
                // Falls back to a child when the controller isn't on this object.
                skinController = GetComponentInChildren<RoR2.ModelSkinController>();
            }

            //the followertransform ganamede's in the FindInChild level of tree, so search deep not shallow
            Transform ganamedeTransform = FindDeep(transform, "Ganamede");
            if (ganamedeTransform)
            {
                birdRenderer = ganamedeTransform.GetComponentInChildren<Renderer>(true);
            }
            if (birdRenderer)
            {
                originalBirdMaterial = birdRenderer.sharedMaterial;
            }

            //the barrel's one of the two things that've these floaters mats, whichever isnt the wire mesh
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                // The first renderer whose shared material name contains "Turret" wins.
                if (renderer.sharedMaterial && renderer.sharedMaterial.name.Contains("Turret"))
                {
                    barrelRenderer = renderer;
                    break;
                }
            }
        }

        private void Update()
        {
            //neutralise the floaters barrel's own flickering so it doesnt compete with the emission we drive ourselves
            if (barrelRenderer && !BastionWireMesh.IsWireMaterial(barrelRenderer.sharedMaterial) && barrelRenderer.material)
            {
                // Reading .material gives this renderer its own instance, so the shared material
                // keeps its power.
                barrelRenderer.material.SetFloat("_EmPower", 0f);
            }

            //we handle bird skins ourselves, and ganamede modelskincontroller
            //doesnt see the skin by the time display is ready. but whenever the skin DOES change we swap 
            //from a clean cached vanilla material, and leave vanilla alone on the plain skin
            if (birdRenderer && skinController && originalBirdMaterial != null)
            {
                int skinIndex = skinController.currentSkinIndex;
                if (skinIndex != lastSkinIndex)
                {
                    lastSkinIndex = skinIndex;
                    // The Purge skin turns the baby vulture on. Any other skin turns it off.
                    BastionBabyVulture.Set(birdRenderer, skinIndex == GanymedeFollower.PurgeSkinIndex);
                    // The tint always starts from the original shared material, so repeated skin
                    // changes don't stack.
                    Material tinted = GanymedeFollower.GetTintedBirdMaterial(skinIndex, originalBirdMaterial);
                    // A null tint leaves the current material in place.
                    if (tinted)
                    {
                        birdRenderer.material = tinted;
                    }
                }
            }
        }

        private static Transform FindDeep(Transform root, string childName)
        {
            // Depth-first and includes the root. The first match in child order wins, and it
            // returns null if there's none.
            if (root.name == childName)
            {
                return root;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindDeep(root.GetChild(i), childName);
                if (found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

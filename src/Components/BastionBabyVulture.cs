using BastionMod.Survivors.Bastion.Components;
using RoR2;
using UnityEngine;
namespace BastionMod.Survivors.Bastion.Components
{
	/// <summary>
	/// Swaps a bird renderer's mesh for the "purge" mesh and adds extra parts. The original mesh is
	/// kept so it can be restored.
	/// </summary>
	public class BastionBabyVulture : MonoBehaviour               // one instance per bird renderer
	{
		SkinnedMeshRenderer stock;
		Mesh stockMesh;
		System.Collections.Generic.List<GameObject> parts;  // the extra parts, built once per instance

		// Turns the swapped mesh and its extra parts on or off for a bird renderer
		internal static void Set(Renderer birdRenderer, bool wanted)
		{
			var smr = birdRenderer as SkinnedMeshRenderer;
			if (!smr) return;
			var v = smr.GetComponent<BastionBabyVulture>();
			if (!v)
			{
				if (!wanted) return;            // never applied: nothing to undo
				v = smr.gameObject.AddComponent<BastionBabyVulture>();
				v.stock = smr;
				// The stock mesh is captured when the component is first added, before any swap,
				// so turning the effect off restores the original.
				v.stockMesh = smr.sharedMesh;
			}
			v.Apply(wanted);
		}

		void Apply(bool wanted)
		{
			var mesh = BastionWireMesh.Get(stockMesh, "purge");
			// Parts are built only once. If the kit returns no pieces, the list stays empty and is
			// never rebuilt, so the swap stays off.
			if (parts == null && wanted && mesh)
			{
				parts = new System.Collections.Generic.List<GameObject>();
				var binds = BastionWireMesh.GetBindposes(stockMesh, "purge");
				foreach (var piece in BastionPurgeKit.Get("purge.bird.kit.bin", binds, stockMesh.bounds))
				{
					var go = new GameObject("BabyVulture" + piece.name);
					go.layer = stock.gameObject.layer;          // inherit the bird's layer
					// With false, the local position is zero under the bird, so the part lines up
					// with it.
					go.transform.SetParent(stock.transform, false);          // inherits the bird's animation offset
					var part = go.AddComponent<SkinnedMeshRenderer>();
					part.sharedMesh = piece.mesh;
					part.bones = stock.bones;              // shares the live skeleton: they move as one
					part.rootBone = stock.rootBone;
					part.localBounds = stock.localBounds;
					part.updateWhenOffscreen = stock.updateWhenOffscreen;
					part.quality = stock.quality;
					part.sharedMaterial = piece.material;
					parts.Add(go);
				}
			}
			// The mesh is swapped only when at least one part exists, so a failed build leaves the
			// stock look intact.
			var on = wanted && parts != null && parts.Count > 0;
			stock.sharedMesh = on ? mesh : stockMesh;
			if (parts != null) foreach (var go in parts) go.SetActive(on);
		}
	}
}

using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BastionMod.Modules
{
    internal static class Asset
    {
        internal const string BundleName = "bastionassets";

        internal static AssetBundle MainAssetBundle;

        /// <summary>
        /// Loads the bundle that ships beside the mod's assembly, then the materials built on the game's shader.
        /// </summary>
        internal static void LoadAssetBundle()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(BastionPlugin).Assembly.Location), BundleName);
            MainAssetBundle = AssetBundle.LoadFromFile(path);
            if (MainAssetBundle == null)
            {
                Log.Error("Asset bundle not found at " + path);
                return;
            }
            Materials.Init();
        }

        /// <summary>
        /// Loads a bundle prefab, makes it an effect that plays soundName, and registers it.
        /// </summary>
        internal static GameObject LoadEffect(AssetBundle bundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = bundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.Error("Effect " + resourceName + " is missing from the asset bundle.");
                return null;
            }
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component) component = effect.AddComponent<EffectComponent>();
            component.soundName = soundName;
            component.parentToReferencedTransform = parentToTransform;
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Puts every material under the object on the game's standard shader, keeping its properties.
        /// </summary>
        internal static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            foreach (Renderer renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.sharedMaterial && Materials.hopooShader) renderer.sharedMaterial.shader = Materials.hopooShader;
            }
        }
    }

    internal static class Materials
    {
        internal static Shader hopooShader;

        /// <summary>The plain material on the game's standard shader that the casings copy.</summary>
        internal static Material hotpoo;

        internal static void Init()
        {
            hopooShader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            hotpoo = new Material(hopooShader) { name = "hotpoo" };
        }
    }

    internal static class Skins
    {
        /// <summary>
        /// A square icon split along its diagonals into four triangles, one colour each.
        /// </summary>
        internal static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int dx = 2 * x + 1 - size, dy = 2 * y + 1 - size;
                    texture.SetPixel(x, y, dy >= Mathf.Abs(dx) ? top : -dy >= Mathf.Abs(dx) ? bottom : dx > 0 ? right : left);
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}

// Stand-in for R2API (prefabs, the stat hook, language tokens, network messages delivered by loopback),
// the generated On.RoR2 hooks (each handler wraps the original, several chain), and RoR2BepInExPack's asset paths.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";

        /// <summary>A copy kept as a prefab: it stays inactive, so only instances of it run.</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored in this stub. The clone is only copied, renamed and kept
            // as an asset, while R2API also registers it as a network prefab when the flag is
            // true.
            GameObject clone = Cloner.Clone(g, out _);
            clone.name = nameToSet;
            Host.MarkAsset(clone);
            return clone;
        }
    }

    public static class LanguageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.language";
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = "com.bepis.r2api.recalculatestats";

        /// <summary>
        /// This stub carries only these fields. R2API's arguments also include others, such as
        /// shield and cooldown modifiers, which no hook can set here.
        /// </summary>
        public class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseRegenAdd, armorAdd, baseDamageAdd, damageMultAdd;
            public float baseAttackSpeedAdd, attackSpeedMultAdd, baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd, critAdd;
            public int moveSpeedRootCount;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        public const string PluginGUID = "com.bepis.r2api.networking";
        internal static readonly HashSet<Type> registered = new HashSet<Type>();
        public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => registered.Add(typeof(TMessage));
    }
}

namespace R2API.Networking.Interfaces
{
    public static class NetMessageExtensions
    {
        /// <summary>Delivered by loopback: serialized, read back into a new message and received here.</summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            Type t = message.GetType();
            if (!NetworkingAPI.registered.Contains(t)) throw new InvalidOperationException(t.Name + " is not a registered message type.");
            var writer = new NetworkWriter();
            message.Serialize(writer);
            // In this stub the destination is only written to the trace, and the copy's OnReceived
            // runs at once in this process. R2API sends the message over the network to the chosen
            // side.
            var copy = (INetMessage)Activator.CreateInstance(t);
            copy.Deserialize(new NetworkReader(writer.ToArray()));
            Trace.Write($"net message {t.Name} to {destination}");
            copy.OnReceived();
        }
    }

    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}

namespace On.RoR2
{
    static class Chain
    {
        /// <summary>Wraps the original in each handler, the last added outermost.</summary>
        internal static T Build<T, H>(T original, List<H> hooks, Func<H, T, T> wrap)
        {
            T f = original;
            foreach (H h in hooks) f = wrap(h, f);
            return f;
        }
    }

    public static class PurchaseInteraction
    {
        public delegate void orig_OnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate bool orig_CanBeAffordedByInteractor(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate bool hook_CanBeAffordedByInteractor(orig_CanBeAffordedByInteractor orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);

        static readonly List<hook_OnInteractionBegin> begin = new List<hook_OnInteractionBegin>();
        static readonly List<hook_CanBeAffordedByInteractor> afford = new List<hook_CanBeAffordedByInteractor>();
        public static event hook_OnInteractionBegin OnInteractionBegin { add => begin.Add(value); remove => begin.Remove(value); }
        public static event hook_CanBeAffordedByInteractor CanBeAffordedByInteractor { add => afford.Add(value); remove => afford.Remove(value); }

        internal static void CallOnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator) =>
            Chain.Build<orig_OnInteractionBegin, hook_OnInteractionBegin>((s, a) => s.OnInteractionBeginOriginal(a), begin, (h, inner) => (s, a) => h(inner, s, a))(self, activator);

        internal static bool CallCanBeAffordedByInteractor(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator) =>
            Chain.Build<orig_CanBeAffordedByInteractor, hook_CanBeAffordedByInteractor>((s, a) => s.CanBeAffordedByInteractorOriginal(a), afford, (h, inner) => (s, a) => h(inner, s, a))(self, activator);
    }

    public static class Chat
    {
        public delegate void orig_AddMessage_string(string message);
        public delegate void hook_AddMessage_string(orig_AddMessage_string orig, string message);
        static readonly List<hook_AddMessage_string> hooks = new List<hook_AddMessage_string>();
        public static event hook_AddMessage_string AddMessage_string { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void CallAddMessage(string message) =>
            Chain.Build<orig_AddMessage_string, hook_AddMessage_string>(global::RoR2.Chat.AddMessageOriginal, hooks, (h, inner) => m => h(inner, m))(message);
    }
}

namespace RoR2BepInExPack.GameAssetPathsBetter
{
    public static class RoR2_Base_Commando { public const string CommandoGrenadeProjectile_prefab = "RoR2/Base/Commando/CommandoGrenadeProjectile.prefab"; }
    public static class RoR2_Base_Drones
    {
        public const string Drone1Body_prefab = "RoR2/Base/Drones/Drone1Body.prefab";
        public const string Drone1Master_prefab = "RoR2/Base/Drones/Drone1Master.prefab";
    }
    public static class RoR2_Base_Common_VFX
    {
        public const string ExplosionVFX_prefab = "RoR2/Base/Common/VFX/ExplosionVFX.prefab";
        public const string Hitspark1_prefab = "RoR2/Base/Common/VFX/Hitspark1.prefab";
        public const string LevelUpEffect_prefab = "RoR2/Base/Common/VFX/LevelUpEffect.prefab";
        public const string MuzzleflashSmokeRing_prefab = "RoR2/Base/Common/VFX/MuzzleflashSmokeRing.prefab";
        public const string BasicThrowableVisualizer_prefab = "RoR2/Base/Common/VFX/BasicThrowableVisualizer.prefab";
        public const string matHealingCross_mat = "RoR2/Base/Common/VFX/matHealingCross.mat";
        public const string matLaserPointerBeam_mat = "RoR2/Base/Common/VFX/matLaserPointerBeam.mat";
    }
    public static class RoR2_DLC2_HealAndRevive { public const string HealAndRevive_asset = "RoR2/DLC2/HealAndRevive/HealAndRevive.asset"; }
    public static class RoR2_Base_Bandit2 { public const string Bandit2Crosshair_prefab = "RoR2/Base/Bandit2/Bandit2Crosshair.prefab"; }
    public static class RoR2_Base_Toolbot
    {
        public const string SMGCrosshair_prefab = "RoR2/Base/Toolbot/SMGCrosshair.prefab";
        public const string ToolbotGrenadeLauncherCrosshair_prefab = "RoR2/Base/Toolbot/ToolbotGrenadeLauncherCrosshair.prefab";
    }
    public static class RoR2_Base_UI
    {
        public const string SimpleDotCrosshair_prefab = "RoR2/Base/UI/SimpleDotCrosshair.prefab";
        public const string WideBracketCrosshair_prefab = "RoR2/Base/UI/WideBracketCrosshair.prefab";
    }
}

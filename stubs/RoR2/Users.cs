// Stand-in for the game's local user: the profile (unlockables and achievements, saved to a file), the local and
// network user, loadouts with their unlock rules, the character select preview, and achievements run as the
// game runs them for a local user (installed for the body they require, server-tracked where they ask).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2.Skills;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        static Action next;
        public static event Action onNextUpdate { add => next += value; remove => next -= value; }
        static RoR2Application() => Host.afterFrame += () => { Action a = next; next = null; a?.Invoke(); };
    }

    public class UserProfile
    {
        readonly HashSet<string> unlockables = new HashSet<string>();
        readonly HashSet<string> achievements = new HashSet<string>();
        readonly string path;

        public UserProfile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split(' ');
                if (p.Length == 2) (p[0] == "achievement" ? achievements : unlockables).Add(p[1]);
            }
        }

        public bool HasUnlockable(UnlockableDef def) => !def || unlockables.Contains(def.cachedName);
        public bool HasAchievement(string id) => achievements.Contains(id);

        public void GrantUnlockable(UnlockableDef def)
        {
            if (!def || !unlockables.Add(def.cachedName)) return;
            Trace.Write("unlocked " + def.cachedName);
            Save();
        }

        internal void AddAchievement(string id) { achievements.Add(id); Save(); }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, achievements.Select(a => "achievement " + a).Concat(unlockables.Select(u => "unlockable " + u)));
        }
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public bool isUIFocused;
        public CharacterBody cachedBody => currentNetworkUser && currentNetworkUser.master ? currentNetworkUser.master.GetBody() : null;
    }

    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> users = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => users;
        public static LocalUser GetFirstLocalUser() => users.FirstOrDefault();
    }

    public class NetworkUser : MonoBehaviour
    {
        internal static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public static IReadOnlyList<NetworkUser> readOnlyInstancesList => instances;
        public static event Action<NetworkUser> onLoadoutChangedGlobal;

        public CharacterMaster master;
        public LocalUser localUser;
        public readonly NetworkLoadout networkLoadout;
        public NetworkUser() { networkLoadout = new NetworkLoadout(this); }
        public List<UnlockableDef> unlockables => UnlockableCatalog.defs.Where(d => localUser.userProfile.HasUnlockable(d)).ToList();
        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
        void Awake() => instances.Add(this);
        void OnDestroy() => instances.Remove(this);
        internal void LoadoutChanged() => onLoadoutChangedGlobal?.Invoke(this);
    }

    public class NetworkLoadout
    {
        readonly NetworkUser owner;
        readonly Loadout loadout = new Loadout();
        internal NetworkLoadout(NetworkUser owner) { this.owner = owner; }
        public void CopyLoadout(Loadout dest) => loadout.Copy(dest);
        public void SetLoadout(Loadout src) { src.Copy(loadout); owner.LoadoutChanged(); }
    }

    /// <summary>The chosen skill variant per body and skill slot, and the chosen skin per body.</summary>
    public class Loadout
    {
        Dictionary<(BodyIndex, int), uint> variants = new Dictionary<(BodyIndex, int), uint>();
        Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

        public static Loadout RequestInstance() => new Loadout();
        public static Loadout ReturnInstance(Loadout loadout) => null;

        public void Copy(Loadout dest)
        {
            dest.variants = new Dictionary<(BodyIndex, int), uint>(variants);
            dest.skins = new Dictionary<BodyIndex, uint>(skins);
        }

        public uint GetSkillVariant(BodyIndex body, int skillSlot) => variants.TryGetValue((body, skillSlot), out uint v) ? v : 0u;
        public void SetSkillVariant(BodyIndex body, int skillSlot, uint variant) => variants[(body, skillSlot)] = variant;
        public uint GetSkinIndex(BodyIndex body) => skins.TryGetValue(body, out uint s) ? s : 0u;
        public void SetSkinIndex(BodyIndex body, uint skin) => skins[body] = skin;

        /// <summary>A variant or skin whose unlockable the profile lacks goes back to the first one.</summary>
        public void EnforceUnlockables(UserProfile profile)
        {
            foreach (var key in variants.Keys.ToList())
            {
                GenericSkill[] slots = BodyCatalog.GetBodyPrefab(key.Item1)?.GetComponents<GenericSkill>() ?? new GenericSkill[0];
                SkillFamily family = key.Item2 < slots.Length ? slots[key.Item2].skillFamily : null;
                if (!family || variants[key] >= family.variants.Length) { variants[key] = 0; continue; }
                SkillFamily.Variant v = family.variants[variants[key]];
                if (profile.HasUnlockable(v.unlockableDef)) continue;
                Trace.Write($"loadout: {v.skillDef.skillName} is locked ({v.unlockableDef.cachedName})");
                variants[key] = 0;
            }
            foreach (var body in skins.Keys.ToList())
            {
                SkinDef[] all = BodyCatalog.GetBodyPrefab(body)?.GetComponentInChildren<ModelSkinController>(true)?.skins ?? new SkinDef[0];
                SkinDef skin = skins[body] < all.Length ? all[skins[body]] : null;
                if (skin && profile.HasUnlockable(skin.unlockableDef)) continue;
                Trace.Write($"loadout: skin {skins[body]} is {(skin ? "locked (" + skin.unlockableDef.cachedName + ")" : "missing")}");
                skins[body] = 0;
            }
        }

        internal void ApplyTo(CharacterBody body)
        {
            GenericSkill[] slots = body.GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
            {
                SkillFamily family = slots[i].skillFamily;
                uint v = GetSkillVariant(body.bodyIndex, i);
                if (family && v < family.variants.Length) slots[i].SetBaseSkill(family.variants[v].skillDef);
            }
            body.skinIndex = GetSkinIndex(body.bodyIndex);
        }
    }

    public class CharacterSelectSurvivorPreviewDisplayController : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public NetworkUser networkUser;
        protected Loadout currentLoadout;

        public static bool HasSkillVariantEnabled(Loadout loadout, BodyIndex bodyIndex, SkillFamily skillFamily, SkillDef skillDef)
        {
            GameObject prefab = BodyCatalog.GetBodyPrefab(bodyIndex);
            int slot = prefab ? Array.FindIndex(prefab.GetComponents<GenericSkill>(), s => s.skillFamily == skillFamily) : -1;
            int variant = skillFamily ? Array.FindIndex(skillFamily.variants, v => v.skillDef == skillDef) : -1;
            return slot >= 0 && variant >= 0 && loadout.GetSkillVariant(bodyIndex, slot) == variant;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    /// <summary>Runs the achievements of every loaded assembly for the local user.</summary>
    public static class AchievementManager
    {
        static readonly List<Achievements.BaseAchievement> installed = new List<Achievements.BaseAchievement>();

        internal static void Install(LocalUser user, IEnumerable<Assembly> assemblies)
        {
            foreach (Type t in assemblies.SelectMany(a => a.GetTypes()))
            {
                var attr = t.GetCustomAttribute<RegisterAchievementAttribute>();
                if (attr == null || user.userProfile.HasAchievement(attr.identifier)) continue;
                var a = (Achievements.BaseAchievement)Activator.CreateInstance(t);
                a.Setup(user, attr);
                installed.Add(a);
                a.OnInstall();
            }
            Host.afterFrame += () => { foreach (var a in installed.ToList()) a.CheckBody(); };
        }

        internal static void Remove(Achievements.BaseAchievement a) => installed.Remove(a);
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile => localUser.userProfile;
        internal RegisterAchievementAttribute def;
        BaseServerAchievement server;
        BodyIndex requiredBody = BodyIndex.None;
        bool bodyMet, granted;

        internal void Setup(LocalUser user, RegisterAchievementAttribute attr) { localUser = user; def = attr; }

        public virtual void OnInstall() => requiredBody = LookUpRequiredBodyIndex();
        public virtual void OnUninstall() => SetServerTracked(false);
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        internal void CheckBody()
        {
            CharacterBody body = localUser.cachedBody;
            bool met = requiredBody == BodyIndex.None || (body && body.bodyIndex == requiredBody);
            if (met == bodyMet) return;
            bodyMet = met;
            if (met) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack && server == null && def.serverTrackerType != null)
            {
                server = (BaseServerAchievement)Activator.CreateInstance(def.serverTrackerType);
                server.owner = this;
                server.networkUser = localUser.currentNetworkUser;
                server.OnInstall();
            }
            else if (!shouldTrack && server != null)
            {
                server.OnUninstall();
                server = null;
            }
        }

        public void Grant()
        {
            if (granted) return;
            granted = true;
            Trace.Write("achievement granted " + def.identifier);
            userProfile.AddAchievement(def.identifier);
            userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier));
            if (bodyMet && requiredBody != BodyIndex.None) OnBodyRequirementBroken();
            OnUninstall();
            AchievementManager.Remove(this);
        }
    }

    public abstract class BaseServerAchievement
    {
        internal BaseAchievement owner;
        public NetworkUser networkUser;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected CharacterBody GetCurrentBody() => networkUser ? networkUser.GetCurrentBody() : null;
        protected void Grant() => owner.Grant();
        protected void ServerTryToCompleteActivity() { }
    }

    /// <summary>Granted when the required survivor accepts the offering of the Collective.</summary>
    public abstract class BasePerSurvivorDecompileAchievement : BaseAchievement
    {
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); CollectiveOffering.onOfferingResolvedGlobal += OnResolved; }
        public override void OnBodyRequirementBroken() { CollectiveOffering.onOfferingResolvedGlobal -= OnResolved; base.OnBodyRequirementBroken(); }
        void OnResolved(CharacterBody body, bool accepted) { if (accepted && body == localUser.cachedBody) Grant(); }
    }

    /// <summary>Granted when the required survivor wins the game, or is obliterated, on Monsoon or harder.</summary>
    public abstract class BasePerSurvivorClearGameMonsoonAchievement : BaseAchievement
    {
        public override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); Run.onClientGameOverGlobal += OnGameOver; }
        public override void OnBodyRequirementBroken() { Run.onClientGameOverGlobal -= OnGameOver; base.OnBodyRequirementBroken(); }
        void OnGameOver(Run run, RunReport report)
        {
            if (report.gameEnding && (report.gameEnding.isWin || report.gameEnding.name == "ObliterationEnding") && run.selectedDifficulty >= DifficultyIndex.Hard) Grant();
        }
    }
}

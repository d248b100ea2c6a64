// The stand-in game's own flow, which the example drives: boot (plugins, then content), a run for the local
// player with their profile and loadout, stages with their scene pieces, monsters, the select screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Game
    {
        public static LocalUser User { get; private set; }
        public static CharacterMaster Player { get; private set; }
        public static CharacterBody Body => Player ? Player.GetBody() : null;

        public static void Boot(string gameRoot, IEnumerable<Type> plugins)
        {
            Chainloader.Start(gameRoot, plugins);
            ContentManager.LoadContent();
        }

        public static SurvivorDef Survivor(string bodyName) => SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab.name == bodyName);

        /// <summary>The local player joins: their profile (unlockables and achievements) and their user.</summary>
        public static void Join()
        {
            var profile = new UserProfile(Path.Combine(Paths.GameRootPath, "UserProfiles", "profile.txt"));
            var userObject = new GameObject("NetworkUser");
            Object.DontDestroyOnLoad(userObject);
            NetworkUser networkUser = userObject.AddComponent<NetworkUser>();
            User = new LocalUser { userProfile = profile, currentNetworkUser = networkUser };
            networkUser.localUser = User;
            LocalUserManager.users.Add(User);
        }

        /// <summary>Starts a run for the local player with the given body; the loadout is held to the profile's unlocks.</summary>
        public static void StartRun(GameObject bodyPrefab, Loadout loadout, DifficultyIndex difficulty, bool withDlc2)
        {
            var runObject = new GameObject("Run");
            Object.DontDestroyOnLoad(runObject);
            Run run = runObject.AddComponent<Run>();
            run.selectedDifficulty = difficulty;
            if (withDlc2) run.enabledExpansions.Add(Placeholders.Game.Load<ExpansionDef>("DLC2"));

            Player = Object.Instantiate(Placeholders.Game.Load<GameObject>("Prefabs/CharacterMasters/PlayerMaster")).GetComponent<CharacterMaster>();
            Object.DontDestroyOnLoad(Player.gameObject);
            Player.bodyPrefab = bodyPrefab;
            Player.teamIndex = TeamIndex.Player;
            Player.playerControlled = true;
            User.currentNetworkUser.master = Player;
            SurvivorDef survivor = Survivor(bodyPrefab.name);
            if (survivor && !User.userProfile.HasUnlockable(survivor.unlockableDef)) Trace.Write($"survivor {survivor.cachedName} is locked ({survivor.unlockableDef.cachedName})");
            loadout.EnforceUnlockables(User.userProfile);
            loadout.Copy(Player.loadout);
            AchievementManager.Install(User, AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
        }

        /// <summary>Loads a stage: the old scene goes, the scene's pieces and a teleporter stand, the player spawns at the origin.</summary>
        public static CharacterBody LoadStage(string sceneName)
        {
            Host.UnloadScene();
            var sceneDef = ScriptableObject.CreateInstance<SceneDef>();
            sceneDef.cachedName = sceneDef.name = sceneName;
            GameObject pieces = Placeholders.Game.Load<GameObject>("Scenes/" + sceneName);
            if (pieces) Object.Instantiate(pieces);
            new GameObject("Teleporter").AddComponent<TeleporterInteraction>().transform.position = new Vector3(0f, 0f, 40f);
            var stage = new GameObject("Stage").AddComponent<Stage>();
            stage.sceneDef = sceneDef;
            Trace.Write("stage " + sceneName);
            return Player.SpawnBody(Vector3.zero, Quaternion.identity);
        }

        public static CharacterBody SpawnMonster(string bodyName, Vector3 position, bool boss = false)
        {
            CharacterMaster master = Object.Instantiate(Placeholders.Game.Load<GameObject>("Prefabs/CharacterMasters/MonsterMaster")).GetComponent<CharacterMaster>();
            master.bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(bodyName));
            master.isBoss = boss;
            return master.SpawnBody(position, Quaternion.identity);
        }

        /// <summary>Places a piece of the game's world (an interactable, a pressure plate) from the placeholder list.</summary>
        public static GameObject Place(string key, Vector3 position) => Object.Instantiate(Placeholders.Game.Load<GameObject>(key), position, Quaternion.identity);

        /// <summary>The character select screen: the survivor's display, told which user it shows.</summary>
        public static GameObject ShowSelectScreen(SurvivorDef survivor)
        {
            GameObject display = Object.Instantiate(survivor.displayPrefab);
            foreach (var preview in display.GetComponentsInChildren<CharacterSelectSurvivorPreviewDisplayController>()) preview.networkUser = User.currentNetworkUser;
            // the preview wears the skin of each loadout that reaches it while it is shown
            Action<NetworkUser> wear = null;
            wear = user =>
            {
                if (!display) { NetworkUser.onLoadoutChangedGlobal -= wear; return; }
                var loadout = new Loadout();
                user.networkLoadout.CopyLoadout(loadout);
                display.GetComponentInChildren<ModelSkinController>()?.ApplySkin((int)loadout.GetSkinIndex(survivor.bodyPrefab.GetComponent<CharacterBody>().bodyIndex));
            };
            NetworkUser.onLoadoutChangedGlobal += wear;
            return display;
        }
    }
}

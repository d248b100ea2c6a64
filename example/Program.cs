// The start: it plays the host's part. It loads the plugins as BepInEx does, lets the game load content, starts a
// run with BAS-10 for the local player, then plays the commands it is given frame by frame and prints the trace.
//
//   dotnet example/bin/Example.dll [--dir GAME_ROOT] [--with scepter|betterui] [--body NAME] [--stage NAME]
//       [--loadout primary=1,secondary=1,utility=1,special=1] [--skin N] [--difficulty monsoon] [--no-dlc2] [--select]
//       "COMMAND" ...        (commands may also be joined with ';')
//
// Commands: hold|release|tap SLOT, key KEYCODE, aim x,y,z, move x,z, jump, wait SECONDS, give ITEM [N],
// equip EQUIPMENT, use, spawn BODY x,y,z [boss], place chest|plate x,y,z, interact NAME, hurt N,
// hit BODY N [INFLICTOR], stage NAME, teleporter start|charge, gameover ENDING, offering accept|reject,
// meridian, threshold, framesteps N (each later frame runs N fixed steps, as when frames are slow), status [BODY]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BastionMod;
using RoR2;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// Slot names in input order; a name's index picks its entry in held and tapped, its skill
    /// button in Frame, and the skill slot that --loadout sets, so "utility" is index 2 and drives
    /// bank.skill3.
    /// </summary>
    static readonly string[] slots = { "primary", "secondary", "utility", "special" };
    /// <summary>
    /// A held slot stays pressed on every frame until released, while a tapped slot is cleared
    /// after the next frame is pushed, so a tap presses its button for exactly one frame.
    /// </summary>
    static readonly bool[] held = new bool[4], tapped = new bool[4];
    /// <summary>
    /// Stays null until the first aim command; after that every frame re-aims from the body's
    /// current aim origin toward this point, so the aim keeps tracking it while the body moves.
    /// </summary>
    static Vector3? aimPoint;
    /// <summary>
    /// Kept across frames until the next move command replaces it.
    /// </summary>
    static Vector3 moveVector;
    /// <summary>
    /// Like a tap, this is pushed for one frame and then cleared.
    /// </summary>
    static bool jump;

    /// <summary>
    /// Reads the options and commands, boots the game with the chosen plugins, builds the loadout,
    /// starts the run on a stage and plays each command in order.
    /// </summary>
    static int Main(string[] args)
    {
        var options = new Dictionary<string, List<string>>();
        var commands = new List<string>();
        // Any argument not starting with "--" is command text split on ';', so "hold primary; wait
        // 1" becomes two commands. An option takes the next argument as its value, except select
        // and no-dlc2, which take none and store "". A repeated option keeps every value.
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--")) { commands.AddRange(args[i].Split(';').Select(c => c.Trim()).Where(c => c.Length > 0)); continue; }
            string key = args[i].Substring(2);
            bool flag = key == "select" || key == "no-dlc2";
            if (!options.ContainsKey(key)) options[key] = new List<string>();
            options[key].Add(flag ? "" : args[++i]);
        }
        // Returns the first value given for an option, or null when it was not given.
        string Opt(string key) => options.TryGetValue(key, out var v) ? v[0] : null;

        Trace.Echo = true;
        // BastionPlugin is always loaded first; each --with adds one more plugin, and any other
        // name throws before the game boots.
        var plugins = new List<Type> { typeof(BastionPlugin) };
        foreach (string with in options.TryGetValue("with", out var w) ? w : new List<string>())
            plugins.Add(with == "scepter" ? typeof(AncientScepter.AncientScepterMain) : with == "betterui" ? typeof(BetterUI.BetterUIPlugin) : throw new ArgumentException("--with scepter|betterui"));
        // The game root comes from --dir, or the current directory, and is made absolute.
        Game.Boot(Path.GetFullPath(Opt("dir") ?? "."), plugins);
        Game.Join();

        // The body is named by --body and defaults to BastionPlugin.bodyName; its index is then
        // read from the prefab's CharacterBody.
        GameObject bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(Opt("body") ?? BastionPlugin.bodyName));
        BodyIndex body = bodyPrefab.GetComponent<CharacterBody>().bodyIndex;
        var loadout = new Loadout();
        // Each "slot=variant" pair sets one skill slot, and parts without '=' are skipped, so
        // "secondary=1,special=1" sets slots 1 and 3 to variant 1.
        foreach (string pair in (Opt("loadout") ?? "").Split(',').Where(p => p.Contains("=")))
            loadout.SetSkillVariant(body, Array.IndexOf(slots, pair.Split('=')[0]), uint.Parse(pair.Split('=')[1]));
        if (Opt("skin") != null) loadout.SetSkinIndex(body, uint.Parse(Opt("skin")));
        // The loadout goes through EnforceUnlockables with the user's profile before the select
        // screen or the run sees it.
        loadout.EnforceUnlockables(Game.User.userProfile);
        // With --select, the preview is shown with the same loadout before the run starts.
        if (options.ContainsKey("select")) SelectScreen(Game.Survivor(bodyPrefab.name), loadout);

        // "monsoon" maps to DifficultyIndex.Hard and any other value, or none, to Normal; the last
        // argument is true unless --no-dlc2 is given.
        Game.StartRun(bodyPrefab, loadout, Opt("difficulty") == "monsoon" ? DifficultyIndex.Hard : DifficultyIndex.Normal, !options.ContainsKey("no-dlc2"));
        Game.LoadStage(Opt("stage") ?? "golemplains");
        // One step runs after the stage loads and before the first command is played.
        Host.Step();
        foreach (string command in commands) Play(command);
        return 0;
    }

    /// <summary>The select screen: the preview shows, then the user's loadout reaches it.</summary>
    static void SelectScreen(SurvivorDef survivor, Loadout loadout)
    {
        // The preview's "body" renderer is looked up first, so its emission colour can be sampled
        // before and after the loadout arrives.
        GameObject display = Game.ShowSelectScreen(survivor);
        Renderer lights = display.GetComponent<ChildLocator>().FindChild("body").GetComponent<Renderer>();
        Host.Step();
        // The loadout is set only after one step, so the preview first appears without it and then
        // receives it.
        Game.User.currentNetworkUser.networkLoadout.SetLoadout(loadout);
        // Ten samples 0.2 seconds apart cover about two seconds of the preview's light colour.
        for (int i = 0; i < 10; i++)
        {
            Host.Run(0.2f);
            Trace.Write("preview lights " + lights.sharedMaterial.GetColor("_EmColor"));
        }
        // Prints the skill names set on the turret and artillery stance defs; an unset slot prints
        // as empty.
        var defs = BastionMod.Survivors.Bastion.BastionStaticValues.TurretDef;
        var artillery = BastionMod.Survivors.Bastion.BastionStaticValues.ArtilleryDef;
        Trace.Write("preview bird " + display.GetComponent<ChildLocator>().FindChild("Ganamede").GetComponentInChildren<Renderer>(true).sharedMaterial.name);
        Trace.Write($"preview stances: turret {defs.primary?.skillName}/{defs.utility?.skillName}/{defs.special?.skillName}, artillery {artillery.primary?.skillName}/{artillery.utility?.skillName}/{artillery.special?.skillName}");
        // The preview is destroyed and one step runs before the run starts.
        Object.Destroy(display);
        Host.Step();
    }

    /// <summary>
    /// Parses comma-separated numbers in the invariant culture, so '.' is always the decimal mark.
    /// Two numbers give x and z with y = 0, as used by move, so "3,4" becomes (3, 0, 4); three
    /// numbers give x, y, z.
    /// </summary>
    static Vector3 Vec(string s)
    {
        float[] f = s.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return f.Length == 2 ? new Vector3(f[0], 0f, f[1]) : new Vector3(f[0], f[1], f[2]);
    }

    /// <summary>
    /// Finds the living body, other than the player's, whose name contains the given text and that
    /// is closest to the player by squared distance; returns null when none matches.
    /// </summary>
    static CharacterBody Nearest(string name) => Object.FindObjectsOfType<CharacterBody>()
        .Where(b => b != Game.Body && b.name.Contains(name) && b.healthComponent.alive).OrderBy(b => (b.transform.position - Game.Body.transform.position).sqrMagnitude).FirstOrDefault();

    /// <summary>One frame with the held and tapped inputs.</summary>
    static void Frame()
    {
        // Without a body or input bank nothing is pushed, but taps and jump are still cleared and
        // the step still runs.
        CharacterBody body = Game.Body;
        InputBankTest bank = body ? body.inputBank : null;
        if (bank)
        {
            // The direction is recomputed each frame from the current aim origin, so it is not
            // normalised here.
            if (aimPoint.HasValue) bank.aimDirection = aimPoint.Value - bank.aimOrigin;
            bank.moveVector = moveVector;
            // A skill counts as pressed when it is held or was tapped since the last frame.
            bank.skill1.PushState(held[0] || tapped[0]);
            bank.skill2.PushState(held[1] || tapped[1]);
            bank.skill3.PushState(held[2] || tapped[2]);
            bank.skill4.PushState(held[3] || tapped[3]);
            bank.jump.PushState(jump);
        }
        // Clearing after the push makes a tap last exactly one frame; the next frame pushes the
        // button as released unless it is also held.
        Array.Clear(tapped, 0, 4);
        jump = false;
        Host.Step();
    }

    /// <summary>
    /// Input commands each run one frame so they take effect at once; item, spawn, damage and event
    /// commands act without advancing time, and an unknown command throws.
    /// </summary>
    static void Play(string command)
    {
        string[] a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        CharacterBody body = Game.Body;
        Trace.Write("> " + command);
        switch (a[0])
        {
            case "hold": held[Array.IndexOf(slots, a[1])] = true; Frame(); break;
            case "release": held[Array.IndexOf(slots, a[1])] = false; Frame(); break;
            case "tap": tapped[Array.IndexOf(slots, a[1])] = true; Frame(); break;
            case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), a[1])); Frame(); break;
            case "aim": aimPoint = Vec(a[1]); Frame(); break;
            case "move": moveVector = Vec(a[1]); Frame(); break;
            case "jump": jump = true; Frame(); break;
            case "wait":
                // Converts seconds into frames of fixedStepsPerFrame fixed steps each. With a
                // fixedDeltaTime of 0.02, "wait 1" runs 50 frames at one step per frame, but only
                // 10 after "framesteps 5".
                int frames = Mathf.RoundToInt(float.Parse(a[1], CultureInfo.InvariantCulture) / (Time.fixedDeltaTime * Host.fixedStepsPerFrame));
                for (int i = 0; i < frames; i++) Frame();
                break;
            // Items go to the player's inventory through Game.Player, with a default count of 1.
            case "give": Game.Player.inventory.GiveItem(ItemCatalog.FindItemIndex(a[1]), a.Length > 2 ? int.Parse(a[2]) : 1); break;
            case "equip": body.inventory.SetEquipmentIndex(EquipmentCatalog.FindEquipmentIndex(a[1])); break;
            case "use": body.GetComponent<EquipmentSlot>().ExecuteIfReady(); break;
            case "spawn": Game.SpawnMonster(a[1], Vec(a[2]), a.Length > 3 && a[3] == "boss"); break;
            // "chest" places a chest; any other kind places a pressure plate.
            case "place": Game.Place(a[1] == "chest" ? "Prefabs/NetworkedObjects/Chest1" : "Prefabs/NetworkedObjects/PressurePlate", Vec(a[2])); break;
            case "interact":
                // Picks the purchase interaction whose name contains the text and that is nearest
                // the player's body, then interacts with it through the player's Interactor.
                PurchaseInteraction target = Object.FindObjectsOfType<PurchaseInteraction>().Where(p => p.name.Contains(a[1]))
                    .OrderBy(p => (p.transform.position - body.transform.position).sqrMagnitude).FirstOrDefault();
                if (target) body.GetComponent<Interactor>().AttemptInteraction(target.gameObject);
                else Trace.Write("nothing to interact with named " + a[1]);
                break;
            // The damage has no attacker and lands at the body's core.
            case "hurt": body.healthComponent.TakeDamage(new DamageInfo { damage = float.Parse(a[1], CultureInfo.InvariantCulture), position = body.corePosition }); break;
            case "hit":
                CharacterBody victim = Nearest(a[1]);
                if (!victim) { Trace.Write("nothing to hit named " + a[1]); break; }
                // The player's body is always the attacker; a fourth argument makes a new empty
                // object with that name to act as the inflictor, and otherwise the player's body
                // is the inflictor too.
                GameObject inflictor = a.Length > 3 ? new GameObject(a[3]) : body.gameObject;
                victim.healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, inflictor = inflictor, damage = float.Parse(a[2], CultureInfo.InvariantCulture), position = victim.corePosition });
                break;
            // One frame runs after the new stage loads.
            case "stage": Game.LoadStage(a[1]); Frame(); break;
            case "teleporter":
                // Uses the first teleporter found: "start" begins charging and any other word
                // finishes the charge.
                TeleporterInteraction teleporter = Object.FindObjectsOfType<TeleporterInteraction>().First();
                if (a[1] == "start") teleporter.BeginCharging(); else teleporter.FinishCharging();
                break;
            case "gameover": Run.instance.BeginGameOver(Placeholders.Game.Load<GameEndingDef>(a[1])); break;
            case "offering": CollectiveOffering.Resolve(body, a[1] == "accept"); break;
            case "meridian": MeridianEventTriggerInteraction.Complete(); break;
            case "threshold": SoulboundThreshold.DefeatGuardian(); break;
            // This changes how many fixed steps every later frame runs, and so how many frames a
            // later wait runs.
            case "framesteps": Host.fixedStepsPerFrame = int.Parse(a[1]); break;
            // With a name, reports the nearest matching body; otherwise reports the player.
            case "status": Status(a.Length > 1 ? Nearest(a[1]) : body); break;
            default: throw new ArgumentException("unknown command: " + command);
        }
    }

    static void Status(CharacterBody body)
    {
        // A missing body prints a message instead of throwing.
        if (!body) { Trace.Write("status: no body"); return; }
        Transform model = body.modelLocator.modelTransform;
        ChildLocator parts = model.GetComponent<ChildLocator>();
        // The null checks leave these null when the model has no ChildLocator or no such child,
        // and the lights and barrel parts are then left out of the line.
        Renderer lights = parts?.FindChild("body")?.GetComponent<Renderer>(), barrel = parts?.FindChild("barrel")?.GetComponent<Renderer>();
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
        // Lists each skill as name(stock), with "-" for a slot that has no skill def.
        string skills = string.Join("/", body.GetComponents<GenericSkill>().Select(s => $"{(s.skillDef ? s.skillDef.skillName : "-")}({s.stock})"));
        Trace.Write(string.Format(CultureInfo.InvariantCulture,
            "status {0} \"{1}\" hp {2:F1}/{3:F1} armor {4:F1} damage {5:F2} attackSpeed {6:F2} moveSpeed {7:F2} regen {8:F2} at {9} skills {10} visible {11}/{12}",
            body.name, body.GetDisplayName(), body.healthComponent.health, body.maxHealth, body.armor, body.damage, body.attackSpeed, body.moveSpeed, body.regen,
            Trace.F(body.transform.position), skills, renderers.Count(r => r.enabled && !r.forceRenderingOff), renderers.Length)
            + (lights ? " lights " + lights.sharedMaterial.GetColor("_EmColor") : "")
            + (barrel ? string.Format(CultureInfo.InvariantCulture, " barrel glow {0:F2} {1}", barrel.sharedMaterial.GetFloat("_EmPower"), barrel.sharedMaterial.GetColor("_EmColor")) : ""));
        // The meshes the model draws (skins, kit parts, treads) and the bones that emotes and the treads pose.
        Transform head = model.Find("Waist/Torso/Head"), leg = model.Find("Waist/RearLeg.L");
        // Head and leg scales are printed only when both bones are found.
        Trace.Write($"model wears {Meshes(model.GetComponentsInChildren<SkinnedMeshRenderer>().Where(r => r.enabled && !r.forceRenderingOff))}"
            + (head && leg ? $" head scale {Trace.F(head.localScale)} leg scale {Trace.F(leg.localScale)}" : ""));
        // What else is drawn in the world: the artillery marker, and the spent casings by kind.
        foreach (GameObject marker in Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith("HuntressArrowRainIndicator")))
            Trace.Write($"marker at {Trace.F(marker.transform.position)} scale {marker.transform.localScale.x:F1}");
        // Every enabled line renderer in the scene is listed by its first and last point.
        foreach (LineRenderer line in Object.FindObjectsOfType<LineRenderer>().Where(l => l.enabled))
            Trace.Write($"line {line.name} {line.positionCount} points from {Trace.F(line.GetPosition(0))} to {Trace.F(line.GetPosition(line.positionCount - 1))}");
        // A bird not under a CharacterBody is printed with the name of its root object.
        foreach (Renderer bird in Object.FindObjectsOfType<SkinnedMeshRenderer>().Where(r => r.name == "GanymedeMesh"))
            Trace.Write($"bird at {Trace.F(bird.transform.position)} wearing {Meshes(bird.GetComponentsInChildren<SkinnedMeshRenderer>())} in {bird.sharedMaterial.name}{(bird.GetComponentInParent<CharacterBody>() ? "" : " under " + bird.transform.root.name)}");
        // Casings are counted per material name, so each material gets one line.
        foreach (var kind in Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "BastionCasing").GroupBy(r => r.sharedMaterial.name))
            Trace.Write($"casings {kind.Key} x{kind.Count()}");
    }

    /// <summary>
    /// Joins the mesh names with commas, skipping renderers that have no mesh.
    /// </summary>
    static string Meshes(IEnumerable<SkinnedMeshRenderer> renderers) => string.Join(",", renderers.Where(r => r.sharedMesh).Select(r => r.sharedMesh.name));
}

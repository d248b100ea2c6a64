/*
 * Registers the display strings for the BAS-10 survivor with Language.Add: its skills, skins,
 * achievements, unlock prompts and the Jade Thrinch item. Most keys share one prefix. Init only
 * forwards to AddBastionTokens. That method builds a few multi-line texts first, then adds key and
 * text pairs in one pass. The two tank skill descriptions take their numbers from BastionTank's
 * constants, so changing those constants changes the text. Each achievement adds three keys: a
 * name key and a description key built from the same id through the Tokens helpers, and a plain
 * _UNLOCKABLE key.
 */
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Holds no state, so calling Init twice calls Language.Add for every key a second time.
    /// </summary>
    public static class BastionTokens
    {
        /// <summary>
        /// Adds nothing of its own; all keys come from AddBastionTokens.
        /// </summary>
        public static void Init()
        {
            BastionTokens.AddBastionTokens();
        }

        /// <summary>
        /// Only Language.Add is called, once per key in the written order; no key is read back or
        /// checked here.
        /// </summary>
        public static void AddBastionTokens()
        {
            // Most keys are this prefix plus a suffix, e.g. prefix + "NAME" is
            // SYSAVAN_BASTION_NAME. Keys written out in full, like SYSAVAN_BASTION_NEEDS_BIRD
            // below, do not follow a change to this value.
            string prefix = "SYSAVAN_BASTION_";

            // Each tip ends with two Environment.NewLine values, leaving a blank line between tips
            // and two trailing line breaks after the last one.
            string desc = "BAS-10 is a UES combat machine that trades mobility for overwhelming firepower; able to reconfigure between a mobile recon form and devastating stationary emplacements." + System.Environment.NewLine + System.Environment.NewLine
                        + "< ! > Recon form is your only mobile form — use it to reposition, retreat or just to stay on the move when needed." + System.Environment.NewLine + System.Environment.NewLine
                        + "< ! > Assault form's minigun spins up over sustained fire. Keep the trigger held to reach full output." + System.Environment.NewLine + System.Environment.NewLine
                        + "< ! > Bombard form fires explosive shells in a fixed arc in front of where you deploy — face your target BEFORE transforming." + System.Environment.NewLine + System.Environment.NewLine
                        + "< ! > Artillery form rains shells wherever you aim, even over walls." + System.Environment.NewLine + System.Environment.NewLine;

            // Kept in locals and passed to the OUTRO_FLAVOR and OUTRO_FAILURE keys below.
            string outroFlavor = "..and so it left, in search of new life.";
            string outroFailure = "..and so it powered down, dreaming of a small green bird.";

            Language.Add(prefix + "NAME", "BAS-10");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Slumbering Sentry");
            // Pieces are joined with Environment.NewLine, doubled for blank lines; the cMono style
            // tags wrap only the log header and footer.
            Language.Add(prefix + "LORE", "<style=cMono>// RECOVERED AUDIO LOG — UES Safe Travels, cargo bay 4 //</style>" + System.Environment.NewLine + System.Environment.NewLine + "\"Manifest says 'BAS-10, decommissioned UES combat automaton. Inert.' Inert, sure — but the chassis hums if you put your hand on it. Like it's listening." + System.Environment.NewLine + System.Environment.NewLine + "Ramirez wanted to scrap it for parts. The little green bird that's been nesting in the barrel housing had other opinions. Three eyes, all of them judgmental. Pecked him twice." + System.Environment.NewLine + System.Environment.NewLine + "We're leaving them both. Whatever purpose that machine was built for is long past, and honestly? The bird seems to have the situation handled.\"" + System.Environment.NewLine + System.Environment.NewLine + "<style=cMono>// END LOG //</style>");
            Language.Add(prefix + "OUTRO_FLAVOR", outroFlavor);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailure);
            // The LOCKEDBAS10_ keys are written without the prefix, so they keep their names if
            // prefix changes.
            Language.Add("LOCKEDBAS10_NAME", "Dormant BAS-10 Unit");
            Language.Add("LOCKEDBAS10_CONTEXT", "Awaken?");
            Language.Add("LOCKEDBAS10_CONTEXT_OFFER", "Offer the Jade Thrinch and awaken?");
            Language.Add("LOCKEDBAS10_CONTEXT_NEEDBIRD", "Awaken? (Requires a Jade Thrinch)");

            // Skins
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Veteran");
            // Key fragments differ from the shown labels: ALLOYED shows as Config, PURGE as Roost,
            // HOLLOW as Bitumen. Search by key, not by label, when changing a skin.
            Language.Add(prefix + "GILDED_SKIN_NAME", "Gilded");
            Language.Add(prefix + "ALLOYED_SKIN_NAME", "Config");
            Language.Add(prefix + "PURGE_SKIN_NAME", "Roost");
            Language.Add(prefix + "MERIDIAN_SKIN_NAME", "Mk. II");
            Language.Add(prefix + "HOLLOW_SKIN_NAME", "Bitumen");

            // Primary (per-form)
            Language.Add(prefix + "NULL", "");

            // Recon swappable (variant 1, base)
            Language.Add(prefix + "PRIMARY_RECON_NAME", "Assault Rifle");
            // Damage figures in these descriptions are literal text and are not read from skill
            // code, so a balance change needs a matching edit here.
            Language.Add(prefix + "PRIMARY_RECON_DESCRIPTION", "<style=cIsUtility>Agile.</style> Rapidly fire an assault rifle for <style=cIsDamage>80% damage</style>.");

            // Recon swappable (variant 2)
            Language.Add(prefix + "PRIMARY_RECON_SNIPER_NAME", "Marksman Rifle");
            Language.Add(prefix + "PRIMARY_RECON_SNIPER_DESCRIPTION", "<style=cIsUtility>Agile.</style> Fire a precise round for <style=cIsDamage>350% damage</style>.");

            // Recon swappable (variant 3)
            Language.Add(prefix + "PRIMARY_RECON_SHOTGUN_NAME", "Riot Shotgun");
            // The pellet count 16 appears twice in this string, as "16 pellets" and "16x60%", and
            // both must change together.
            Language.Add(prefix + "PRIMARY_RECON_SHOTGUN_DESCRIPTION", "<style=cIsUtility>Agile.</style> Fire a close-range blast of 16 pellets for <style=cIsDamage>16x60% damage</style>.");

            Language.Add(prefix + "PRIMARY_ASSAULT_NAME", "Suppression Minigun");
            // Highlighted phrases use Unity rich-text style tags; each opening <style=...> needs
            // its closing </style> or the rest of the text takes on the style.
            Language.Add(prefix + "PRIMARY_ASSAULT_DESCRIPTION", "Unleash a minigun that <style=cIsUtility>spins up</style> to full speed over sustained fire, dealing <style=cIsDamage>87.5% damage</style> per bullet. <style=cIsUtility>Attack speed increases damage instead of fire rate.</style> Sustained fire <style=cIsDamage>overheats</style> the barrel, letting bullets <style=cIsDamage>ignite</style>.");

            Language.Add(prefix + "PRIMARY_BOMBARD_NAME", "Siege Cannon");
            Language.Add(prefix + "PRIMARY_BOMBARD_DESCRIPTION", "Fire an explosive shell for <style=cIsDamage>325% damage</style> within a fixed firing arc. A trajectory line predicts the impact point.");

            Language.Add(prefix + "PRIMARY_ARTILLERY_NAME", "Artillery Shell");
            // The 3-shell and 1000% figures are repeated in ARTILLERY_DESCRIPTION below, so both
            // strings must agree.
            Language.Add(prefix + "PRIMARY_ARTILLERY_DESCRIPTION", "Fire a shell that rains down on the targeted position for <style=cIsDamage>1000% damage</style>. Holds <style=cIsDamage>3 shells</style>.");

            // Drone capsule
            Language.Add(prefix + "PRIMARY_DRONE_NAME", "Support Capsule");
            // The 4-drone figure is repeated in DRONE_ARTILLERY_DESCRIPTION.
            Language.Add(prefix + "PRIMARY_DRONE_DESCRIPTION", "Launch a support capsule containing <style=cIsUtility>4 GN-4T drones</style> at the targeted position, then return to recon form.");

            Language.Add(prefix + "PROC_BULLET", "Bullet");
            Language.Add(prefix + "PROC_PELLET", "Pellet");
            Language.Add(prefix + "PROC_SHELL", "Shell");

            // Recon secondary (swaps between repair and concussion grenade)
            Language.Add(prefix + "SECONDARY_HEAL_NAME", "Operation : Repair");
            // Read as written, a unit with 400 max health at level 3 would show 10 + 20 + 9 = 39
            // health per second.
            Language.Add(prefix + "SECONDARY_HEAL_DESCRIPTION", "Begin repairing BAS-10 Unit for <style=cIsHealing>10 + 5% max health</style> per second, plus an additional <style=cIsHealing>3 health</style> per level for up to 6 seconds.");

            Language.Add(prefix + "SECONDARY_GRENADE_NAME", "Concussion Charge");
            Language.Add(prefix + "SECONDARY_GRENADE_DESCRIPTION", "<style=cIsUtility>Agile.</style> Hold to aim, release to throw an A-36 Tactical Concussion Grenade for <style=cIsDamage>700% damage</style> on detonation. The blast <style=cIsUtility>has high knockback</style> — usable offensively and as a positioning tool.");

            // Utility (configuration)
            Language.Add(prefix + "RECON_TO_ASSAULT_NAME", "Configuration : Assault");
            // The base deploy texts say stationary; their _TANK_ counterparts below drop that word
            // and add the scepter sentence.
            Language.Add(prefix + "RECON_TO_ASSAULT_DESCRIPTION", "Deploy into a <style=cIsUtility>stationary</style> assault emplacement with <style=cIsHealing>bonus armor</style> and a minigun.");

            Language.Add(prefix + "RECON_TO_BOMBARD_NAME", "Configuration : Bombard");
            Language.Add(prefix + "RECON_TO_BOMBARD_DESCRIPTION", "Deploy into a <style=cIsUtility>stationary</style> siege emplacement with <style=cIsHealing>bonus armor</style>, firing explosive shells in a fixed frontal arc.");

            // Built once and appended to both tank descriptions. With MoveSpeedFraction 0.6 the
            // cast yields 60, and BonusArmor 30 yields 30. The int casts drop fractions, so a
            // fraction of 0.655 would read 65.
            string tankScepter = Tokens.ScepterDescription("Grow treads. You can <style=cIsUtility>drive while deployed</style> at " + (int)(BastionTank.MoveSpeedFraction * 100f) + "% speed, and gain <style=cIsHealing>" + (int)BastionTank.BonusArmor + " more armor</style>.");
            // This key must equal RECON_TO_ASSAULT_NAME with _TANK inserted, because
            // BastionTank.Init builds the tank skill's token by replacing _NAME with _TANK_NAME.
            Language.Add(prefix + "RECON_TO_ASSAULT_TANK_NAME", "Configuration : Assault Tank");
            // Likewise matches the _DESCRIPTION to _TANK_DESCRIPTION replacement in
            // BastionTank.Init.
            Language.Add(prefix + "RECON_TO_ASSAULT_TANK_DESCRIPTION", "Deploy into an assault emplacement with <style=cIsHealing>bonus armor</style> and a minigun." + tankScepter);

            // Every utility variant BastionTank.Init clones gets tokens with _TANK_ inserted, and
            // only these two tank pairs are registered here.
            Language.Add(prefix + "RECON_TO_BOMBARD_TANK_NAME", "Configuration : Siege Tank");
            Language.Add(prefix + "RECON_TO_BOMBARD_TANK_DESCRIPTION", "Deploy into a siege emplacement with <style=cIsHealing>bonus armor</style>, firing explosive shells in an arc ahead of the chassis." + tankScepter);

            Language.Add(prefix + "UTILITY_ASSAULTTORECON_NAME", "Configuration : Recon");
            Language.Add(prefix + "UTILITY_ASSAULTTORECON_DESCRIPTION", "Reconfigure back into the mobile recon form.");

            Language.Add(prefix + "ARTILLERY_NAME", "Configuration : Artillery");
            // Repeats the 3-shell and 1000% figures of PRIMARY_ARTILLERY_DESCRIPTION.
            Language.Add(prefix + "ARTILLERY_DESCRIPTION", "Deploy into a <style=cIsUtility>stationary</style> artillery emplacement. Fire up to <style=cIsDamage>3 shells</style> that rain down on the targeted position for <style=cIsDamage>1000% damage</style> each.");

            Language.Add(prefix + "DRONE_ARTILLERY_NAME", "Configuration : Deploy");
            Language.Add(prefix + "DRONE_ARTILLERY_DESCRIPTION", "Deploy into artillery configuration and launch a single support capsule containing <style=cIsUtility>4 GN-4T drones</style>, then automatically return to recon form.");
            Language.Add(prefix + "TEMPORARY_DRONE", "GN-4T");
            // Registered under the bare key DRONE_DESCRIPTION, outside the prefix, and broken into
            // lines with \n rather than Environment.NewLine.
            Language.Add("DRONE_DESCRIPTION", "[ GN-4T ] \nDrones have a lifetime of 20 seconds.\nThese drones are smaller, faster, and faster firing than regular gunner drones, at the cost of having smaller caliber bullets.\nIncreasing special stocks increases the amount of drones in a capsule.");

            // Achievements
            Language.Add(Tokens.GetAchievementNameToken(prefix + "MASTERY_ACHIEVEMENT"), "BAS-10: Mastery");
            // Each achievement repeats its description under the matching _UNLOCKABLE key on the
            // next line; the two strings are separate and must be edited together.
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "MASTERY_ACHIEVEMENT"), "As BAS-10, beat the game or obliterate on Monsoon.");
            Language.Add(prefix + "MASTERY_UNLOCKABLE", "As BAS-10, beat the game or obliterate on Monsoon.");

            // The id UNLOCK_ACHIEVMENT is used as written for both keys, so whatever defines this
            // achievement must use the same spelling.
            Language.Add(Tokens.GetAchievementNameToken(prefix + "UNLOCK_ACHIEVMENT"), "Electric Sheep");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "UNLOCK_ACHIEVMENT"), "Awaken the sleeping robot on Wetland Aspect with a friendly bird.");
            Language.Add(prefix + "CHARACTER_UNLOCKABLE", "Awaken the sleeping robot in Wetland Aspect with a friendly bird.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "QUICK_KILL_ACHIEVEMENT"), "Protocol : Threat Assessment");
            // The 10-second figure is literal and appears in both the description and the
            // unlockable text.
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "QUICK_KILL_ACHIEVEMENT"), "As BAS-10, kill a teleporter boss within 10 seconds of summoning.");
            Language.Add(prefix + "QUICK_KILL_UNLOCKABLE", "As BAS-10, kill a teleporter boss within 10 seconds of summoning.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "CONSERVATION_ACHIEVEMENT"), "Protocol : Lead Conservation");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "CONSERVATION_ACHIEVEMENT"), "As BAS-10, clear a stage without reconfiguring.");
            Language.Add(prefix + "CONSERVATION_UNLOCKABLE", "As BAS-10, clear a stage without reconfiguring.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "DRONEBUDDY_ACHIEVEMENT"), "Protocol : Reinforcements");
            // The "2 or more" threshold is typed literally in both strings.
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "DRONEBUDDY_ACHIEVEMENT"), "As BAS-10, activate The Back-up with 2 or more mechanical allies.");
            Language.Add(prefix + "DRONEBUDDY_UNLOCKABLE", "As BAS-10, activate The Back-up with 2 or more mechanical allies.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "BOMBARDMULTI_ACHIEVEMENT"), "Protocol : Area Denial");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "BOMBARDMULTI_ACHIEVEMENT"), "As BAS-10, kill 5 or more enemies with a single bombard or artillery shell.");
            Language.Add(prefix + "BOMBARDMULTI_UNLOCKABLE", "As BAS-10, kill 5 or more enemies with a single bombard or artillery shell.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "CROWDFUNDER_ACHIEVEMENT"), "All That Glitters");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "CROWDFUNDER_ACHIEVEMENT"), "As BAS-10, deliver the killing blow to Aurelionite with the Crowdfunder.");
            Language.Add(prefix + "CROWDFUNDER_UNLOCKABLE", "As BAS-10, deliver the killing blow to Aurelionite with the Crowdfunder.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "DECOMPILE_ACHIEVEMENT"), "BAS-10: Accept and Decompile");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "DECOMPILE_ACHIEVEMENT"), "As BAS-10, accept the offering of the Collective.");
            Language.Add(prefix + "DECOMPILE_UNLOCKABLE", "As BAS-10, accept the offering of the Collective.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "MERIDIAN_ACHIEVEMENT"), "BAS-10: Cleared Prime Meridian");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "MERIDIAN_ACHIEVEMENT"), "As BAS-10, complete the Event on Prime Meridian.");
            Language.Add(prefix + "MERIDIAN_UNLOCKABLE", "As BAS-10, complete the Event on Prime Meridian.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "ULTIMA_ACHIEVEMENT"), "BAS-10: Memento Mori");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "ULTIMA_ACHIEVEMENT"), "As BAS-10, defeat what lies beyond the door of Soulbound Threshold.");
            Language.Add(prefix + "ULTIMA_UNLOCKABLE", "As BAS-10, defeat what lies beyond the door of Soulbound Threshold.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "PURGE_ACHIEVEMENT"), "BAS-10: Purge");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "PURGE_ACHIEVEMENT"), "As BAS-10, reject the offering of the Collective.");
            Language.Add(prefix + "PURGE_UNLOCKABLE", "As BAS-10, reject the offering of the Collective.");

            Language.Add(Tokens.GetAchievementNameToken(prefix + "LASTRESORT_ACHIEVEMENT"), "Protocol : Last Resort");
            // Both thresholds, 5 kills and 25% health, are typed in both strings.
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "LASTRESORT_ACHIEVEMENT"), "As BAS-10, kill 5 enemies while below 25% health.");
            Language.Add(prefix + "LASTRESORT_UNLOCKABLE", "As BAS-10, kill 5 enemies while below 25% health.");

            // Item strings use fixed BASTION_GANYMEDE_ keys (NAME, PICKUP, DESC, LORE), not the
            // prefix.
            Language.Add("BASTION_GANYMEDE_NAME", "Jade Thrinch");
            Language.Add("BASTION_GANYMEDE_PICKUP", "Grants a minor bonus to all stats. Also, pings interactables around the player on occasion.");
            Language.Add("BASTION_GANYMEDE_DESC", "A jade finch follows you. Every so often it flies off to <style=cIsUtility>scout the nearest interactable and ping it</style>, will <style=cIsUtility>perch on a nearby pressure plate to hold it down</style>, and grants a small <style=cIsUtility>boost to all stats</style>.");
            // Speech is marked with two apostrophes on each side; pieces are joined with
            // Environment.NewLine, doubled for blank lines.
            Language.Add("BASTION_GANYMEDE_LORE", "<style=cMono>// RECOVERED AUDIO LOG — UES Contact Light, Drone Control Bay //</style>" + System.Environment.NewLine + "''The hell is it..?''" + System.Environment.NewLine + System.Environment.NewLine + "''What, did the damn thing reboot itself again? I swear, the data terminals are more reliable than that bucket of bolts. Company's gonna have a fun time RMAing these things when they hit store shelves.''" + System.Environment.NewLine + System.Environment.NewLine + "''Not just that, but now it's... got a friend?''" + System.Environment.NewLine + System.Environment.NewLine + "''The Company sent that prototype along for the mission so we could send it out to explore and scan things. That's it. So, who decided to give this thing social skills? What the hell has it found, anyway?''" + System.Environment.NewLine + System.Environment.NewLine + "''It's this flying creature that's been sticking around the bot. Almost looks like a normal bird from back home.''" + System.Environment.NewLine + System.Environment.NewLine + "''And why didn't it just scan the bird and move on?''" + System.Environment.NewLine + System.Environment.NewLine + "''It did, actually. Added the bird to its wildlife catalog under the name 'Jade Thrinch'. Behaviors and beak structure suggest that the creature poses an incalculable existential threat to uh, small arthropods, soft-skinned fruits, and seeds. Slightly less so to us. But there's some behavioral feedback loops going on that are making the bot 'like' having it around: Bird sticks around BAS-10, bird gets passively scanned by the cameras, bot's AI is rewarded for a successful scan; ergo, bot likes the bird. Happens over and over, a few thousand times so far. What's really fascinating is that the reinforcement loop seems to persist through full resets, no matter how many it runs itself through. It's like whatever bug or... feature, maybe? It's like it's baseline, or something at the hardware le-''" + System.Environment.NewLine + System.Environment.NewLine + "''And we didn't check for this kind of thing before dropping it on the planet? UES didn't test for it before saddling us with the damned thing?''" + System.Environment.NewLine + System.Environment.NewLine + "''You wanted it out the door ASAP, techs didn't have time to run a full diag after getting it out of the crate. I'd have loved to pick its 'brain' about this subroutine it's running, do you think maybe I could insp-''" + System.Environment.NewLine + System.Environment.NewLine + "''Subroutine? Great, so our pet robot is doing side quests instead of what we sent it out there for.''" + System.Environment.NewLine + System.Environment.NewLine + "''Progress is slow but it's still performing its tasks - when it's not going through a hard reset cycle, at least.''" + System.Environment.NewLine + System.Environment.NewLine + "''Reboots and attachment issues. Guess we'll send it to the techs if it ever makes it back onboard. Or a therapist, I guess.''");
            Language.Add("SYSAVAN_BASTION_NEEDS_BIRD", "The dormant machine stirs... then settles. Perhaps a friendly bird could rouse it.");
            Language.Add("BASTION_WILD_THRINCH_NAME", "Friendly Bird");
            Language.Add("BASTION_WILD_THRINCH_CONTEXT", "Greet the friendly bird?");
            // {0} is a composite-format placeholder, so formatting this string needs one argument;
            // the color tag tints only the bird's name.
            Language.Add("BASTION_GANYMEDE_PING_MSG", "<color=#85e0a3>Jade Thrinch</color> found {0}!");
            Language.Add("BASTION_GANYMEDE_PLATE_NAME", "Pressure Plate");
            // The two wild-bird messages are plain text with no placeholders.
            Language.Add("BASTION_WILD_THRINCH_FEATHER_MSG", "The friendly bird offers you a feather.");
            Language.Add("BASTION_WILD_THRINCH_SEED_MSG", "The friendly bird offers you a strange seed.");
        }
    }
}

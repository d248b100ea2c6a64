/*
 * Holds every user setting for the survivor as static ConfigEntry fields, all bound in one pass by
 * Init through the mod's Config.BindAndOptions helper. Init groups them into gameplay, effects,
 * stats and balance sections, then has BastionEmotes bind its key entries. The whole config
 * therefore exists only after Init has run. Until then every field is null, which is why readers
 * either test for null or go through Stat.
 */
using BepInEx.Configuration;

namespace BastionMod.Survivors.Bastion
{
    public static class BastionConfig
    {
        public static ConfigEntry<bool> harvyMode;

        public static ConfigEntry<float> shotgunCycle;
        public static ConfigEntry<float> grenadeCooldown;
        public static ConfigEntry<float> grenadeKnockForce;
        public static ConfigEntry<float> artilleryCooldown;
        public static ConfigEntry<float> heatDecayTime;
        public static ConfigEntry<float> igniteHeatThreshold;
        public static ConfigEntry<float> igniteChance;
        public static ConfigEntry<bool> unlockAllSkins;
        public static ConfigEntry<bool> startWithScepter;
        /// <summary>
        /// Read by BastionCasings, which treats a null entry as switched off.
        /// </summary>
        public static ConfigEntry<bool> casings;
        public static ConfigEntry<bool> casingSounds;
        public static ConfigEntry<bool> deployedHitSound;

        // Flat stat overrides.
        public static ConfigEntry<float> baseHealth;
        public static ConfigEntry<float> healthGrowth;
        public static ConfigEntry<float> baseRegen;
        public static ConfigEntry<float> baseArmor;
        public static ConfigEntry<float> baseDamage;
        public static ConfigEntry<float> damageGrowth;
        public static ConfigEntry<float> baseMoveSpeed;
        public static ConfigEntry<float> baseCrit;

        /// <summary>
        /// Returns the configured value, or fallback while the entry is still null, as when it is
        /// read before Init.
        /// </summary>
        public static float Stat(ConfigEntry<float> entry, float fallback) => entry != null ? entry.Value : fallback;

        /// <summary>
        /// Must run before anything reads these fields; each assignment replaces the field with the
        /// entry returned for that section and key.
        /// </summary>
        public static void Init()
        {
            // BepInEx identifies a setting by section and key, so renaming either string makes a
            // new setting, and players' saved values under the old name stop applying.
            string gameplaySection = "Bastion";

            harvyMode = BastionMod.Modules.Config.BindAndOptions(
                gameplaySection, "Harvy Mode", false,
                "Overwatch-faithful tweaks: Operation : Repair has no duration cap - hold to keep healing until you cancel it.");

            unlockAllSkins = BastionMod.Modules.Config.BindAndOptions(
                gameplaySection, "Unlock All Skins", false,
                "Makes every BAS-10 skin selectable without earning its achievement (for testing and previewing). Requires restart.",
                requiresRestart: true);

            startWithScepter = BastionMod.Modules.Config.BindAndOptions(
                gameplaySection, "Start With Ancient Scepter", false,
                "Player-controlled BAS-10s are given an Ancient Scepter when they spawn, if they have none - for trying the tank forms. Needs the Ancient Scepter mod installed. Host's setting.");

            string effectsSection = "Bastion - Effects";
            casings = BastionMod.Modules.Config.BindAndOptions(
                effectsSection, "Shell Casings", true,
                "His weapons throw out spent casings that bounce on the ground. Cosmetic; each player's own setting.");
            casingSounds = BastionMod.Modules.Config.BindAndOptions(
                effectsSection, "Casing Sounds", true,
                "Spent casings clink when they land.");
            deployedHitSound = BastionMod.Modules.Config.BindAndOptions(
                effectsSection, "Deployed Hit Sound", true,
                "Hits on a deployed BAS-10 ring off his armour.");

            string statsSection = "Bastion - Stats";
            // Every stat entry is bound with requiresRestart: true.
            baseHealth = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Health", 175f, "Maximum health at level 1.", requiresRestart: true);
            healthGrowth = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Health Growth", 25f, "Maximum health gained per level.", requiresRestart: true);
            baseRegen = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Health Regen", 1.5f, "Health regenerated per second at level 1.", requiresRestart: true);
            baseArmor = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Armor", 5f, "Armor in recon form. Deployed forms add their own on top.", requiresRestart: true);
            baseDamage = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Damage", 12f, "Base damage at level 1.", requiresRestart: true);
            damageGrowth = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Damage Growth", 2.4f, "Base damage gained per level.", requiresRestart: true);
            baseMoveSpeed = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Movement Speed", 8f, "Movement speed in recon form.", requiresRestart: true);
            baseCrit = BastionMod.Modules.Config.BindAndOptions(
                statsSection, "Base Crit", 1f, "Critical strike chance in percent.", requiresRestart: true);

            string balanceSection = "Bastion - Balance";
            shotgunCycle = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Shotgun Cycle Time", 0.65f,
                "Seconds between Riot Shotgun shots (before attack speed).");
            grenadeCooldown = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Concussion Charge Cooldown", 5f,
                "Concussion Charge cooldown in seconds. Requires restart.");
            grenadeKnockForce = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Concussion Charge Knockback", 8000f,
                "Self-knockback force of the Concussion Charge blast (grenade-jump strength).");
            artilleryCooldown = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Artillery Cooldown", 12f,
                "Cooldown of Configuration : Artillery and Configuration : Deploy in seconds. Requires restart.");
            heatDecayTime = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Heat Decay Time", 5f,
                "Seconds for the gun barrel to cool from max heat to cold.");
            // A 0–1 fraction, unlike igniteChance below, which is a percent where 20 means 20%.
            igniteHeatThreshold = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Overheat Threshold", 0.95f,
                "Heat level (0-1) at which the barrel counts as overheated: minigun bullets can ignite and the barrel vents smoke.");
            igniteChance = BastionMod.Modules.Config.BindAndOptions(
                balanceSection, "Overheat Ignite Chance", 20f,
                "Percent chance per minigun bullet to ignite enemies while the barrel is overheated. 0 disables.");

            // The emote keys land in their own "Bastion - Emotes" section as part of the same
            // pass.
            BastionEmotes.InitConfig();
        }
    }
}

/*
 * Registers proc coefficients for the survivor's primary skills with BetterUI when that plugin is
 * loaded, with no compile-time reference to it. Init wraps the work, so any failure from lookup to
 * invocation is logged as a warning and startup carries on.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BastionMod.Survivors.Bastion.SkillStates;
using BastionMod.Modules;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    internal static class BastionCompat
    {
        private const string BetterUIGuid = "com.xoxfaby.BetterUI";

        internal static void Init()
        {
            try
            {
                AddBetterUIProcCoefficients();
            }
            catch (Exception e)
            {
                Log.Warning("BetterUI proc coefficients not registered: " + e.Message);
            }
        }

        private static void AddBetterUIProcCoefficients()
        {
            // Returns quietly when the plugin isn't listed or its instance isn't alive.
            if (!Chainloader.PluginInfos.TryGetValue(BetterUIGuid, out PluginInfo info)
                || !info.Instance)
            {
                return;
            }
            // Looked up by reflection so BetterUI stays an optional dependency.
            Type catalog = info.Instance.GetType().Assembly.GetType("BetterUI.ProcCoefficientCatalog");
            // A missing type makes catalog null, and the null-conditional then makes addSkill null
            // too, so both cases reach the warning below.
            MethodInfo addSkill = catalog?.GetMethod("AddSkill",
                new[] { typeof(string), typeof(string), typeof(float) });
            if (addSkill == null)
            {
                Log.Warning("BetterUI is installed but ProcCoefficientCatalog.AddSkill(string, string, float) was not found.");
                return;
            }
            string prefix = "SYSAVAN_BASTION_";
            // Invoked with a null target as a static method; both string arguments get the shared
            // prefix.
            void Add(string skill, string proc, float coefficient) =>
                addSkill.Invoke(null, new object[] { prefix + skill, prefix + proc, coefficient });

            // Coefficients are taken from the EntityStates' own proc values.
            Add("PRIMARY_RECON_NAME", "PROC_BULLET", new Primary().procCoef);
            Add("PRIMARY_RECON_SNIPER_NAME", "PROC_BULLET", new SniperPrimary().procCoef);
            Add("PRIMARY_RECON_SHOTGUN_NAME", "PROC_PELLET", new ShotgunPrimary().procCoef);
            Add("PRIMARY_ASSAULT_NAME", "PROC_BULLET", new AssaultPrimary().procCoef);
            Add("PRIMARY_BOMBARD_NAME", "PROC_SHELL", new BombardPrimary().procCoef);
            Add("PRIMARY_ARTILLERY_NAME", "PROC_SHELL", new ArtilleryPrimary().procCoef);
            Add("PRIMARY_DRONE_NAME", "PROC_SHELL", new ArtilleryDronePrimary().procCoef);
        }
    }
}

// Stand-in for the BetterUI plugin: its proc coefficient catalog keeps what mods add to it.
using System.Collections.Generic;
using BepInEx;
using StandIn;

namespace BetterUI
{
    [BepInPlugin("com.xoxfaby.BetterUI", "BetterUI", "2.0.0")]
    public class BetterUIPlugin : BaseUnityPlugin { }

    public static class ProcCoefficientCatalog
    {
        public static readonly Dictionary<string, (string procName, float coefficient)> skills = new Dictionary<string, (string, float)>();

        public static void AddSkill(string skill, string procName, float coefficient)
        {
            skills[skill] = (procName, coefficient);
            Trace.Write($"BetterUI: proc coefficient {skill} {procName} = {coefficient}");
        }
    }
}

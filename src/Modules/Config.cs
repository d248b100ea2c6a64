using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BastionMod.Modules
{
    internal static class Config
    {
        /// <summary>
        /// Binds an entry in the plugin's config file. Entries with requiresRestart are read once at load, so an
        /// edit to them applies at the next start.
        /// </summary>
        internal static ConfigEntry<T> BindAndOptions<T>(string section, string key, T defaultValue, string description, bool requiresRestart = false)
        {
            return BastionPlugin.instance.Config.Bind(section, key, defaultValue, description);
        }

        /// <summary>
        /// True on the frame the main key goes down while every modifier is held.
        /// </summary>
        internal static bool GetKeyPressed(KeyboardShortcut shortcut)
        {
            return Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
        }
    }
}

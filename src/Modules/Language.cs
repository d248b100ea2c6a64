/*
 * Registers display text for a token through R2API's LanguageAPI and builds token strings:
 * achievement name and description tokens from an upper-cased identifier, plus a coloured scepter
 * line.
 */
namespace BastionMod.Modules
{
    internal static class Language
    {
        internal static void Add(string token, string text) => R2API.LanguageAPI.Add(token, text);
    }

    internal static class Tokens
    {
        internal static string GetAchievementNameToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";

        internal static string GetAchievementDescriptionToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_DESCRIPTION";

        internal static string ScepterDescription(string description) => "\n<color=#d299ff>SCEPTER: " + description + "</color>";
    }
}

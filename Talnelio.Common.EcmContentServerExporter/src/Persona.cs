/*
 * Holds the string names for the user, member and category personas.
 */
namespace Talnelio.Common.EcmContentServerExporter
{
    internal static class Persona
    {
        internal static string User = "user";
        internal static string Member = "member";
        internal static string Category = "category";
    }
}

/*
 * Holds an email pattern: local characters, one @, domain labels, then a dot and a letters-only
 * ending.
 */
namespace ChatApp.CrossPlatform.Shared
{
    public static class RegexHelper
    {
        public const string EMAIL_REGEX = "[A-Za-z0-9-_.]+[@]{1}[A-Za-z0-9-]+[.]*[A-Za-z0-9-]+[.]{1}[A-Za-z]+";
    }
}

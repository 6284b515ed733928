/*
 * Holds string constants naming supported MVC targets, currently only AspCore2.
 */
namespace ValtaTo
{
    public sealed class MvcVersions
    {
        public const string AspCore2 = "AspCore2";
    }
}

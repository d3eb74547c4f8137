/*
 * Linearly scans a build target array and returns true on the first equal element.
 */
namespace Core
{
    public static class ArrayExtensions
    {
        public static bool ContainsTarget(this MagicBuildTarget[] targets, MagicBuildTarget target) {
            foreach (MagicBuildTarget item in targets) if (item == target) return true;
            return false;
        }
    }
}

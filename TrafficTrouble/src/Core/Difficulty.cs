/*
 * Holds the fixed count of difficulty levels, which is six.
 */
namespace TrafficTrouble.Core
{
    public static class Difficulty
    {
        public static int NumDifficulties { get { return 6; } }
    }
}

/*
 * Maps a bool to 1 or 0 where a numeric flag is needed.
 */
namespace track.application.Helpers
{
    public static class Conversions
    {
        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }
    }
}

/*
 * Kinds of long-running work that progress can be reported for.
 */
namespace garlaria.engine.progress
{
    public enum ProgressType
    {
        Fetch,
        Match,
        Scan
    }
}

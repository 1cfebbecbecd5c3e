/*
 * Installed-game message actions; the catalog handles only Located, Removed and Created.
 */
namespace garlaria.engine.games.events
{
    public enum InstalledGameActions
    {
        Located,
        Updated,
        Removed,
        Missing,
        Created
    }
}

/*
 * Defines the catalog store contract: look up, list and save catalog entries, and list, look up,
 * save and remove installed-game records, each keyed by a string id.
 */
using System.Collections.Generic;

namespace garlaria.engine.data.catalog
{
    public interface ICatalogAdapter
    {
        #region Public Methods

        CatalogGameData GetGame(string id);

        IEnumerable<CatalogGameData> List();

        void Save(CatalogGameData game);

        IEnumerable<InstalledGameData> ListInstalledGames();

        InstalledGameData GetInstalledGame(string id);

        void Save(InstalledGameData game);

        void Remove(InstalledGameData game);

        #endregion Public Methods
    }
}

/*
 * Exposes the master list of known games, when it was last refreshed, and an asynchronous refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using garlaria.engine.api.games;

namespace garlaria.engine.catalog
{
    public interface IGameCatalog
    {
        IEnumerable<Game> Games { get; }
        
        DateTime LastRefreshedDate { get; }
        
        Task Refresh();
    }
}

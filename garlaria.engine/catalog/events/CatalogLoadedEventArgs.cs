/*
 * Empty payload; its type alone tells receivers that a catalog load has finished.
 */
using System;

namespace garlaria.engine.catalog.events
{
    public class CatalogLoadedEventArgs : EventArgs
    {
    }
}

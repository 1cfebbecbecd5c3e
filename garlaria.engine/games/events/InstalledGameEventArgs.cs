/*
 * Event payloads about installed games: one pairs a game with the action that happened to it, the
 * other carries a game with its new ignored flag. Both are read-only once built.
 */
using System;

namespace garlaria.engine.games.events
{
    public class InstalledGameEventArgs : EventArgs
    {
        public InstalledGameEventArgs(InstalledGame installedGame, InstalledGameActions action)
        {
            InstalledGame = installedGame;
            Action = action;
        }

        public InstalledGame InstalledGame { get; }
        public InstalledGameActions Action { get; }
    }

    public class IgnoredGameEventArgs : EventArgs
    {
        public IgnoredGameEventArgs(bool isIgnored, InstalledGame game)
        {
            IsIgnored = isIgnored;
            Game = game;
        }

        public bool IsIgnored { get; }
        public InstalledGame Game { get; }
    }
}

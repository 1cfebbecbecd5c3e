/*
 * Contract for tracking play sessions of registered installed games. A monitor is started and
 * stopped, looks sessions up by id, and raises opened, updated and closed events. It also
 * reconciles a supplied list of sessions and toggles private mode and automatic session
 * submission.
 */
using System;
using System.Collections.Generic;
using garlaria.engine.games;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.sessions;

namespace garlaria.engine.monitors.gameplay
{
    public interface IGameplayMonitor
    {
        PlaySession this[Guid id] { get; }

        bool AutomaticallySubmitSessions { get; set; }
        
        bool HasOpenSessions { get; }
        
        event EventHandler<PlaySessionEventArgs> SessionOpened;
        
        event EventHandler<PlaySessionEventArgs> SessionClosed;
        
        event EventHandler<PlaySessionEventArgs> SessionUpdated;
        
        void ReconcileSessions(List<PlaySession> sessions);
        
        void RegisterGame(InstalledGame game);
        
        void SetPrivateMode(bool isPrivate);
        
        void Start();
        
        void Stop();
    }
}

/*
 * Queues play sessions for submission, can be seeded with existing sessions, and is started and
 * stopped explicitly.
 */
using System.Collections.Generic;

namespace garlaria.engine.sessions.submission
{
    public interface ISessionSubmissionQueue
    {
        void LoadQueue(IEnumerable<PlaySession> sessions);
        
        void SubmitSession(PlaySession session);
        
        void Start();
        
        void Stop();
    }
}

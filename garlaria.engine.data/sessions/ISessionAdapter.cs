/*
 * Defines the play session store contract: fetch, save and delete sessions by Guid, list them all,
 * or list the finished-unsubmitted and incomplete subsets.
 */
using System;
using System.Collections.Generic;

namespace garlaria.engine.data.sessions
{
    public interface ISessionAdapter
    {
        #region Public Methods

        void Delete(Guid id);

        PlaySessionData Get(Guid id);

        IEnumerable<PlaySessionData> List();

        IEnumerable<PlaySessionData> ListFinishedUnsubmitted();

        IEnumerable<PlaySessionData> ListIncomplete();

        void Save(PlaySessionData session);

        #endregion Public Methods
    }
}

/*
 * Receives messages of one EventArgs type; MessageBus resolves every registered implementation.
 */
using System;

namespace garlaria.engine.messaging
{
    public interface IEventHandler<T> where T : EventArgs
    {
        void HandleMessage(T message);
    }
}

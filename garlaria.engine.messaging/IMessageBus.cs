/*
 * Publishes a message to handlers, optionally leaving out the sending object.
 */
using System;

namespace garlaria.engine.messaging
{
    public interface IMessageBus
    {

        void SendMessage<T>(T message, object sender = null) where T : EventArgs;
    }
}

/*
 * Empty payload sent when a logged-in session ends.
 */
using System;

namespace garlaria.engine.authentication
{
    public class LogoutEventArgs : EventArgs
    {
        public LogoutEventArgs()
        {
        }
    }
}

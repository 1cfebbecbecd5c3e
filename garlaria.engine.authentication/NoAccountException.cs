/*
 * Thrown by provider login when the API answers 404.
 */
using System;

namespace garlaria.engine.authentication
{
    public class NoAccountException : Exception
    {
        public NoAccountException()
        {
        }
    }
}

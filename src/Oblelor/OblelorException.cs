/*
 * An exception type that carries only a message.
 */
using System;

namespace Oblelor
{
    public class OblelorException : Exception
    {
        public OblelorException(string message) : base(message)
        {
        }
    }
}

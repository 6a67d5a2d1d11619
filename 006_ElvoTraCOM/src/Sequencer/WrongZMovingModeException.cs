/*
 * Exception type that adds nothing beyond passing a message to Exception.
 */
using System;

namespace ElvoTra.COM.Sequencer
{
    public class WrongZMovingModeException : Exception
    {
        public WrongZMovingModeException(string message) : base(message)
        {
        }
    }
}

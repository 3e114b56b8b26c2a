/*
 * Exception carrying a fixed message that asks the user to log in.
 */
using System;

namespace SmartConnection
{
    public class ApplicationIsLockedException : Exception
    {
        public ApplicationIsLockedException() : base("Smart Connection is locked. please login before used.") { }
    }
}

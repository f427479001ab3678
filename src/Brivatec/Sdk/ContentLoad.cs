/*
 * Flags for where content loads; Client is zero, so a value is Client exactly when Server is not
 * set.
 */
using System;

namespace Brivatec.Sdk
{
    [Flags]
    public enum ContentLoad
    {
        Client  = 0x0000,
        Server  = 0x0001
    }
}

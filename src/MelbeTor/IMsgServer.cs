/*
 * Contract for a source exposing a plain Msg event for subscribers.
 */
using System;

namespace ZalneNex.MelbeTor
{
    public interface IMsgServer
    {
        event EventHandler Msg;
    }
}

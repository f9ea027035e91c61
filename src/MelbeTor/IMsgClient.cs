/*
 * Contract for receiving messages through a method shaped like EventHandler.
 */
using System;

namespace ZalneNex.MelbeTor
{
    public interface IMsgClient
    {
        void AcceptMsg(object sender, EventArgs e);
    }
}

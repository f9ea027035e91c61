/*
 * Contract for a data refresh method that can subscribe directly as an EventHandler.
 */
using System;

namespace ZalneNex.MelbeTor
{
    public interface IRefresh
    {
        void RefreshTheData(object sender, EventArgs e);
    }
}

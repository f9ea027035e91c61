/*
 * Contract for a print operation that takes one boolean preview flag.
 */
using System;

namespace ZalneNex.Interface
{
    public interface IPrint
    {
        void Print(Boolean bPreview);
    }
}

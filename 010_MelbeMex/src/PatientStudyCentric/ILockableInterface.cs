/*
 * Declares a pair of events for announcing entry into and exit from read-only state.
 */
using System;

namespace MelbeMex.PatientStudyCentric
{
    public interface ILockableInterface
    {
        event EventHandler SetReadOnly;
        event EventHandler UnsetReadOnly;
    }
}

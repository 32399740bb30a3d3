/*
 * Defines a serializable choice of day, week or month as a unit of time span.
 */
using System;

using Drarador;

namespace Drarador.ApplicationCenter
{
    [Serializable]
    public enum BackupReserveTimespanUnit
    {
        Day,
        Week,
        Month
    }
}

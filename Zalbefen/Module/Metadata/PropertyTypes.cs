/*
 * Combinable flags for property behaviour; Default, value 3, means SendPropertyChanged plus
 * SetOnlyIfChanged without InvokePartialMethods.
 */
using System;

namespace Zalbefen.Module.Metadata
{
    internal interface IProperty
    {
        string Name { get; }
    }

    [Flags]
    internal enum PropertyTypes
    {
        None = 0,

        SendPropertyChanged = 1,
        SetOnlyIfChanged = 2,
        InvokePartialMethods = 4,

        Default = SendPropertyChanged + SetOnlyIfChanged
    }
}

using System;

namespace CyteNor.Core.FileAndDirectoryTools
{
    /// <summary>
    /// Bits génériques d'un masque d'accès Windows (GENERIC_READ, GENERIC_WRITE, GENERIC_EXECUTE, GENERIC_ALL).
    /// </summary>
    [Flags]
    public enum GenericRights : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000
    }
}

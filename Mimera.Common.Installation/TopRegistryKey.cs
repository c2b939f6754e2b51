using Microsoft.Win32;

namespace Mimera.Common.Installation
{
    /// <summary>The registry's top keys, by their Windows names.</summary>
    public enum TopRegistryKey
    {
        HKEY_LOCAL_MACHINE = RegistryHive.LocalMachine
    }
}

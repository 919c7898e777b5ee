using System;
using Microsoft.Win32;
using Xunit;

namespace CareCenter.Tests.Helpers
{
    /// <summary>Tests that write the machine's registry or its shared files run one at a time.</summary>
    [CollectionDefinition("Machine", DisableParallelization = true)]
    public class MachineCollection
    {
    }

    /// <summary>Writes HKLM values for one test and removes the keys it made when disposed.</summary>
    public sealed class MachineRegistry : IDisposable
    {
        private readonly string[] _keys;

        public MachineRegistry(params string[] keysToRemove)
        {
            _keys = keysToRemove;
            Dispose();
        }

        public MachineRegistry Set(string key, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value, kind);
            }
            return this;
        }

        public void Dispose()
        {
            foreach (string key in _keys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }
    }
}

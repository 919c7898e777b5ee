using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace CareCenter.Tests.Helpers
{
    /// <summary>Tests that write the machine's registry or its shared files run one at a time.</summary>
    [CollectionDefinition("Machine", DisableParallelization = true)]
    public class MachineCollection
    {
    }

    /// <summary>
    /// Gives a test the registry keys it names (HKLM unless another hive is given) empty, and puts
    /// back what they held when disposed.
    /// </summary>
    public sealed class MachineRegistry : IDisposable
    {
        private class SavedValue
        {
            public string Key;
            public string Name;
            public object Value;
            public RegistryValueKind Kind;
        }

        private readonly RegistryKey _hive;
        private readonly string[] _keys;
        private readonly List<SavedValue> _saved = new List<SavedValue>();

        public MachineRegistry(params string[] keys) : this(Registry.LocalMachine, keys)
        {
        }

        public MachineRegistry(RegistryKey hive, params string[] keys)
        {
            _hive = hive;
            _keys = keys;
            foreach (string key in keys)
            {
                Save(key);
                _hive.DeleteSubKeyTree(key, false);
            }
        }

        /// <summary>A key is saved as an entry without a name, so that an empty key comes back too.</summary>
        private void Save(string path)
        {
            using (RegistryKey key = _hive.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }
                _saved.Add(new SavedValue { Key = path });
                foreach (string name in key.GetValueNames())
                {
                    _saved.Add(new SavedValue { Key = path, Name = name, Value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), Kind = key.GetValueKind(name) });
                }
                foreach (string subKey in key.GetSubKeyNames())
                {
                    Save(path + @"\" + subKey);
                }
            }
        }

        public MachineRegistry Set(string key, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (RegistryKey k = _hive.CreateSubKey(key))
            {
                k.SetValue(name, value, kind);
            }
            return this;
        }

        public void Dispose()
        {
            foreach (string key in _keys)
            {
                _hive.DeleteSubKeyTree(key, false);
            }
            foreach (SavedValue saved in _saved)
            {
                using (RegistryKey key = _hive.CreateSubKey(saved.Key))
                {
                    if (saved.Name != null)
                    {
                        key.SetValue(saved.Name, saved.Value, saved.Kind);
                    }
                }
            }
        }
    }
}

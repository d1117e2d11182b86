// Stand-in for Microsoft.Win32.RegistryKey, whose OpenRemoteBaseKey throws NotImplementedException
// on Mono: OpenRemoteBaseKey(hive, "") opens this machine's hive in Mono's own registry
// (MONO_REGISTRY_PATH gives a run a registry of its own). Only the members the dialog calls.
using System;

namespace Microsoft.Win32
{
    internal class RegistryKey
    {
        private string sKeyName;

        private RegistryKey(string sName)
        {
            sKeyName = sName;
        }

        public static RegistryKey OpenRemoteBaseKey(RegistryHive hKey, string sMachineName)
        {
            if (hKey != RegistryHive.LocalMachine || sMachineName != "")
            {
                throw new NotImplementedException("Only HKEY_LOCAL_MACHINE of this machine can be opened");
            }
            return new RegistryKey("HKEY_LOCAL_MACHINE");
        }

        public RegistryKey OpenSubKey(string sName)
        {
            return new RegistryKey(sKeyName + "\\" + sName);
        }

        public object GetValue(string sName)
        {
            return Registry.GetValue(sKeyName, sName, null);
        }
    }
}

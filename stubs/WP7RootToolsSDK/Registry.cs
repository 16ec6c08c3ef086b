// Stand-in for WP7RootToolsSDK, the outside SDK that reads and writes a rooted phone's registry.
// It keeps one registry per process in memory, with only the members that RegistryHelper calls;
// the phone app is built with the real SDK.
using System;
using System.Collections.Generic;

namespace WP7RootToolsSDK
{
    public enum RegistryHyve
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users
    }

    public enum RegistryValueType
    {
        String,
        ExpandString,
        Binary,
        DWord,
        MultiString,
        QWord
    }

    public class RegistryValue
    {
        public string ValueName { get; internal set; }
        public object Value { get; internal set; }
        public RegistryValueType Type { get; internal set; }
    }

    public class RegistryKey
    {
        public RegistryKey(RegistryHyve Root, string Path)
        {
            this.Root = Root;
            this.Path = Path;
        }

        public RegistryHyve Root { get; private set; }
        public string Path { get; private set; }

        public List<object> GetSubItems()
        {
            Registry.Node node = Registry.Open(Root, Path, false);
            List<object> items = new List<object>();
            foreach (Registry.Node subKey in node.SubKeys)
            {
                items.Add(new RegistryKey(Root, Path == "" ? subKey.Name : Path + "\\" + subKey.Name));
            }
            items.AddRange(node.Values);
            return items;
        }
    }

    public static class Registry
    {
        internal class Node
        {
            public string Name;
            public List<Node> SubKeys = new List<Node>();
            public List<RegistryValue> Values = new List<RegistryValue>();
        }

        private static readonly Dictionary<RegistryHyve, Node> Hyves = new Dictionary<RegistryHyve, Node>();

        internal static Node Open(RegistryHyve Hyve, string Path, bool Create)
        {
            if (!Hyves.ContainsKey(Hyve))
                Hyves[Hyve] = new Node();
            Node node = Hyves[Hyve];
            foreach (string name in Path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Node subKey = node.SubKeys.Find(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
                if (subKey == null)
                {
                    if (!Create)
                        throw new KeyNotFoundException(Path + " does not exist");
                    subKey = new Node { Name = name };
                    node.SubKeys.Add(subKey);
                }
                node = subKey;
            }
            return node;
        }

        public static void CreateKey(RegistryHyve Hyve, string Path)
        {
            Open(Hyve, Path, true);
        }

        public static void SetStringValue(RegistryHyve Hyve, string Path, string ValueName, string Data)
        {
            SetValue(Hyve, Path, ValueName, RegistryValueType.String, Data);
        }

        public static void SetBinaryValue(RegistryHyve Hyve, string Path, string ValueName, byte[] Data)
        {
            SetValue(Hyve, Path, ValueName, RegistryValueType.Binary, Data);
        }

        public static void SetDWordValue(RegistryHyve Hyve, string Path, string ValueName, uint Data)
        {
            SetValue(Hyve, Path, ValueName, RegistryValueType.DWord, Data);
        }

        public static void SetMultiStringValue(RegistryHyve Hyve, string Path, string ValueName, string[] Data)
        {
            SetValue(Hyve, Path, ValueName, RegistryValueType.MultiString, Data);
        }

        private static void SetValue(RegistryHyve Hyve, string Path, string ValueName, RegistryValueType Type, object Data)
        {
            Node node = Open(Hyve, Path, false);
            RegistryValue value = node.Values.Find(v => string.Equals(v.ValueName, ValueName, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                value = new RegistryValue { ValueName = ValueName };
                node.Values.Add(value);
            }
            value.Value = Data;
            value.Type = Type;
        }
    }
}

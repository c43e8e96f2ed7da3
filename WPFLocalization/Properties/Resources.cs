/*
 * Gives ResourceManager its string tables per culture from resources embedded in the assembly, and
 * leaves lookup and fallback to it. Each culture's table is loaded once, on its first lookup, and
 * cached under the culture's name. A culture with no table is cached as null, and the lookup then
 * walks to the parent culture until it reaches the invariant one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace WPFLocalization.Properties
{
    /// <summary>
    /// 字符串表 Resources.resx（英文）与 Resources.zh.resx（中文，zh-US、zh-CN 都回落到 zh）。
    /// 不用 new ResourceManager(baseName, assembly)：它读取本程序集的全部特性，
    /// 其中 XmlnsDefinition 属于 WPF，没有 WPF 的进程（测试）里会失败。这里只提供各语言的表，查找与回落仍由 ResourceManager 完成。
    /// </summary>
    public class Resources : ResourceManager
    {
        private static readonly Resources resourceMan = new Resources();
        /// <summary>
        /// Keyed by CultureInfo.Name: "" is the invariant culture, whose table sits in this
        /// assembly itself. A null value records that the culture has no table, so the missing
        /// stream is not looked up again.
        /// </summary>
        private readonly Dictionary<string, ResourceSet> tables = new Dictionary<string, ResourceSet>();

        private Resources()
        {
            // DSPPage 用 "warningName"，其余用 "WarningName"：表中只能有一个
            IgnoreCase = true;
        }

        public static ResourceManager ResourceManager
        {
            get { return resourceMan; }
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            ResourceSet table;
            // The lock covers both the cache check and the load, so two threads asking for the
            // same culture never load its table twice.
            lock (tables)
            {
                if (!tables.TryGetValue(culture.Name, out table))
                {
                    Assembly assembly = typeof(Resources).Assembly;
                    string name = "WPFLocalization.Properties.Resources.resources";
                    if (culture.Name != "")
                    {
                        name = "WPFLocalization.Properties.Resources." + culture.Name + ".resources";
                        // A missing satellite assembly only means this culture has no table. Any
                        // other exception from the lookup is not caught and reaches the caller.
                        try { assembly = assembly.GetSatelliteAssembly(culture); }
                        catch (FileNotFoundException) { assembly = null; }
                    }
                    Stream stream = assembly?.GetManifestResourceStream(name);
                    table = stream == null ? null : new ResourceSet(stream);
                    tables[culture.Name] = table;
                }
            }
            // For example, "zh-CN" with no table of its own goes to "zh". If "zh" has none either,
            // it goes to the invariant culture. The recursion stops there because that culture's
            // Name is "".
            if (table == null && tryParents && culture.Name != "")
            {
                return InternalGetResourceSet(culture.Parent, createIfNotExists, tryParents);
            }
            return table;
        }
    }
}

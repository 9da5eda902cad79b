/*
 * Reads equipment type definitions from Data\EquipmentTypes.xml beside the assembly and serves
 * them by catalog name. The first Get parses the file into a shared static table that later calls
 * reuse. Each entry holds the equipment class name and three string maps, for info, command
 * classes and control classes. FindType resolves those class names against the loaded assemblies,
 * and EquipmentManager and NewControl create instances from the type it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器種別 (Data\EquipmentTypes.xml の EquipmentType 要素)
    /// </summary>
    /// <remarks>
    /// カタログ名ごとに、機器クラス、コマンド名→部品クラス、情報 (key/value)、コントロール種別→クラスを持つ。
    /// </remarks>
    public class EquipmentType
    {
        #region private field

        /// <summary>
        /// Null until the first Get; if Load throws, it stays null and the next Get reads the file
        /// again.
        /// </summary>
        private static Dictionary<string, EquipmentType> _types;
        private static readonly object _lock = new object();

        private readonly Dictionary<string, string> _info = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _commands = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _controls = new Dictionary<string, string>();

        #endregion

        #region public property

        /// <summary>カタログ名 (NX400, NX300, NX200, NX100)</summary>
        public string CatalogName { get; private set; }

        /// <summary>機器クラス</summary>
        public string ClassName { get; private set; }

        #endregion

        #region public method

        /// <summary>
        /// カタログ名の機器種別 (無ければ null)
        /// </summary>
        public static EquipmentType Get(string catalogName)
        {
            // The lock covers only the one-time load; lookups afterwards read the finished table.
            lock (_lock)
            {
                if (_types == null)
                {
                    _types = Load(Path.Combine(ConstantManager.GetAssemblyPath(), "Data", "EquipmentTypes.xml"));
                }
            }
            EquipmentType type;
            // A null catalog name returns null before reaching TryGetValue, which would throw
            // ArgumentNullException on a null key.
            return catalogName != null && _types.TryGetValue(catalogName, out type) ? type : null;
        }

        /// <summary>
        /// 情報を取得する (無ければ null)
        /// </summary>
        public string GetInfo(string key)
        {
            string value;
            // A null key throws ArgumentNullException from the dictionary.
            return _info.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// コマンドの部品クラス名 (無ければ null)
        /// </summary>
        public string GetCommandClass(string commandName)
        {
            string value;
            // Matching uses the default case-sensitive comparer, so "live" does not find a "Live"
            // entry.
            return _commands.TryGetValue(commandName, out value) ? value : null;
        }

        /// <summary>
        /// コントロールを作る
        /// </summary>
        /// <param name="type">コントロール種別</param>
        public object NewControl(string type)
        {
            string className;
            if (type == null || !_controls.TryGetValue(type, out className))
            {
                // Unknown and null types are rejected the same way, with the value given in the
                // message.
                throw new ArgumentException("Unknown control type: " + type, "type");
            }
            // Uses the public parameterless constructor of the class mapped to this control type.
            return Activator.CreateInstance(FindType(className));
        }

        /// <summary>
        /// 型名から型を探す
        /// </summary>
        public static Type FindType(string className)
        {
            // Searches only assemblies already loaded into the current AppDomain, in the order
            // returned; the first that knows the name wins, and the name must include its
            // namespace.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(className);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException("Class not found: " + className);
        }

        #endregion

        #region private method

        private static Dictionary<string, EquipmentType> Load(string file)
        {
            Dictionary<string, EquipmentType> types = new Dictionary<string, EquipmentType>();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // GetElementsByTagName searches all descendants, so EquipmentType elements are found
            // at any depth below the root, and Info, Command and Control at any depth inside each
            // type.
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("EquipmentType"))
            {
                EquipmentType type = new EquipmentType();
                type.CatalogName = e.GetAttribute("CatalogName");
                type.ClassName = e.GetAttribute("Class");
                foreach (XmlElement info in e.GetElementsByTagName("Info"))
                {
                    // Indexer assignment rather than Add: a repeated key keeps the last value, and
                    // a missing attribute yields the empty-string key.
                    type._info[info.GetAttribute("Key")] = info.GetAttribute("Value");
                }
                foreach (XmlElement command in e.GetElementsByTagName("Command"))
                {
                    type._commands[command.GetAttribute("Name")] = command.GetAttribute("Class");
                }
                foreach (XmlElement control in e.GetElementsByTagName("Control"))
                {
                    type._controls[control.GetAttribute("Type")] = control.GetAttribute("Class");
                }
                // A later EquipmentType with the same CatalogName replaces the earlier one.
                types[type.CatalogName] = type;
            }
            return types;
        }

        #endregion
    }
}

/*
 * Answers whether a camera model supports a feature at a given firmware version, using
 * Data\CameraCapability.xml beside the assembly. The first check loads the whole file into a
 * static map from display catalog name, to feature name, to minimum Version. The three public
 * checks differ only in the feature name they pass to Check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// カメラ機能の有無 (Data\CameraCapability.xml: 機種ごとに機能とその最小バージョン)
    /// </summary>
    public static class CapabilityInfoCommon
    {
        /// <summary>
        /// Null until a load succeeds; a load that throws, for example on a MinVersion that
        /// Version.Parse rejects, leaves it null so the next check reads the file again.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Version>> _table;
        private static readonly object _lock = new object();

        /// <summary>ドラッグズーム</summary>
        public static bool CheckDragZoomFunction(string dispCatalogName, string versionNo)
        {
            return Check(dispCatalogName, versionNo, "DragZoom");
        }

        /// <summary>魚眼</summary>
        public static bool CheckFishEyeFunction(string dispCatalogName, string versionNo)
        {
            return Check(dispCatalogName, versionNo, "FishEye");
        }

        /// <summary>RS485 旋回台</summary>
        public static bool CheckRS485Function(string dispCatalogName, string versionNo)
        {
            return Check(dispCatalogName, versionNo, "RS485");
        }

        /// <summary>
        /// 機種が機能を持ち、バージョンが最小バージョン以上か
        /// </summary>
        private static bool Check(string dispCatalogName, string versionNo, string function)
        {
            lock (_lock)
            {
                if (_table == null)
                {
                    _table = Load(Path.Combine(ConstantManager.GetAssemblyPath(), "Data", "CameraCapability.xml"));
                }
            }
            Dictionary<string, Version> functions;
            Version minimum;
            Version version;
            // Any miss gives false: a null or unknown model, a feature not listed, or a version
            // that Version.TryParse rejects, such as "3" with only one part. Versions compare part
            // by part, so "2.9" is below a minimum of "2.10", and "2.10" is below "2.10.0" because
            // a missing build part counts as lower.
            return dispCatalogName != null
                && _table.TryGetValue(dispCatalogName, out functions)
                && functions.TryGetValue(function, out minimum)
                && Version.TryParse(versionNo, out version)
                && version >= minimum;
        }

        private static Dictionary<string, Dictionary<string, Version>> Load(string file)
        {
            Dictionary<string, Dictionary<string, Version>> table = new Dictionary<string, Dictionary<string, Version>>();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement camera in doc.DocumentElement.GetElementsByTagName("Camera"))
            {
                Dictionary<string, Version> functions = new Dictionary<string, Version>();
                foreach (XmlElement function in camera.GetElementsByTagName("Function"))
                {
                    functions[function.GetAttribute("Name")] = Version.Parse(function.GetAttribute("MinVersion"));
                }
                // A repeated DispCatalogName replaces the earlier feature map; the two maps are
                // not merged.
                table[camera.GetAttribute("DispCatalogName")] = functions;
            }
            return table;
        }
    }
}

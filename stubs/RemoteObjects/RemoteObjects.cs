// Stand-in for the ASX client's ASDB database server and registry server (.NET Remoting servers of
// the maker, not part of this plug-in). It answers the members the components call from one data
// file, ASDB.xml (or the file named by the environment variable ASX_ASDB_FILE), and keeps the error
// logs it is given in memory and in <data file>.log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;

namespace Lorvolin.Bus.Asx.Logic.ASDBRemoteObject
{
    /// <summary>
    /// ASDB サーバーの代わり (データファイルを読む)
    /// </summary>
    public class ASDBRemoteObjectManager
    {
        private static readonly ASDBRemoteObjectManager _instance = new ASDBRemoteObjectManager();
        private ASDBRemoteObject _asdb;

        /// <summary>インスタンス</summary>
        public static ASDBRemoteObjectManager Instance
        {
            get { return _instance; }
        }

        /// <summary>ASDB のリモートオブジェクト</summary>
        public ASDBRemoteObject ASDB
        {
            get
            {
                lock (this)
                {
                    if (_asdb == null)
                    {
                        _asdb = new ASDBRemoteObject(DataFile);
                    }
                    return _asdb;
                }
            }
        }

        /// <summary>データファイル</summary>
        public static string DataFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("ASX_ASDB_FILE");
                return string.IsNullOrEmpty(file)
                    ? Path.Combine(Lorvolin.Bus.Asx.FW.Common.ConstantManager.GetAssemblyPath(), "Data", "ASDB.xml")
                    : file;
            }
        }
    }

    /// <summary>
    /// ASDB のリモートオブジェクトの代わり
    /// </summary>
    public class ASDBRemoteObject
    {
        private readonly XmlDocument _doc = new XmlDocument();
        private readonly string _logFile;
        private readonly List<string> _logs = new List<string>();

        internal ASDBRemoteObject(string file)
        {
            _doc.Load(file);
            _logFile = file + ".log";
        }

        /// <summary>書き込まれたログ (1 件 1 行)</summary>
        public IList<string> Logs
        {
            get
            {
                lock (_logs)
                {
                    return _logs.ToArray();
                }
            }
        }

        /// <summary>機器情報 (0:あり 1:なし)</summary>
        public int GetEquipmentInfo(int equipmentId, ref EquipmentModel model)
        {
            XmlElement e = (XmlElement)_doc.SelectSingleNode("/ASDB/Equipment[@EquipmentId='" + equipmentId + "']");
            model = e == null ? null : Fill(new EquipmentModel(), e);
            return e == null ? 1 : 0;
        }

        /// <summary>システム設定 (0:あり 1:なし)</summary>
        public int GetSystemSetting(ref SystemSettingModel model)
        {
            XmlElement e = (XmlElement)_doc.SelectSingleNode("/ASDB/SystemSetting");
            model = Fill(new SystemSettingModel(), e);
            return e == null ? 1 : 0;
        }

        /// <summary>機器のカメラ一覧 (0:あり 1:なし)</summary>
        public int GetCameraList(int equipmentId, ref Collection<CameraModel> models)
        {
            XmlNodeList list = _doc.SelectNodes("/ASDB/Equipment[@EquipmentId='" + equipmentId + "']/Camera");
            models = new Collection<CameraModel>();
            foreach (XmlElement e in list)
            {
                models.Add(Fill(new CameraModel(), e));
            }
            return list.Count == 0 ? 1 : 0;
        }

        /// <summary>カメラ情報 (0:あり 1:なし)</summary>
        public int GetCameraInfo(int cameraId, ref CameraModel model)
        {
            XmlElement e = (XmlElement)_doc.SelectSingleNode("/ASDB/Equipment/Camera[@CameraId='" + cameraId + "']");
            model = e == null ? null : Fill(new CameraModel(), e);
            return e == null ? 1 : 0;
        }

        /// <summary>ネットワークエラーログを書く</summary>
        public int AddNetworkErrorLog(DateTime gmt, string messageId, int equipmentId, int cameraId, bool summertime, int timeZone)
        {
            return AddLog(string.Format(CultureInfo.InvariantCulture, "NetworkError {0:yyyy/MM/dd HH:mm:ss} {1} equipment={2} camera={3} summertime={4} timezone={5}",
                gmt, messageId, equipmentId, cameraId, summertime, timeZone));
        }

        /// <summary>システムエラーログを書く</summary>
        public int AddSystemErrorLog(string messageId, int equipmentId, int cameraId, int option)
        {
            return AddLog(string.Format(CultureInfo.InvariantCulture, "SystemError {0} equipment={1} camera={2} option={3}",
                messageId, equipmentId, cameraId, option));
        }

        /// <summary>システムエラーログを書く (ユーザー名つき)</summary>
        public int AddSystemErrorLogExt(string messageId, int equipmentId, int cameraId, string userName)
        {
            return AddLog(string.Format(CultureInfo.InvariantCulture, "SystemError {0} equipment={1} camera={2} user={3}",
                messageId, equipmentId, cameraId, userName));
        }

        internal string GetRegistry(string section, string key)
        {
            XmlElement e = (XmlElement)_doc.SelectSingleNode("/ASDB/Registry[@Section='" + section + "' and @Key='" + key + "']");
            return e == null ? null : e.GetAttribute("Value");
        }

        private int AddLog(string line)
        {
            lock (_logs)
            {
                _logs.Add(line);
                File.AppendAllText(_logFile, line + Environment.NewLine);
            }
            return 0;
        }

        /// <summary>
        /// 要素の属性を同名のプロパティに入れる
        /// </summary>
        private static T Fill<T>(T model, XmlElement e)
        {
            if (e == null)
            {
                return model;
            }
            foreach (XmlAttribute attribute in e.Attributes)
            {
                PropertyInfo property = typeof(T).GetProperty(attribute.Name);
                if (property == null)
                {
                    continue;
                }
                object value = property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, attribute.Value)
                    : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(model, value, null);
            }
            return model;
        }
    }
}

namespace Lorvolin.Bus.Asx.Logic.RegistryRemoteObject
{
    using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;

    /// <summary>
    /// レジストリサーバーの代わり (ASDB と同じデータファイルの Registry 要素を読む)
    /// </summary>
    public class RegistryRemoteObjectManager
    {
        private static readonly RegistryRemoteObjectManager _instance = new RegistryRemoteObjectManager();
        private readonly RegistryRemoteObject _asdb = new RegistryRemoteObject();

        /// <summary>インスタンス</summary>
        public static RegistryRemoteObjectManager Instance
        {
            get { return _instance; }
        }

        /// <summary>レジストリのリモートオブジェクト</summary>
        public RegistryRemoteObject ASDB
        {
            get { return _asdb; }
        }
    }

    /// <summary>
    /// レジストリのリモートオブジェクトの代わり
    /// </summary>
    public class RegistryRemoteObject
    {
        /// <summary>整数値 (無ければ 0)</summary>
        public int GetIntRegistry(string section, string key)
        {
            string value = ASDBRemoteObjectManager.Instance.ASDB.GetRegistry(section, key);
            return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>文字列値 (無ければ "")</summary>
        public string GetStringRegistry(string section, string key)
        {
            return ASDBRemoteObjectManager.Instance.ASDB.GetRegistry(section, key) ?? string.Empty;
        }
    }
}

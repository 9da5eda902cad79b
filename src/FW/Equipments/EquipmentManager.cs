/*
 * Creates, caches and hands out equipment objects and their command parts, keyed by equipment ID.
 * GetEquipment reads the equipment row from ASDB, picks an EquipmentType by catalog name, creates
 * that type's equipment class by reflection and loads it. QueryCommand then builds command parts
 * on top of a cached equipment. All three caches sit under one lock and entries are never removed,
 * so an object built once is returned for the life of the process. Failed lookups are not cached,
 * so they are retried on the next call.
 */
using System;
using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器管理
    /// </summary>
    /// <remarks>
    /// 機器 ID の機器を ASDB の機器情報から作って Load し、機器種別が挙げるコマンドの部品を作る
    /// ((IEquipment) のコンストラクタ、無ければ引数なしのコンストラクタで)。
    /// </remarks>
    public class EquipmentManager
    {
        #region private field

        /// <summary>
        /// Created on first use of the class; subscribers and callers share the caches only through
        /// Instance.
        /// </summary>
        private static readonly EquipmentManager _instance = new EquipmentManager();
        private readonly Dictionary<int, IEquipment> _equipments = new Dictionary<int, IEquipment>();
        private readonly Dictionary<int, EquipmentType> _types = new Dictionary<int, EquipmentType>();
        /// <summary>
        /// Keyed by "equipmentId/commandType", for example "12/Live", so each equipment gets its
        /// own object per command name.
        /// </summary>
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
        /// <summary>
        /// Guards all three dictionaries, since Dictionary does not support concurrent writes on
        /// its own.
        /// </summary>
        private readonly object _lock = new object();

        #endregion

        #region public property

        /// <summary>インスタンス</summary>
        public static EquipmentManager Instance
        {
            get { return _instance; }
        }

        #endregion

        #region public method

        /// <summary>
        /// 機器を取得する (初回は ASDB の機器情報から作って Load する)
        /// </summary>
        /// <returns>機器 (ASDB に無い、または機器種別が無いときは null)</returns>
        public IEquipment GetEquipment(int equipmentId)
        {
            lock (_lock)
            {
                IEquipment equipment;
                if (_equipments.TryGetValue(equipmentId, out equipment))
                {
                    return equipment;
                }
                // ASDB fills model through the ref argument; when there is no row it stays null,
                // and the check below turns that into the same no-type result.
                EquipmentModel model = null;
                ASDBRemoteObjectManager.Instance.ASDB.GetEquipmentInfo(equipmentId, ref model);
                EquipmentType type = model == null ? null : EquipmentType.Get(model.CatalogName);
                if (type == null)
                {
                    APLog.Print("Equipments", APLog.LogLevel.Info, "EquipmentManager.GetEquipment() no equipment type: " + equipmentId);
                    return null;
                }
                // Needs a public parameterless constructor on the class named by the type's Class
                // attribute; FindType throws TypeLoadException if no loaded assembly has that
                // class.
                equipment = (IEquipment)Activator.CreateInstance(EquipmentType.FindType(type.ClassName));
                // Load runs before anything is cached, so if it throws nothing is stored and the
                // next call starts over.
                equipment.Load(equipmentId, type, model.VersionNo);
                _equipments[equipmentId] = equipment;
                // The type is stored next to the equipment so that QueryCommand can index _types
                // directly once GetEquipment has succeeded.
                _types[equipmentId] = type;
                return equipment;
            }
        }

        /// <summary>
        /// コマンドの部品を問い合わせる
        /// </summary>
        /// <param name="equipmentId">機器 ID</param>
        /// <param name="commandType">コマンド名 (Live, Play, CameraPanTilt...)</param>
        /// <param name="option">未使用</param>
        public CommandInfo QueryCommand(int equipmentId, string commandType, object option)
        {
            // Called before this method takes the lock; GetEquipment takes the same lock itself.
            IEquipment equipment = GetEquipment(equipmentId);
            if (equipment == null)
            {
                return new CommandInfo(CommandStatus.EquipmentNotFound, null);
            }
            lock (_lock)
            {
                string key = equipmentId + "/" + commandType;
                ICommand command;
                if (!_commands.TryGetValue(key, out command))
                {
                    // A command name the type does not list gives NotSupported and is not cached,
                    // so every such query asks the type again.
                    string className = _types[equipmentId].GetCommandClass(commandType);
                    if (className == null)
                    {
                        return new CommandInfo(CommandStatus.NotSupported, null);
                    }
                    // 機器を受け取るコンストラクタが無い部品 (カタログ情報など) は引数なしで作る
                    Type type = EquipmentType.FindType(className);
                    // A part with a constructor taking IEquipment receives the cached equipment; a
                    // part without one is built through its parameterless constructor, which must
                    // then be public.
                    command = (ICommand)(type.GetConstructor(new[] { typeof(IEquipment) }) != null
                        ? Activator.CreateInstance(type, equipment)
                        : Activator.CreateInstance(type));
                    _commands[key] = command;
                }
                return new CommandInfo(CommandStatus.OK, command);
            }
        }

        /// <summary>
        /// 機器の映像表示コントロールを作る
        /// </summary>
        public IVideoActiveX NewVideoActiveX(int equipmentId, int cameraId, string type)
        {
            // GetEquipment returns null for an unknown ID or catalog name, so this method and the
            // two event helpers below then throw NullReferenceException.
            return GetEquipment(equipmentId).NewVideoActiveX(cameraId, type);
        }

        /// <summary>
        /// 機器の映像表示コントロールにイベントを付ける
        /// </summary>
        public void AddActiveXEvent(IVideoActiveX activeX, int equipmentId, int cameraId)
        {
            GetEquipment(equipmentId).AddActiveXEvent(activeX, cameraId);
        }

        /// <summary>
        /// 機器の映像表示コントロールのイベントを外す
        /// </summary>
        public void DeleteActiveXEvent(IVideoActiveX activeX, int equipmentId, int cameraId)
        {
            GetEquipment(equipmentId).DeleteActiveXEvent(activeX, cameraId);
        }

        #endregion
    }
}

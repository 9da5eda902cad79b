/*
 * Fetches failover information from an Nx400 device over HTTP and applies it to the shared
 * equipment object, raising a system event and sometimes a system log entry when the status
 * changes. GetInfo builds a connection from the equipment's connection settings and calls the
 * failover-check CGI; a WebException becomes a FAILED result with no item. SetFailOverInfo copies
 * the status, the NVR index and the address list into the equipment, compares the new status with
 * the previous one and picks a message. FireSystemErrorEvent maps the new status to an event type
 * and, for the active slave state, reads the NVR address from the fields just stored.
 */
using System;
using System.Net;

using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.DateLib;


using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;


namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
	/// <summary>
	/// フェイルオーバー機器固有処理クラス
	/// </summary>
	public class FailOverComponent : IFailOver, ICommand
	{
		#region メンバ

		/// <summary>
		/// Every method reads or writes failover state on this equipment object, so
		/// GetFailOverNvrInfo only sees the index and list that the latest SetFailOverInfo call
		/// stored.
		/// </summary>
		private Nx400Component _equipment;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="equipment">機器</param>
		public FailOverComponent(IEquipment equipment)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.FailOverComponent()");

			if (equipment == null)
			{
				throw new ArgumentNullException("equipment");
			}

			// The cast throws if a different IEquipment implementation is passed, so only
			// Nx400Component is accepted.
			_equipment = (Nx400Component)equipment;
		}

		#endregion

		#region 公開メソッド

		/// <summary>
		/// フェイルオーバー情報を取得し返す
		/// </summary>
		/// <returns>フェイルオーバー情報</returns>
		public FailOverInfoData GetInfo()
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.GetInfo()");

			FailOverInfoData data = null;

			try
			{
				// 接続設定情報
				HttpConnection con = new HttpConnection(_equipment.HostName, _equipment.HttpPort,
					_equipment.ProxyName, _equipment.ProxyPort, _equipment.ProxySetting,
					_equipment.UserName, _equipment.Password, _equipment.SslFlag, _equipment.Authentication);

				// The result is cast with as, so if the CGI returns an object of another type,
				// data becomes null instead of an exception being thrown.
				data = CgiSender.Instance.CallCgi(con, "Nx400_FailOverCheck_Cgi", new string[] { CgiSender.GetRandomValue }) as FailOverInfoData;
			}
			catch (WebException ex)
			{
				APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.ExecHealthCheck() ★WebException ex=" + ex.ToString());
				// Only WebException is turned into a FAILED result with no item; any other
				// exception reaches the caller.
				data = new FailOverInfoData(CatalogInfoCallCgiResult.FAILED, null);
			}

			return data;
		}

		/// <summary>
		/// フェイルオーバー情報設定
		/// </summary>
		/// <param name="data">フェイルオーバー情報</param>
		public void SetFailOverInfo(FailOverInfoData data)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.SetFailOverInfo()");

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// A null item, such as the FAILED result from GetInfo, leaves every equipment field
			// unchanged and raises no event.
			if (data.Item != null)
			{
				// 現在のFailOverStatusを保持
				FailOverStatus beforeStatus = _equipment.FailOverStatus;

				// 取得したFailOver情報を設定
				_equipment.FailOverStatus = data.Item.FailOverStatus;
				_equipment.FailOverNvrIndex = data.Item.NVRIndex;
				// The 1-based NvrList keys are copied into the 0-based array, so key 1 goes to
				// slot 0; a missing key clears its slot so no address from an earlier response
				// remains.
				for (int i = 0; i < Nx400Component.FAILOVER_NVR_COUNT; i++)
				{
					if(data.Item.NvrList.ContainsKey(i + 1))
					{
						_equipment.FailOverNvrList[i] = data.Item.NvrList[i + 1];
					}
					else
					{
						_equipment.FailOverNvrList[i] = "";
					}
				}

				string messageId = "";
				bool activeFlag = false;

				switch (data.Item.FailOverStatus)
				{
					case FailOverStatus.UnsetFailover:
					case FailOverStatus.ActiveMaster:
						// A message and log entry are produced only when coming from ActiveSlave
						// or StandbyMaster; for example UnDetermined to ActiveMaster on the first
						// poll stays silent, and so does ActiveMaster to ActiveMaster.
						if (beforeStatus == FailOverStatus.ActiveSlave || beforeStatus == FailOverStatus.StandbyMaster)
						{
							messageId = "SYS_LOG_FAILOVER_ACTIVE";
							activeFlag = true;				// SystemErrorLog登録フラグ
						}
						break;

					case FailOverStatus.StandbyMaster:
						// The first determination (previous status UnDetermined) and a repeat of
						// the same status are both ignored, so a message appears only on a real
						// change.
						if (beforeStatus != FailOverStatus.UnDetermined && beforeStatus != data.Item.FailOverStatus)
						{
							messageId = "SYS_LOG_FAILOVER_STANDBY";
						}
						break;

					case FailOverStatus.ActiveSlave:
						if (beforeStatus != FailOverStatus.UnDetermined && beforeStatus != data.Item.FailOverStatus)
						{
							messageId = "SYS_LOG_FAILOVER_OFF";
						}
						break;

					case FailOverStatus.UnDetermined:
						break;
				}

				// システムイベントを通知する場合
				if (!string.IsNullOrEmpty(messageId))
				{
					// ひとつ前の情報取得日時(フェイルオーバー情報には日時情報がないので無理矢理)
					AsDateTime asTime = AsDateTime.FromNow();

					// Only a return to an active master state writes the system error log; standby
					// and slave transitions raise the event alone.
					if (activeFlag)
					{
						// システムログを追加する
						try
						{
							// If this log write fails, the exception is swallowed so the event
							// below is still fired and the caller sees success.
							ASDBRemoteObjectManager.Instance.ASDB.AddSystemErrorLog(
								messageId,
								_equipment.EquipmentId,
								0,
								0);
						}
						catch (Exception)
						{
							// ここまで来たら呼び元には成功したと投げてあげる
						}
					}

					// システムイベント
					FireSystemErrorEvent(_equipment.EquipmentId, 0, data, messageId, asTime);
				}
			}
		}

		/// <summary>
		/// ヘルスチェック状態を設定する
		/// </summary>
		/// <param name="status">ヘルスチェック状態</param>
		public void SetHealthCheckStatus(HealthCheckStatus status)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.SetHealthCheckStatus()");

			_equipment.FailOverHealthCheckStatus = status;
		}

		/// <summary>
		/// ヘルスチェック状態を取得する
		/// </summary>
		/// <returns>ヘルスチェック状態</returns>
		public HealthCheckStatus GetHealthCheckStatus()
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverComponent.GetHealthCheckStatus()");

			return _equipment.FailOverHealthCheckStatus;
		}

		/// <summary>
		/// フェイルオーバー情報取得
		/// </summary>
		/// <returns>フェイルオーバー状態</returns>
		public FailOverStatus GetFailOverStatus()
		{
			return _equipment.FailOverStatus;
		}

		#endregion 公開メソッド

		#region 非公開メソッド

		/// <summary>
		/// Index情報を取得する
		/// </summary>
		/// <returns>Index</returns>
		private bool GetFailOverNvrInfo(out int index, out string ip)
		{
			bool ret = false;

			// The default branch sends any status other than ActiveSlave to index -1 with an empty
			// address.
			switch (_equipment.FailOverStatus)
			{
				case FailOverStatus.UnDetermined:		// 未検知(初期値)
				case FailOverStatus.UnsetFailover:		// フェイルオーバー未設定
				case FailOverStatus.ActiveMaster:		// フェイルオーバー稼動状態(Maste)
				case FailOverStatus.StandbyMaster:		// フェイルオーバー待機状態(Master)
				default:
					index = -1;
					ip = "";
					break;
				case FailOverStatus.ActiveSlave:		// フェイルオーバー稼動状態(Slave)
				{
					index = _equipment.FailOverNvrIndex;
					// The stored index is 1-based; index 3 reads slot 2. A zero or out-of-range
					// index returns false with an empty address, while index keeps the stored
					// value.
					if (index > 0 && index <= _equipment.FailOverNvrList.Length)
					{
						ip = _equipment.FailOverNvrList[index - 1];
						ret = true;
					}
					else
					{
						ip = "";
					}
					break;
				}
			}

			return ret;
		}

		#endregion 非公開メソッド

		#region システムイベント

		/// <summary>
		/// システムイベントを発行する
		/// </summary>
		/// <param name="equipmentId">機器ID</param>
		/// <param name="cameraId">カメラID</param>
		/// <param name="info">フェイルオーバー情報</param>
		/// <param name="messageId">システムログメッセージID</param>
		/// <param name="asTime">ログ作成日時</param>
		private void FireSystemErrorEvent(int equipmentId, int cameraId, FailOverInfoData info, string messageId, AsDateTime asTime)
		{
			SystemErrorStatus eventType;
			string failOverNvrIp = "";

			// info must not be null; SetFailOverInfo checks this before calling.
			FailOverInfoItem item = info.Item;
			if (item != null)
			{
				switch (item.FailOverStatus)
				{
					case FailOverStatus.UnsetFailover:		// フェイルオーバー未設定
					case FailOverStatus.ActiveMaster:		// フェイルオーバー稼動状態(Maste)
						eventType = SystemErrorStatus.FailOverUnsetFailover;
						break;

					case FailOverStatus.StandbyMaster:		// フェイルオーバー待機状態(Master)
						eventType = SystemErrorStatus.FailOverStandbyMaster;
						break;

					case FailOverStatus.ActiveSlave:		// フェイルオーバー稼動状態(Slave)
						eventType = SystemErrorStatus.FailOverActiveSlave;

						int index;
						string ip;
						// The equipment fields were set from this same item just before, so the
						// address matches the event being raised.
						if (GetFailOverNvrInfo(out index, out ip))
						{
							failOverNvrIp = ip;
						}

						break;

					case FailOverStatus.UnDetermined:		// 未検知(初期値)
					default:
						// UnDetermined is still reported, as NonError, whenever a message id was
						// chosen.
						eventType = SystemErrorStatus.NonError;
						break;
				}

				// 通知
				ErrorEventManager.Instance.FireSystemErrorEvent(
					new SystemErrorEventArgs(equipmentId, cameraId, messageId, eventType, failOverNvrIp, asTime)
					);
			}
		}
		#endregion システムイベント
	}
}

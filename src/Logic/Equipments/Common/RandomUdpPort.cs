/*
 * Hands out UDP port numbers to players from a static cursor shared by the whole process.
 * NextPortNumber reads the range from constants on every call and then moves the cursor under a
 * lock. SetCurPort overwrites the cursor under the same lock, so the two calls never interleave on
 * it.
 */
using System;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// プレーヤーが受信に使う UDP ポートの払い出し
    /// </summary>
    /// <remarks>
    /// 定数 MPEG4Port_MinValue ～ MPEG4Port_MaxValue の偶数ポートを順に払い出す (RTP は偶数、RTCP は次の奇数)。
    /// 開始位置は範囲内の乱数。上限を超えたら下限に戻る。
    /// </remarks>
    public static class RandomUdpPort
    {
        #region private field

        private static readonly object _lock = new object();
        private static int _curPort;

        #endregion

        #region public method

        /// <summary>
        /// 次の UDP ポート番号
        /// </summary>
        public static int NextPortNumber()
        {
            APLog.Print("Common", APLog.LogLevel.Debug, "RandomUdpPort.NextPortNumber()");
            int min = ConstantManager.Instance.GetAsInt("MPEG4Port_MinValue");
            int max = ConstantManager.Instance.GetAsInt("MPEG4Port_MaxValue");
            // Gives the first even port at or above min: min 5001 gives 5002, and min 5000 stays
            // 5000.
            int first = min + (min % 2);
            lock (_lock)
            {
                // _curPort starts at 0, so the first call picks a random start. With first 5000
                // and max 5010, Next(5) yields 0 to 4, giving 5000 to 5008. Math.Max keeps the
                // argument at least 1 when the range is narrower than one step, which yields
                // first.
                if (_curPort < first || _curPort > max)
                {
                    _curPort = first + 2 * new Random().Next(Math.Max((max - first) / 2, 1));
                }
                else
                {
                    // With max 5010, the port after 5010 is 5012, which is above max, so the
                    // cursor wraps to 5000.
                    _curPort += 2;
                    if (_curPort > max)
                    {
                        _curPort = first;
                    }
                }
                return _curPort;
            }
        }

        /// <summary>
        /// 現在のポート番号を設定する (プレーヤーが別のポートを選んだとき、次はその後から払い出す)
        /// </summary>
        public static void SetCurPort(int port)
        {
            APLog.Print("Common", APLog.LogLevel.Debug, "RandomUdpPort.SetCurPort() port=" + port);
            lock (_lock)
            {
                // If the stored port lies in the range, the next NextPortNumber returns port+2
                // (wrapping past max). Otherwise that call picks a new random start.
                _curPort = port;
            }
        }

        #endregion
    }
}

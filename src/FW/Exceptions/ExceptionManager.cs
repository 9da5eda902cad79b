/*
 * Central sink for exceptions: ThrowException writes the exception to the application log and then
 * raises ExceptionThrown so the host can show it. It never rethrows.
 */
using System;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Exceptions
{
    /// <summary>
    /// 例外の集中管理 (記録して、ホストに通知する)
    /// </summary>
    public class ExceptionManager
    {
        private static readonly ExceptionManager _instance = new ExceptionManager();

        /// <summary>インスタンス</summary>
        public static ExceptionManager Instance
        {
            get { return _instance; }
        }

        /// <summary>例外が渡されたとき (ホストが表示する)</summary>
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown;

        /// <summary>
        /// 例外を記録し、ホストに通知する
        /// </summary>
        public void ThrowException(Exception ex)
        {
            APLog.PrintEx("Exception", APLog.LogLevel.Err, ex == null ? "null" : ex.ToString());
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call; handlers run on the caller's thread, and IsTerminating is always
            // false.
            EventHandler<UnhandledExceptionEventArgs> handler = ExceptionThrown;
            if (handler != null)
            {
                handler(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }
    }
}

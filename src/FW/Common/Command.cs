namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 機器のコマンド (機能部品) の目印
    /// </summary>
    public interface ICommand
    {
    }

    /// <summary>
    /// コマンド問い合わせの状態
    /// </summary>
    public enum CommandStatus
    {
        OK = 0,
        Available = 0,
        NotSupported = 1,
        EquipmentNotFound = 2,
    }

    /// <summary>
    /// コマンド問い合わせの結果
    /// </summary>
    public class CommandInfo
    {
        public CommandInfo(CommandStatus commandStatus, ICommand command)
        {
            CommandStatus = commandStatus;
            Command = command;
        }

        /// <summary>状態</summary>
        public CommandStatus CommandStatus { get; private set; }

        /// <summary>コマンド (利用できないときは null)</summary>
        public ICommand Command { get; private set; }
    }
}

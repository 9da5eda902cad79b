/*
 * Opens an operating window for the NX400 equipment or for a camera it delivers. Either it hands
 * the request to the camera's own OperatingWindow command through EquipmentManager, or it opens
 * Internet Explorer on the equipment's web address.
 */
namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    using FW.APLogLib;
    using FW.Common;
    using FW.Equipments;
    using SHDocVw;
    using System;

    internal class OperatingWindow : IOperatingWindow, ICommand
    {
        /// <summary>
        /// The constructor casts to Nx400Component, so passing any other IEquipment throws
        /// InvalidCastException.
        /// </summary>
        private Nx400Component _equipment;
        /// <summary>
        /// This is the command-type name given to EquipmentManager.QueryCommand to find a camera's
        /// operating-window command.
        /// </summary>
        private const string COMMAND_TYPE_OPERATINGWINDOW = "OperatingWindow";

        public OperatingWindow(IEquipment equipment)
        {
            this._equipment = (Nx400Component) equipment;
        }

        public void startOperatingWindow(int cameraID)
        {
            object burl = null;
            object fromurl = null;
            object postdata = null;
            object headers = null;
            // Delegation needs a nonzero camera ID whose DisplayImage entry equals
            // CameraOrMicDelivery. Every other case, including ID 0, opens the browser instead.
            if ((cameraID != 0) && (this._equipment.DisplayImage[cameraID] == Nx400Component.CameraOrMicDelivery))
            {
                CommandInfo info = EquipmentManager.Instance.QueryCommand(cameraID, COMMAND_TYPE_OPERATINGWINDOW, null);
                if (info.CommandStatus == CommandStatus.OK)
                {
                    ((IOperatingWindow) info.Command).startOperatingWindow(0);
                }
            }
            else
            {
                string url = this._equipment.SSLString + "://" + this._equipment.HostName;
                if (this._equipment.HttpPort != 80)
                {
                    url = url + ":" + this._equipment.HttpPort;
                }
                try
                {
                    object URL = url;
                    IWebBrowser2 ib = new InternetExplorer();
                    ib.Visible = true;
                    // The four null arguments leave flags, target frame, post data and headers
                    // unset. Failures, such as the browser COM object not being created, are
                    // logged and swallowed.
                    ib.Navigate2(ref URL, ref burl, ref fromurl, ref postdata, ref headers);
                }
                catch (Exception ex)
                {
                    APLog.Print("Equipments.Nx400", APLog.LogLevel.Err, "startOperatingWindow() catch:" + ex.ToString());
                }
            }
        }
    }
}

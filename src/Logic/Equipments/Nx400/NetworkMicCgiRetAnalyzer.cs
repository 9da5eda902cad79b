/*
 * Turns a camera's CGI text response into a NetworkMicInfoData holding a status and a list of
 * per-channel microphone entries. For each channel from 1 to 128, Analyze builds three keys and
 * reads their values through GetValue. A channel with a non-empty address value becomes a
 * NetworkMicInfoItem. If an item cannot be built, the whole list is dropped.
 */
namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    using FW.APLogLib;
    using FW.CgiLib;
    using System;
    using System.Collections.ObjectModel;
    using System.Net;

    public class NetworkMicCgiRetAnalyzer : ICgiRetAnalyzer
    {
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            NetworkMicInfoItem item;
            // The status starts as CgiErr, which is what a non-OK HTTP status returns, always with
            // an empty list.
            CatalogInfoCallCgiResult commandStatus = CatalogInfoCallCgiResult.CgiErr;
            Collection<NetworkMicInfoItem> items = new Collection<NetworkMicInfoItem>();
            if (statusCode == HttpStatusCode.OK)
            {
                // Once HTTP is OK, the status only moves on to Success if no channel fails.
                // Otherwise it stays at this value, with an empty list.
                commandStatus = CatalogInfoCallCgiResult.CgiSuccessButCatalogMatchErr;
                Collection<NetworkMicInfoItem> collection2 = new Collection<NetworkMicInfoItem>();
                // The D2 format pads the channel to two digits, so channel 5 gives "CAM_ADD_05CH",
                // while channel 128 gives "CAM_ADD_128CH".
                string[] fmtTbl = new string[] { "CAM_ADD_{0:D2}CH", "CAM_HPORT_{0:D2}CH", "CAM_MIC_{0:D2}CH" };
                string[] valueTbl = new string[] { "", "", "" };
                bool flag = true;
                // j runs from 0 to 127, giving channels 1 to 128. The loop stops early once flag
                // is cleared.
                for (short j = 0; (j < 0x80) && flag; j = (short) (j + 1))
                {
                    short ch = (short) (j + 1);
                    for (int x = 0; x < fmtTbl.Length; x++)
                    {
                        if (!GetValue(cgi, ch, fmtTbl[x], out valueTbl[x]))
                        {
                            APLog.Print("Nx400", APLog.LogLevel.Err, "NetworkMicCgiRetAnalyzer " + fmtTbl[x] + " 不正(null)");
                            flag = false;
                            break;
                        }
                    }
                    // Channels whose address value is empty are skipped. So an OK response with no
                    // addresses still ends as Success, with zero items.
                    if (flag && !string.IsNullOrEmpty(valueTbl[0]))
                    {
                        try
                        {
                            item = new NetworkMicInfoItem(ch, "", valueTbl[0], valueTbl[1], valueTbl[2]);
                            collection2.Add(item);
                        }
                        catch (ArgumentException exception)
                        {
                            APLog.Print("Nx400", APLog.LogLevel.Err, "NetworkMicCgiRetAnalyzer ex=" + exception.Message);
                            flag = false;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    items = collection2;
                    commandStatus = CatalogInfoCallCgiResult.Success;
                }
            }
            return new NetworkMicInfoData(commandStatus, items);
        }

        private static bool GetValue(string cgiReturn, short ch, string fmt, out string value)
        {
            value = string.Empty;
            // The key is formatted with a null provider, so the current culture applies. It is
            // then looked up through AnalyzeHelper.Find with "\r\n" as the delimiter argument.
            string str = string.Format(null, fmt, new object[] { ch });
            value = AnalyzeHelper.Find(cgiReturn, str, "\r\n");
            return true;
        }
    }
}

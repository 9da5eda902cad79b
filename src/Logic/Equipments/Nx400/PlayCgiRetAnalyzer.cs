/*
 * Parses a play-status CGI response into a PlayCgiRet. It pulls out a single digit after each of
 * PLAY_MODE=, STEP= and STANDBY=.
 */
namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    using FW.APLogLib;
    using FW.CgiLib;
    using System;
    using System.Net;

    public class PlayCgiRetAnalyzer : ICgiRetAnalyzer
    {
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            APLog.Print("Nx400", APLog.LogLevel.Err, "PlayCgiRetAnalyzer.Analyze()");
            PlayCgiRet ret = new PlayCgiRet();
            // A non-OK status or an empty body returns the defaults: CgiRet false, PlayMode and
            // Step -1, and Sleep 0.
            if ((statusCode == HttpStatusCode.OK) && !string.IsNullOrEmpty(cgi))
            {
                try
                {
                    int index = cgi.IndexOf("PLAY_MODE=");
                    if (index != -1)
                    {
                        // 10 is the length of "PLAY_MODE=", and only one character is read. So
                        // "PLAY_MODE=3\r\nSTEP=1" gives PlayMode 3, and a value of 12 would be
                        // read as 1.
                        ret.PlayMode = int.Parse(cgi.Substring(index + 10, 1));
                    }
                    index = cgi.IndexOf("STEP=");
                    if (index != -1)
                    {
                        ret.Step = int.Parse(cgi.Substring(index + 5, 1));
                    }
                    // CgiRet is true only when both PlayMode and Step were found. For example,
                    // mode 3 with step 1 gives true.
                    if ((ret.PlayMode != -1) && (ret.Step != -1))
                    {
                        ret.CgiRet = true;
                    }
                    string str = "STANDBY=";
                    index = cgi.IndexOf(str);
                    if (index != -1)
                    {
                        ret.Sleep = int.Parse(cgi.Substring(index + str.Length, 1));
                    }
                }
                catch (Exception exception)
                {
                    APLog.Print("Nx400", APLog.LogLevel.Warn, "PlayCgiRetAnalyzer.Analyze() ★Exception ex=" + exception.Message);
                }
            }
            return ret;
        }
    }
}

/*
 * Holds the play state read from a camera's play CGI response by PlayCgiRetAnalyzer.
 */
namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    public class PlayCgiRet
    {
        private bool _cgiRet;
        private int _playMode;
        private int _step;

        public PlayCgiRet()
        {
            // -1 marks PlayMode and Step as not found in the response. The analyzer relies on this
            // value to decide CgiRet.
            this._playMode = -1;
            this._step = -1;
        }

        public bool CgiRet
        {
            get
            {
                return this._cgiRet;
            }
            set
            {
                this._cgiRet = value;
            }
        }

        public int PlayMode
        {
            get
            {
                return this._playMode;
            }
            set
            {
                this._playMode = value;
            }
        }

        /// <summary>
        /// Sleep has no sentinel and defaults to 0, so a missing STANDBY value reads the same as 0.
        /// </summary>
        public int Sleep { get; set; }

        public int Step
        {
            get
            {
                return this._step;
            }
            set
            {
                this._step = value;
            }
        }
    }
}

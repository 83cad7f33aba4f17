namespace CommunicationsNamespace
{
    /// <summary>
    /// One step of a ModemScript. Which fields matter depends on the type: _pause is the wait in
    /// ms for Pause and the answer timeout for AtCmd and DialUp, _baudRate is used by
    /// SetBaudRate, and _atCmd with its expected answers by AtCmd and DialUp.
    /// </summary>
    class ModemScriptCmd
    {
        public enum CmdType
        {
            FindModem,
            Pause,
            SetBaudRate,
            AtCmd,
            ThreePlus,
            DialUp,
            ClearRxBuf
        }

        public CmdType _cmdType;
        public int _pause;
        public int _baudRate;
        public string _atCmd;
        public string _atCmdAns1;
        public string _atCmdAns2;

        public ModemScriptCmd(CmdType cmdType, int pause, int baudRate, string atCmd, string atCmdAns1, string atCmdAns2)
        {
            _cmdType = cmdType;
            _pause = pause;
            _baudRate = baudRate;
            _atCmd = atCmd;
            _atCmdAns1 = atCmdAns1;
            _atCmdAns2 = atCmdAns2;
        }
    }
}

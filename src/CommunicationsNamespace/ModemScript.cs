using System.Collections;

namespace CommunicationsNamespace
{
    /// <summary>
    /// An ordered list of ModemScriptCmd items, run from first to last.
    /// </summary>
    class ModemScript
    {
        public ArrayList _cmdArray = new ArrayList();

        /// <summary>
        /// Replaces the commands of dest with copies of this script's commands, so commands added
        /// to dest afterwards leave this script unchanged.
        /// </summary>
        public void CopyThisToParam(ModemScript dest)
        {
            dest._cmdArray.Clear();
            foreach (ModemScriptCmd cmd in _cmdArray)
            {
                dest._cmdArray.Add(new ModemScriptCmd(cmd._cmdType, cmd._pause, cmd._baudRate, cmd._atCmd, cmd._atCmdAns1, cmd._atCmdAns2));
            }
        }
    }
}

/*
 * Logging contract for the serial port wrapper: traffic lamps, classified messages and byte buffer
 * dumps.
 */
using CommonNamespace;
using CommunicationsNamespace;

namespace CommonNamespace
{
    interface ILogger
    {
        void LampIn();
        void LampOut();
        void AddMessage(ClassError _class, int code, string msg);
        void ShowBuffer(string header, byte[] buffer, int offset, int count, bool isOut);
    }
}

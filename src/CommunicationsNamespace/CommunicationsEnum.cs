/*
 * Error codes for a communications layer, with one enum per kind of error: overall outcome, modem,
 * information, connection, protocol and exception. ClassError lists five of these kinds:
 * exception, info message, communication, protocol and modem. Every enum ends in size_error, whose
 * value equals the number of codes before it, so it can serve as a count.
 */
namespace CommunicationsNamespace
{
    #region Enumeration
    public enum TypeError : int
    {
        /// <summary>
        /// Each value is fixed explicitly, so moving a member does not change its number.
        /// </summary>
        no_error = 0,
        timeout_error = 1,
        fatal_error = 2,

        size_error = 3
    }

    public enum ModemError : int
    {
        timeout = 0,
        executionerror = 1,
        notfound = 2,

        size_error = 3
    }

    public enum InformationError : int
    {
        status = 0,
        modeminternal = 1,
        hexbuffer = 2,

        size_error = 3
    }

    public enum CommunicationError : int
    {
        connection_state = 0,

        size_error = 1
    }

    public enum ProtocolError : int
    {
        executionerror = 0,
        illegal_answer_format = 1,
        illegal_function = 2,

        size_error = 3
    }

    public enum ExceptionError : int
    {
        trivial = 0,

        size_error = 1
    }

    public enum ClassError : int
    {
        exception_error = 0,
        infomessage_error = 1,
        communication_error = 2,
        protocol_error = 3,
        modem_error = 4,

        size_error = 5
    }

    #endregion
}

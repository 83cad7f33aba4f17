/*
 * Exception type built on a message; its static Informer is called when the serial port wrapper
 * logs exceptions.
 */
using System;
using System.Windows.Forms;

namespace CommonNamespace
{
    class ExceptionEx : Exception
    {
        public static void Informer(string message)
        {
        }

        public ExceptionEx(string message)
            : base(message)
        {
            throw new Exception(message);
        }
    }
}   //end of namespace

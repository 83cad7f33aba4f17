namespace BaseValueNamespace
{
    class Consts
    {
        /// <summary>
        /// A Modbus register holds 2 bytes.
        /// </summary>
        public const int MODBUS_BYTE_IN_REG = 2;
    }
}

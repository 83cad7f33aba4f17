/*
 * Holds a Modbus write's start address and its size in words.
 */
namespace ZendaVex
{
	class ModbusWrite
	{
		public ushort _addr;
		public ushort _size;		// В словах

		public ModbusWrite(ushort addr, ushort size)
		{
			_addr = addr;
			_size = size;
		}
	}
}

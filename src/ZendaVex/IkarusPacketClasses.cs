namespace IkarusPacketClasses
{
}

namespace ModbusCoreNS
{
}

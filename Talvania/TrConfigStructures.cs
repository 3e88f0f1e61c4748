namespace Talvania
{
	/// <summary>
	/// Header counts are 16-bit, so each is at most 65535.
	/// </summary>
	class CLogHeader
	{
		public ushort PrLen;	//Размер программного вектора
		public ushort SigNum;	//Кол-во очищаемых логических сигналов
		public ushort ModNum;	//Кол-во программных модулей
		public ushort SetNum;	//Кол-во выставляемых логических сигналов
		public CLogHeader()
		{ }
	}

	public class ProgModule
	{
		public ushort ModId;	//Уникальный номер модуля
		public ushort OutLink;	//Выход модуля для организации логики
		public ushort[] LogLinksAr;
		public uint[] SetAr;
		public ProgModule()
		{
		}
	}
}

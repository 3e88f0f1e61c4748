using System;
using System.Collections.Generic;
using System.Text;

namespace Talvania
{
	/// <summary>
	/// Ядро компилирования/декомпилирования БЦПЛ-контроллера
	/// </summary>
	public class CompileCore:IDisposable
	{
		private List<int> m_BlockPositionList;
		private ushort m_ParameterVectorMarker;
		private List<ushort[]> m_BlockDataBodyList;
		private ushort[] m_Header;
		private byte[] m_PublicNameVector;
		private byte[] m_PrivateNameVector;
		private uint[] m_ParameterVector;

		private const int SIG_NAME_LEN = 16;
		private const int PUBLIC_SIGNALS_NUM = 64;
		private const int ExtLOG_SIG_OFFSET = 10000;

		private const string ErrInProgMes = "Ошибка в открываемой логической схеме";

		private string [] m_ReadPublicNames;
		private string[] m_ReadPrivateNewNames;
		private ushort[] m_ReadPrivateNewNamesIds;

		public CompileCore()
		{
			m_ParameterVectorMarker = 0;
			m_BlockDataBodyList = new List<ushort[]>();
		}

		#region Общие вспомогательные функции

		public ushort BytesToUInt16(byte HByte,byte LByte)
		{
			return (ushort)(HByte*256+LByte);
		}

		/// <summary>
		/// HSh goes to the upper 16 bits: HSh=1, LSh=2 gives 0x00010002.
		/// </summary>
		public uint UInt16ToUInt32(ushort HSh,ushort LSh)
		{
			uint Res=HSh;
			Res<<=16;
			Res|=LSh;
			return Res;
		}
		#endregion

		#region Функции декомпилирования

		public string[] GetDecompiledPublicNames()
		{
			return m_ReadPublicNames;
		}

		public string [] GetDecompiledPrivateNames()
		{
			return m_ReadPrivateNewNames;
		}

		public ushort[] GetDecompiledPrivateNamesIds()
		{
			return m_ReadPrivateNewNamesIds;
		}

		public ProgModule [] DeCompile(byte [] BinProg)
		{
			int BPos=0;
			int CBPos;
			int bBlockNum = 0;
			CLogHeader Header = new CLogHeader();
			// The header is four little-endian words: program length, signal count, module count
			// and settings count.
			Header.PrLen=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
			BPos+=2;
			Header.SigNum=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
			BPos+=2;
			Header.ModNum=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
			BPos+=2;
			Header.SetNum=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
			BPos+=2;

			// The image is a program area of PrLen bytes followed by SetNum 4-byte settings. PrLen
			// 1200 with SetNum 10 needs exactly 1240 bytes.
			if(Header.PrLen+Header.SetNum*4!=BinProg.Length)
				throw new Exception(CompileCore.ErrInProgMes);
				
			// Декомпилирование массива модулей
			CBPos=Header.PrLen;
			ProgModule[] Res = new ProgModule[Header.ModNum];

			try
			{
				for(int i=0;i<Header.ModNum;i++)
				{
					ushort LN;
					ushort UN;
					ProgModule Temp = new ProgModule();
					if (BPos >= Header.PrLen - 8)
						throw new Exception(CompileCore.ErrInProgMes);
					Temp.ModId=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
					BPos+=2;
					LN=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
					BPos+=2;
					ushort Reserved=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
					BPos+=2;
					UN=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
					BPos+=2;
					// Rejects a nonzero reserved word, a link list running past the program area,
					// or a module claiming more settings than the table holds.
					if (Reserved != 0 || BPos >= Header.PrLen - LN * 2 || bBlockNum + UN > Header.SetNum)
						throw new Exception(CompileCore.ErrInProgMes);
					// LN counts the input links plus the output link, so LN-1 inputs are read
					// before OutLink.
					Temp.LogLinksAr=new ushort[LN-1];
					for(int j=0;j<Temp.LogLinksAr.Length;j++)
					{
						Temp.LogLinksAr[j]=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
						BPos+=2;
					}
					Temp.OutLink=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
					BPos+=2;
					Temp.SetAr=new uint[UN];
					for(int j=0;j<Temp.SetAr.Length;j++)
					{
						ushort PART_BE1;
						ushort PART_BE2;
						ushort BlockLink=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
						BPos+=2;
						if (BlockLink >= Header.SetNum)
							throw new Exception(CompileCore.ErrInProgMes);
						// BlockLink indexes the settings table that starts at CBPos, which equals
						// PrLen. Its 4 bytes form a little-endian 32-bit value with the low word
						// first, so link 3 reads bytes PrLen+12 to PrLen+15.
						PART_BE1=BytesToUInt16(BinProg[CBPos+4*BlockLink+1],BinProg[CBPos+4*BlockLink]);
						PART_BE2=BytesToUInt16(BinProg[CBPos+4*BlockLink+3],BinProg[CBPos+4*BlockLink+2]);
						Temp.SetAr[j]=UInt16ToUInt32(PART_BE2,PART_BE1);
					}
					Res[i]=Temp;
				}


				// Чтение имён

				if (BPos + PUBLIC_SIGNALS_NUM * SIG_NAME_LEN > Header.PrLen)
					throw new Exception(CompileCore.ErrInProgMes);

				// Names are stored as code page 1251 text.
				Encoding Enc = Encoding.GetEncoding(1251);
				Decoder Dec=Enc.GetDecoder();

				m_ReadPublicNames = new string[PUBLIC_SIGNALS_NUM];
				StringBuilder TempSigName = new StringBuilder(SIG_NAME_LEN);
				// The fixed length means every decoded name keeps all 16 characters, padding
				// included.
				TempSigName.Length=SIG_NAME_LEN;

				char [] Chars = new char[SIG_NAME_LEN];

				for(int j=0;j<PUBLIC_SIGNALS_NUM;j++)
				{
					Dec.GetChars(BinProg,BPos,SIG_NAME_LEN,Chars,0);
					BPos+=CompileCore.SIG_NAME_LEN;
					for(int k=0;k<SIG_NAME_LEN;k++)
						TempSigName[k]=Chars[k];
					m_ReadPublicNames[j]=TempSigName.ToString();
				}

				m_ReadPrivateNewNames=null;
				m_ReadPrivateNewNamesIds=null;
				// Any bytes left in the program area after the 64 public names hold extended
				// records, each a 2-byte id followed by a 16-byte name.
				if (BPos < Header.PrLen)
				{
					// Чтение необязательных расширенных сигналов
					int RecLen = 2 + SIG_NAME_LEN;
					int Remainder = Header.PrLen - BPos;
					int AdditionalSignalsNum = Remainder / RecLen;

					// The remainder must be whole 18-byte records: 36 bytes give 2 records, while
					// 40 bytes throw.
					if (Remainder % RecLen != 0)
						throw new Exception(CompileCore.ErrInProgMes);
					{
						m_ReadPrivateNewNames = new string[AdditionalSignalsNum];
						m_ReadPrivateNewNamesIds=new ushort[AdditionalSignalsNum];
		
						for(int j=0;j<AdditionalSignalsNum;j++)
						{
							m_ReadPrivateNewNamesIds[j]=BytesToUInt16(BinProg[BPos+1],BinProg[BPos]);
							BPos+=2;
							Dec.GetChars(BinProg,BPos,CompileCore.SIG_NAME_LEN,Chars,0);
							BPos+=CompileCore.SIG_NAME_LEN;
							for(int k=0;k<SIG_NAME_LEN;k++)
								TempSigName[k]=Chars[k];
							m_ReadPrivateNewNames[j]=TempSigName.ToString();
						}
					}
				}

			}
			catch(Exception e)
			{
				throw e;
			}

			return Res;
		}

		#endregion

		#region Данные для компилирования

		/// <summary>
		/// Encodes Value in code page 1251 into a 16-byte field padded with spaces. Value must
		/// encode to at most 16 bytes, or the copy loop runs past the buffer.
		/// </summary>
		private byte[] GetCharArray(string Value)
		{
			Encoding Enc= Encoding.GetEncoding(1251);
			
			byte[] Temp = new byte[CompileCore.SIG_NAME_LEN];
			byte[] SrcBytes = Enc.GetBytes(Value);
			int k=0;
			while(k<SrcBytes.Length)
			{
				Temp[k]=SrcBytes[k];
				++k;
			}
			byte[] SpaceBytes = Enc.GetBytes(" ");
			while(k<Temp.Length)
				Temp[k++]=SpaceBytes[0];

			return Temp;
		}

		private byte[] GetCharArrayVector(string[] NameArray)
		{
			byte[] Res= new byte[NameArray.Length*CompileCore.SIG_NAME_LEN];

			for(int i=0;i<NameArray.Length;i++)
			{
				GetCharArray(NameArray[i]).CopyTo(Res,i*CompileCore.SIG_NAME_LEN);
			}

			return Res;
		}

		private byte[] ConvertArray(ushort[] InputArray)
		{
			byte [] Res = new byte[InputArray.Length*2];
			for(int i=0;i<InputArray.Length;i++)
				BitConverter.GetBytes(InputArray[i]).CopyTo(Res,i*2);
			return Res;
		}

		private byte[] ConvertArray(uint[] InputArray)
		{
			byte [] Res = new byte[InputArray.Length*4];
			for(int i=0;i<InputArray.Length;i++)
				BitConverter.GetBytes(InputArray[i]).CopyTo(Res,i*4);
			return Res;
		}

		/// <summary>
		/// Grows MainArray through ref and appends AdditionArray after its old contents.
		/// </summary>
		private void ArrayConjunction(ref byte[] MainArray,byte[] AdditionArray )
		{
			int Len = MainArray.Length;
			Array.Resize(ref MainArray,Len+AdditionArray.Length);
			AdditionArray.CopyTo(MainArray,Len);
		}

		#endregion

		public void Dispose()
		{
			m_BlockDataBodyList=null;
			m_BlockPositionList=null;
			m_Header=null;
			m_PublicNameVector=null;
			m_PrivateNameVector=null;
		}
	}
}

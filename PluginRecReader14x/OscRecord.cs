/*
 * Decodes oscillogram data from raw byte buffers. Sample reads one sample (a run of signed 16-bit
 * analog values, then a 32-bit descriptor word) from a given offset. OscRecord.FillOscRecordAttr
 * fills a record's attributes from a byte stream at offsets supplied by a field-index map, but
 * only when the stored record index matches the requested one. OscStatistics only holds counters
 * and limits.
 */
using System;
using ModbusCoreNS;

namespace PluginRecReader14x {
    public struct Sample {
        public Int16[] AnValAr;
        public UInt32 DescrBf;

        /// <summary>
        /// Reads 2*AnChanNum + 4 bytes from StartPos. For example, 3 channels use 6 bytes of analog
        /// values and then 4 descriptor bytes, 10 in all.
        /// </summary>
        public Sample( byte[] BinData, int StartPos, int AnChanNum ) {
            int Idx;
            int Pos = StartPos;
            AnValAr = new Int16[AnChanNum];
            for( Idx = 0; Idx < AnChanNum; Idx++ ) {
                // The byte arguments here are swapped compared with FillOscRecordAttr, so samples
                // and attributes are read with opposite byte order inside each word.
                AnValAr[Idx] = (Int16)ModbusCore.BytesToUInt16( BinData[Pos + 1], BinData[Pos] );
                Pos += 2;
            }
            UInt16 Tmp1 = ModbusCore.BytesToUInt16( BinData[Pos + 1], BinData[Pos] );
            Pos += 2;
            UInt16 Tmp2 = ModbusCore.BytesToUInt16( BinData[Pos + 1], BinData[Pos] );
            Pos += 2;
            // The word read second is passed first, the opposite of the word order used for UnixT.
            DescrBf = ModbusCore.UInt16ToUInt32( Tmp2, Tmp1 );
        }
    }

    public class OscStatistics {
        public const int BASE_SAMPLES_PER_PERIOD = 32;
        public int RecordCount;
        public int PtPerRec;
        public int RecDSigNum;
        public int RecAnSigNum;
        public int SmpLength;
        public int RespSmpNum;
        public int AnMinVal;
        public int AnMaxVal;
        public int AnStartMarkVal;
        public int AnEndMarkVal;
        public int AnCorruptMarkVal;

    }

    public class OscRecord {
        public UInt16 PtBeforeEv;
        public UInt16 Decim;
        public UInt16 TrigSig;
        public UInt16[] RecSigAr;
        public Sample[] SampleAr;
        public int ValidSamplesNum;
        public int FirstValidIndex;
        public int LastValidIndex;

        public UInt64 UnixT; 
        public UInt16 Ms;
        
        public bool FillOscRecordAttr( byte[] AttrStream, RecordReader14x.RecordAttrFieldIndices FieldInd, int ReqRecIndex ) {
            const int UINT16_SIZE = 2;
            const int UINT32_SIZE = 2 * UINT16_SIZE;

            // On a mismatch it returns false before writing any field, so the record keeps its
            // earlier values.
            if ( ReqRecIndex != ModbusCore.BytesToUInt16( AttrStream[FieldInd.RecIndex], AttrStream[FieldInd.RecIndex + 1] ) ) return false;
            Decim = ModbusCore.BytesToUInt16( AttrStream[FieldInd.Decim], AttrStream[FieldInd.Decim + 1] );
            PtBeforeEv = ModbusCore.BytesToUInt16( AttrStream[FieldInd.PtBeforeEv], AttrStream[FieldInd.PtBeforeEv + 1] );
            TrigSig = ModbusCore.BytesToUInt16( AttrStream[FieldInd.TrigSig], AttrStream[FieldInd.TrigSig + 1] );
            int Pos = FieldInd.UnixT;
            // The first four bytes form the upper 32 bits of the 64-bit time; the shift below
            // moves them up by 32.
            UnixT = ModbusCore.UInt16ToUInt32( ModbusCore.BytesToUInt16( AttrStream[Pos], AttrStream[Pos + 1] ), ModbusCore.BytesToUInt16( AttrStream[Pos+2], AttrStream[Pos+3] ) );
            // UINT32_SIZE is 4 bytes, so Pos moves on to the low half of the time.
            Pos += UINT32_SIZE;
            UInt32 LowPartUnixT = ModbusCore.UInt16ToUInt32( ModbusCore.BytesToUInt16( AttrStream[Pos], AttrStream[Pos + 1] ), ModbusCore.BytesToUInt16( AttrStream[Pos + 2], AttrStream[Pos + 3] ) );
            Pos += UINT32_SIZE;
            UnixT = (UnixT << UINT32_SIZE * 8) | LowPartUnixT;
            Ms = ModbusCore.BytesToUInt16( AttrStream[FieldInd.Ms], AttrStream[FieldInd.Ms + 1] );
            // Signal entries are contiguous 2-byte words from Sig0. For example, SigNum 3 reads
            // bytes Sig0 to Sig0+5.
            RecSigAr = new UInt16[FieldInd.SigNum];
            Pos = FieldInd.Sig0;
            for( int Idx = 0; Idx < FieldInd.SigNum; Idx++ ) {
                RecSigAr[Idx] = ModbusCore.BytesToUInt16( AttrStream[Pos], AttrStream[Pos + 1] );
                Pos += sizeof( UInt16 );
            }
            return true;
        }

    }
}

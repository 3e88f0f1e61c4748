using System;

namespace PluginRecReader01
{
    /// <summary>
    /// Describes one recorded analog signal; the reader fills it from the recording header so
    /// samples can be scaled to physical values.
    /// </summary>
    public struct AnalogChannel
    {
        public int Index;           //прямой порядок
        public string ID_ASCII;
        public string Phase_ASCII;
        public string Component_ASCII;
        public string Unit_ASCII;
        public int ByteIndex;
        public float AFacktor;        //Умножитель

        /// <summary>
        /// Holds a table index, not the factor itself; look the value up before scaling.
        /// </summary>
        public UInt16 KkkkFactorAddr; //0400h..0403h	четырехзначное hex-число -   индекс в Таблице 1. Этот параметр используется для перерасчёта размерности регистрируемых сигналов.
        public UInt16 BFacktor;       //Слагаемое
        /// <summary>
        /// Table index of the transformation ratio that converts the primary value to the device's
        /// secondary input value.
        /// </summary>
        public UInt16 KCFactorAddr;   //0404h..0407h	четырехзначное hex-число - Индекс в Таблице 1 Приложения 3 коэффициента трансформации, на который нужно умножить первичное значение регистрируемого сигнала, чтобы получить вторичное значение входной величины устройства

        public string skew;
        public string min;
        public string max;

        public string ID_Unicode;
        public string Unit_Unicode;
        public string IDSlope_Unicode;
    }

    public struct BinarChannel
    {
        public int Index;           //прямой порядок
        public string ID_ASCII;
        public string NormalState;
        public int ByteIndex;
        /// <summary>
        /// Bit position within the byte at ByteIndex where this channel's state is stored.
        /// </summary>
        public int BitIndex;

        public string ID_Unicode;
    }

}

/*
 * Defines serializable DSP parameter records (EQ band, gate/limiter, channel, auto-mixer). These
 * store table indexes rather than physical values, and the lookup tables here turn those indexes
 * into frequency, gain and Q. CUlitity and CFinal provide index clamping, default channel names,
 * and default index sets built against the same tables.
 */
using System;
using System.Linq;

namespace MatrixSystemEditor.common
{
    /// <summary> 一段 EQ 的参数 (均为表格索引) </summary>
    [Serializable]
    public class EQEdit
    {
        public byte eq_byPass;
        public byte eq_Filterindex;     //滤波器类型
        public int eq_gainindex;        //FFTConstaint.EqGain 的索引，36 为 0dB
        public byte eq_qfactorindex;    //StrValueTables.QVFactorTable 的索引
        public int eq_freqindex;        //FFTConstaint.FreqTable 的索引
    }

    /// <summary> 扩展门/压限器参数 (CHEdit.gateExpData 与 CHEdit.dynLimitData) </summary>
    [Serializable]
    public class LimitEdit
    {
        public byte limit_threshold;
        public int limit_attack;
        public int limit_release;
        public byte limit_ratio;
        public byte limit_gain;
        public byte limit_bypas;
    }

    /// <summary> 一个通道的 DSP 设置 </summary>
    [Serializable]
    public class CHEdit
    {
        public EQEdit[] m_eqEdit;
        public byte invert;             //相位
        public byte chGain;             //推子增益
        public byte delayPower;
        public int delayTime;
        public byte eqAll_bypas;
        public byte chMute;
        public byte sensitivityindex;
        public byte DC48VFlag;          //幻象电源
        public LimitEdit gateExpData = new LimitEdit();
        public LimitEdit dynLimitData = new LimitEdit();

        /// <summary>
        /// eqCount sets the number of bands. Every band is created up front, so m_eqEdit never
        /// holds null. Zero gives an empty array, and a negative count throws.
        /// </summary>
        public CHEdit(int eqCount)
        {
            m_eqEdit = new EQEdit[eqCount];
            for (int i = 0; i < eqCount; i++)
            {
                m_eqEdit[i] = new EQEdit();
            }
        }
    }

    /// <summary> 自动混音参数 </summary>
    [Serializable]
    public class CAutoMixerParam
    {
        public byte autoPower;
        public int autoAttack;
        public int autoRelease;
        public byte autoHavgTau;
    }

    /// <summary> 画 EQ 曲线用的一段参数 </summary>
    public class EQParam
    {
        public double Freq;
        public double Gain;
        public double QValue;
        public int TypeFilter;
        public byte ByPass;
    }

    /// <summary>
    /// The tables are built once when the type loads. FreqTable has 241 entries, from 20 Hz at
    /// index 0 to 20480 Hz at index 240, each rounded to 0.1 Hz. EqGain has 73 entries, from -18 at
    /// index 0 to +18 at index 72.
    /// </summary>
    public static class FFTConstaint
    {
        // 1/24 倍频程频率表：20Hz * 2^(i/24)，i = 0..240
        public static readonly double[] FreqTable = Enumerable.Range(0, 241).Select(i => Math.Round(20 * Math.Pow(2, i / 24.0), 1)).ToArray();
        // EQ 增益表：-18dB ~ +18dB，步长 0.5dB，索引 36 为 0dB
        public static readonly double[] EqGain = Enumerable.Range(0, 73).Select(i => (i - 36) * 0.5).ToArray();
        // 分频滤波器的类型号排在 PEQ 类型之后
        public const int XOVER_FILTER_BASE = 20;

        /// <summary>
        /// Values run 0..20 in declaration order, and getFilterWithType depends on that order.
        /// </summary>
        public enum XoverType
        {
            XOVER_OFF,
            BW_6, BW_12, BW_18, BW_24, BW_30, BW_36, BW_42, BW_48,      //Butterworth
            BS_6, BS_12, BS_18, BS_24, BS_30, BS_36, BS_42, BS_48,      //Bessel
            LR_12, LR_24, LR_36, LR_48,                                 //Linkwitz-Riley
        }

        public static int getFilterWithType(XoverType type)
        {
            // Example: BW_6 (1) gives 21, LR_48 (20) gives 40, and XOVER_OFF gives 0.
            return (type == XoverType.XOVER_OFF) ? 0 : XOVER_FILTER_BASE + (int)type;
        }
    }

    /// <summary>
    /// QVFactorTable has 69 entries. It starts at 0.2 at index 0, doubles every 12 steps, and
    /// reaches about 10.16 at index 68.
    /// </summary>
    public static class StrValueTables
    {
        // Q 值表：0.2 * 2^(i/12)，i = 0..68
        public static readonly double[] QVFactorTable = Enumerable.Range(0, 69).Select(i => Math.Round(0.2 * Math.Pow(2, i / 12.0), 2)).ToArray();
    }

    public static class CUlitity
    {
        // 频率索引限制在频率表内
        public static int limitFreq(int freqIndex)
        {
            // Example: -5 becomes 0, and 300 becomes 240, the last FreqTable index.
            return Math.Max(0, Math.Min(freqIndex, FFTConstaint.FreqTable.Length - 1));
        }

        // 0-7: MIC/LINE 1-8，8-11: BGM 1-4，12-23: CH 1-12
        public static string defaultChName(int ch)
        {
            // Example: ch 9 gives BGM 2 and ch 12 gives CH 1. Values of 24 and above keep counting
            // (ch 30 gives CH 19), and negative values fall into the MIC/LINE branch.
            if (ch < 8)
            {
                return "MIC/LINE " + (ch + 1);
            }
            if (ch < 12)
            {
                return "BGM " + (ch - 7);
            }
            return "CH " + (ch - 11);
        }

        // 网络通道 0-7 为输入，8-15 为输出
        public static string defaultNetChName(int ch)
        {
            // Example: ch 8 gives NET OUT 1; no upper bound is applied.
            return (ch < 8) ? "NET IN " + (ch + 1) : "NET OUT " + (ch - 7);
        }
    }

    /// <summary>
    /// The defaults are indexes into the tables above; the FBC notches start at index 63 and step
    /// by 7 up to 224. The release strings use the current culture's decimal separator.
    /// </summary>
    public static class CFinal
    {
        // 十段 EQ 的默认频率索引：PEQ 63Hz ~ 8kHz，8 段高通 20Hz，9 段低通 20kHz
        public static int[] inital_freq_ary = { 40, 63, 87, 111, 135, 159, 183, 207, 0, 239 };
        // 24 个 FBC 陷波器的默认频率索引
        public static int[] initial_fbcfreqAry = Enumerable.Range(0, 24).Select(i => 63 + i * 7).ToArray();
        // 闪避释放时间：0.1s ~ 3.2s
        public static string[] strDuck_Release = Enumerable.Range(1, 32).Select(i => (i / 10.0).ToString("0.0") + "s").ToArray();
    }
}

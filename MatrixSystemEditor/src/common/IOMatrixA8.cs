/*
 * Holds the full editable state of one 24-channel matrix mixer and converts it to and from byte
 * images. The constructor allocates every nested array and then calls resetData, which flattens
 * EQs, clears the matrix and writes default names. Each iRead_* method decodes one device frame.
 * The payload usually starts at byte 11, and a command code at bytes 9-10 often shifts the target
 * into channels 12-23. iRead_CurrentScene and getPackageOfCurrentScene read and write a 3790-byte
 * scene image at fixed offsets, and the paramOf* methods turn stored table indices into EQParam
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Controls;
using CommLibrary;
using System.Diagnostics;
using System.Xml.Serialization;
using MatrixSystemEditor.commom;
using CSFileIO;



namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public  class IOMatrixA8 : IOCommon
    {
        public const byte StandMCUVer = 3;
        public const int FBCParamLen = 6;
        /// <summary>
        /// Q values returned by paramOfFBCEQ: FBCQL when m_FbcParam[4] is 0, FBCQH otherwise.
        /// </summary>
        public const int FBCQH = 96;
        public const int FBCQL = 48;

        public const byte HByte = 0xF0;
        public const byte LByte = 0x0F;
        public const byte SHIFT = 4;

        public static string fileExeName = "Matrix";
        public static string fileFilter = "M-8080DPreset File|*.MCSP";

        /// <summary>
        /// Four password bytes that strLockPWD and isLockPwdRight treat as a string; scene images
        /// carry them at offsets 3641-3644 with lockFlag right after.
        /// </summary>
        public byte[] lock_pass = new byte[4];
        public byte lockFlag;
        /// <summary>
        /// Channels 0-11 carry gate, sensitivity and 48V data; 12-23 are stored without them.
        /// Frames select the second half by command code and add 12 to the 1-based channel byte.
        /// </summary>
        public CHEdit[] m_ChanelEdit = new CHEdit[24];
        /// <summary>
        /// 20-byte buffers per channel, although setNameOfChannel fills at most 12 bytes and
        /// nameOfChannel reads only 12.
        /// </summary>
        public byte[][] m_chanelName = new byte[24][];
        public byte[][] m_copy = new byte[2][];
        public byte[] m_DuckerBgm = new byte[24];
        /// <summary>
        /// Eight ducker parameter sets of six ints. Only slots 0, 1, 4 and 5 travel in frames and
        /// scene images, and slot 4 is carried as two bytes combined high*100+low.
        /// </summary>
        public int[][] m_duckerParameters = new int[8][];
        /// <summary>
        /// Takes the high nibble of the per-channel ducker byte that iRead_CurrentScene reads;
        /// m_DuckerBgm takes the low nibble.
        /// </summary>
        public byte[] m_DuckerSourch = new byte[24];        
        public byte[] m_FBCClearFlag = new byte[2];
        public EQEdit[] m_FbcEQData = new EQEdit[24];
        public byte[] m_FbcFilterStatus = new byte[24];
        /// <summary>
        /// Six FBC setting bytes. Scene images carry slots 2, 0, 1, 4 and 5 in that order,
        /// iRead_FBCSetting updates 0, 1, 4 and 5, and no reader or writer here touches slot 3.
        /// </summary>
        public byte[] m_FbcParam = new byte[FBCParamLen];
        public int[] m_Gpi = new int[2];
        public byte[] m_GpiInputChannel = new byte[2];
        public byte[] m_GpiInputGain = new byte[2];
        /// <summary>
        /// Two GPI entries, each with eight output gain bytes allocated in the constructor; every
        /// GPI read also copies each value into s_GpiOutputGain and s_GpiInputGain.
        /// </summary>
        public byte[][] m_GpiOutputGain = new byte[2][];
        public int[] m_GpiStatus = new int[2];
        /// <summary>
        /// 22 x 22 crosspoint level bytes. m_matrixAryOnOff has the same shape, but scene images
        /// carry only rows and columns 0-19 of it, packed as one 24-bit value per row.
        /// </summary>
        public byte[][] m_matrixAry = new byte[22][];
        public byte[][] m_matrixAryOnOff = new byte[22][];
        public byte[][] m_NetChanelName = new byte[16][];
        /// <summary>
        /// 25 preset name buffers of 20 bytes, where slot 0 is the current scene. The name uses the
        /// first 16 bytes, and bytes 17-19 hold the marker that determinePresetEmptyInPos tests.
        /// </summary>
        public byte[][] m_presetName = new byte[25][];
        public byte[] m_Relay = new byte[2];
        public byte[] s_GpiInputGain = new byte[2];
        public byte[][] s_GpiOutputGain = new byte[2][];
        /// <summary>
        /// Set from the last byte of an FBC status frame, and reset to 0 whenever a scene image is
        /// loaded.
        /// </summary>
        public byte m_fbcNextStep;

        // input chanel value 
        public byte[] sigMeterLedvalue = new byte[24];
        /// <summary>
        /// Only 12 entries, matching the channels that carry gate data.
        /// </summary>
        public byte[] igateExpMeterLedValue = new byte[12];
        /// <summary>
        /// Filled in two halves by iRead_sigMeters: entries 0-11 come before the gate meters and
        /// entries 12-23 after them.
        /// </summary>
        public byte[] compMeterLedvalue = new byte[24];
        public CAutoMixerParam autoMixerParam = new CAutoMixerParam();
        //  auto mixer chanel selector  
        public byte[] m_autoMixerCHSelect = new byte[24];

        public byte m_MCUVer;
        public bool IsVirtual;

        public byte m_pageZone;
        /// <summary>
        /// Eight raw bytes stored at scene offset 3609 and read back unchanged.
        /// </summary>
        public byte[] m_AesMixerData = new byte[8];

        /// <summary>
        /// ducker priority data for each ducker.
        /// </summary>
        public byte[][] duckerPriorityData = new byte[8][];

        #region construction for initial a single matrix device instance.
        /// <summary>
        /// Allocation must finish before resetData runs at the end. resetData writes through
        /// m_ChanelEdit, m_FbcEQData, the name arrays and the matrix rows, and would throw on any
        /// row still null. initDuckerParameter runs first so the eight ducker arrays exist before
        /// anything reads them.
        /// </summary>
        public IOMatrixA8()
        {
            AppID = 6;
            // initial ducker parameters
            initDuckerParameter();

            //init default lock pass  is  aaaa
            Array.Clear(lock_pass, 0, 4);
            for (int k = 0; k < 4; k++)
            {
                lock_pass[k] = (byte)'a';
            }
            if (m_autoMixerCHSelect == null)
            {
                m_autoMixerCHSelect = new byte[24];
            }
            if (autoMixerParam != null)
            {
                autoMixerParam = new CAutoMixerParam();
            }
            if (m_Relay == null)
            {
                m_Relay = new byte[2];
            }
            if (m_FbcParam == null)
            {
                m_FbcParam = new byte[FBCParamLen];
            }
            if (m_FbcFilterStatus == null)
            {
                m_FbcFilterStatus = new byte[24];
            }
            // Channel names get 20 bytes, network names 16 and preset names 20; the setters and
            // readers index these lengths directly.
            for (int k = 0; k < 24; k++)
            {
                m_chanelName[k] = new byte[20];
            }
            for (int k = 0; k < 16; k++)
            {
                m_NetChanelName[k] = new byte[16];
            }
            for (int k = 0; k < 25; k++)
            {
                m_presetName[k] = new byte[20];
            }
            if (m_FbcEQData == null)
            {
                m_FbcEQData = new EQEdit[24];
            }

            // Each FBC band needs its own EQEdit so that setFBC_EQFlat, called from resetData, can
            // fill it.
            for (int k = 0; k < 24; k++)
            {
                m_FbcEQData[k] = new EQEdit();
            }
            if (m_FBCClearFlag == null)
            {
                m_FBCClearFlag = new byte[2];
            }

            // Both matrix tables are 22 x 22; resetData clears them with these same lengths.
            for (int k = 0; k < 22; k++)
            {
                m_matrixAry[k] = new byte[22];
                m_matrixAryOnOff[k] = new byte[22];
            }
            for (int k = 0; k < 24; k++)
            {
                // Each channel gets ten EQ bands. Bands 0-7 use a 1-based filter index on the
                // wire, while bands 8-9 use the crossover filter mapping in the readers, the
                // writer and paramOfEQ.
                m_ChanelEdit[k] = new CHEdit(10);
            }
            if (m_DeviceName == null)
            {
                m_DeviceName = new byte[LEN_DEVN];
            }
            if (m_copy == null)
            {
                m_copy = new byte[2][];
            }
            for (int k = 0; k < 2; k++)
            {
                m_copy[k] = new byte[12];
            }
            // Loops over m_GpiOutputGain.Length (2) and also fills s_GpiOutputGain, which has the
            // same length.
            for(int k = 0 ;k < m_GpiOutputGain.Length;k++)
            {
                m_GpiOutputGain[k] = new byte[8];
                s_GpiOutputGain[k] = new byte[8];

            }

            // Runs last: resetData overwrites the EQs, dynamics timing, matrix, FBC bands and all
            // names with defaults, which needs every array above.
            initialMeterValues();
            resetData();
        }
        #endregion

        #region reset all eq bypass state to off
        /// <summary>
        /// reset all eq bypass state to off
        /// </summary>
        public void flatEQByManul()
        {
            // Only clears the per-band bypass bytes; frequency, gain, Q and filter type keep their
            // values, unlike setUser_EQFlat.
            for (int chindex = 0; chindex < 24; chindex++)
            {
                for (int eqindex = 0; eqindex < 10; eqindex++)
                {
                    m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass = 0;
                }
            }
        }
        #endregion

        #region to copy from other chanel object to self.
        /// <summary>
        /// to copy from other chanel object to self.
        /// </summary>
        /// <param name="src">the other chanel data object for copy to self</param>
        public void copy(IOMatrixA8 src)
        {
            if (src != null)
            {
                // Copies identity only: AppID, DevID, m_McuVer and the device name. Channel,
                // matrix and preset data are left as they are, and the m_MCUVer field declared in
                // this class is not touched.
                AppID = src.AppID;
                DevID = src.DevID;
                m_McuVer = src.m_McuVer;
                // Clears this name and then copies LEN_DEVN bytes, so src.m_DeviceName must hold
                // at least LEN_DEVN bytes.
                Array.Clear(m_DeviceName, 0, LEN_DEVN);
                Array.Copy(src.m_DeviceName, m_DeviceName, LEN_DEVN);
            }
        }
        #endregion

        #region return whether the perset is empty or not when called functions with parameters (preset_index)
        /// <summary>
        /// return whether the perset is empty or not when called functions with parameters (preset_index)
        /// </summary>
        /// <param name="pindex">the scene index of preset.if index is 0 mean  current scene.</param>
        /// <returns></returns>
        public bool determinePresetEmptyInPos(int pindex)
        {
            // A preset counts as used only when bytes 17, 18 and 19 hold 0xAA, 0x55 and 0xAA. Any
            // other content reports empty, including the zeroed tail that setPresetName and
            // initAllPresetName leave. pindex must be 0-24.
            bool res = true;
            if ((m_presetName[pindex][17] == 0xAA) && (m_presetName[pindex][18] == 0x55) && (m_presetName[pindex][19] == 0xAA))
            {
                res = false;
            }
            return res;
        }
        #endregion

        #region flat ducker parameters
        /// <summary>
        /// reset the ducker parameters to the default values
        /// </summary>
        public void flatDuckerParameter()
        {
            // Requires the arrays from initDuckerParameter. Each set becomes {60, 20, 9, 0, 16,
            // 0}, with slots 3 and 5 left at zero by the clear.
            for (int i = 0; i < 8; i++)
            {
                Array.Clear(m_duckerParameters[i], 0, 6);
                m_duckerParameters[i][0] = 60;
                m_duckerParameters[i][1] = 20;
                m_duckerParameters[i][2] = 9;
                m_duckerParameters[i][4] = 16;
            }
        }

        public void initDuckerParameter()
        {
            // Allocates fresh arrays and drops any earlier ducker values. Each priority row gets
            // 20 nibble slots, two per packed byte.
            for (byte i = 0; i < 8; i++)
            {
                m_duckerParameters[i]= new int[6];
            }
            for(int i = 0 ;i < 8;i++)
            {
                duckerPriorityData[i] = new byte[20];
            }
        }
        #endregion

        #region initial the meter value arrays
        /// <summary>
        /// initial the meter value arrays
        /// </summary>
        public void initialMeterValues()
        {
            // Only allocates arrays that are null and never clears existing meter values;
            // resetSigMeter does that for sigMeterLedvalue.
            if (sigMeterLedvalue == null)
            {
                sigMeterLedvalue = new byte[24];
            }
            if (igateExpMeterLedValue == null)
            {
                igateExpMeterLedValue = new byte[12];
            }
            if (compMeterLedvalue == null)
            {
                compMeterLedvalue = new byte[24];
            }
        }
        #endregion

        #region update auto mixer priority data when receive the UDP access right package data  
        /// <summary>
        /// update auto mixer priority data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when  write.</param>
        public void iRead_AutoMixerSelect(List<byte> data)
        {
            // Each of twelve bytes from offset 11 carries two channels: the low nibble goes to the
            // even channel and the high nibble to the odd one. For example, 0x21 gives channel 0 =
            // 1 and channel 1 = 2, the opposite nibble order from the ducker priority bytes.
            int hindex = 0x0b;
            byte val = 0;
            for (int i = 0; i < 12; i++)
            {
                val = data[hindex++];
                m_autoMixerCHSelect[2 * i] = (byte)(val & 0x0f);
                m_autoMixerCHSelect[2 * i + 1] = (byte)((val & 0xf0) >> 4);
            }
        }
        #endregion

        #region update auto mixer setting data when receive the UDP access right package data 
        /// <summary>
        /// update auto mixer setting data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green deivce when write.</param>
        public void iRead_AutoMixerSetting(List<byte> data)
        {
            int hindex = 0x0b;
            // Power comes first in this frame, while the scene image puts power last. Times are
            // two bytes combined high*100+low, so 3 and 25 give 325.
            autoMixerParam.autoPower = data[hindex++];
            autoMixerParam.autoAttack = data[hindex++] * 100 + data[hindex++];
            autoMixerParam.autoRelease = data[hindex++] * 100 + data[hindex++];
            autoMixerParam.autoHavgTau = data[hindex++];
        }
        #endregion

        #region update compressor setting data when receive the UDP access right package data 
        /// <summary>
        /// update compressor setting data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green deivce when write.</param>
        public void iRead_Compressor(List<byte> data)
        {
            // Bytes 9-10 are the command code and byte 11 is a 1-based channel. Command 0x48
            // shifts the channel into 12-23, so channel byte 1 with 0x48 edits channel 12; any
            // other code edits channels 0-11. A channel byte of 0 gives index -1 and throws.
            int infoIndex = 9;
            int cmdidex = data[infoIndex++] * 256 + data[infoIndex++];
            int chindex = data[infoIndex++] - 1;
            if (cmdidex == 0x48)
                chindex += 12;
            // Threshold is capped at 50 and ratio at 24. Attack and release are combined
            // high*100+low, cast to byte and then capped at 24, so 0 and 8 give 8, and 0 and 40
            // give 24.
            byte threshold = m_ChanelEdit[chindex].dynLimitData.limit_threshold = Math.Min((byte)50, data[infoIndex++]);
            
            Debug.WriteLine("sing compressor receive  chindex -------------------   {0}  threshold  {1}", chindex, threshold);
            m_ChanelEdit[chindex].dynLimitData.limit_attack = Math.Min((byte)(data[infoIndex++] * 100 + data[infoIndex++]), (byte)24);
            m_ChanelEdit[chindex].dynLimitData.limit_release = Math.Min((byte)(data[infoIndex++] * 100 + data[infoIndex++]), (byte)24);
            m_ChanelEdit[chindex].dynLimitData.limit_ratio = Math.Min((byte)24, data[infoIndex++]);
            m_ChanelEdit[chindex].dynLimitData.limit_gain = data[infoIndex++];
            m_ChanelEdit[chindex].dynLimitData.limit_bypas = data[infoIndex++];
        }
        #endregion

        #region to copy from current scene of the PC app to the local emulated device 
        /// <summary>
        /// to copy from current scene of the PC app to the local emulated device 
        /// </summary>
        /// <param name="data">the package data that get from PC app</param>
        public void iRead_Copy(List<byte> data)
        {

        }
        #endregion

        #region read the configiration data from local file
        /// <summary>
        /// read the configiration data from local file
        /// </summary>
        /// <param name="data">the read configiration data from a file</param>
        /// <param name="isload"></param>
        /// <param name="IsCheckData"></param>
        /// <returns></returns>
        public bool iRead_CurrentScene(byte[] data, bool isload, bool IsCheckData = false)
        {
            // isload true means data is a bare scene image that starts with the preset name; false
            // means a device frame whose image starts 11 bytes later. The method returns whether
            // the XOR of getPackageOfCurrentScene is the same before and after parsing. With
            // IsCheckData false both sides stay 0, so it always returns true.
            int dataCheckRev = 0;
            // Only a device's frame has the device ID at bytes 7 and 8; a file starts with the
            // preset name.
            if (!isload)
            {
                // The big-endian device ID from bytes 7-8 is stored on the shared
                // CMatrixData.matrixData.m_A8Cover object, not on this instance.
                int devID = data[7] * 256 + data[8];
                CMatrixData.matrixData.m_A8Cover.DevID = devID;
            }
            if (IsCheckData)
            {
                // Captures the checksum of the state as it was before any field is overwritten.
                byte[] Temp = getPackageOfCurrentScene();
                dataCheckRev = 0;
                for (int i = 0; i < Temp.Length; i++)
                {
                    dataCheckRev ^= Temp[i];
                }
            }
            // Every later offset is written as a frame offset minus cIndex. For a file, cIndex is
            // 11, so 31 - 11 = 20 is where getPackageOfCurrentScene put channel 0. For a frame,
            // cIndex is 0 and channel 0 starts at 31.
            int hIndex = 11;
            int cIndex = 11;
            if (isload)
            {
                hIndex = 0;
                cIndex = 11;
            }
            else
            {
                hIndex = 11;
                cIndex = 0;
            }

            {
                for (int i = 0; i < 20; i++)
                {
                    m_presetName[0][i] = data[hIndex++];
                }
            }

            // Each input channel takes 104 bytes: invert and gain 2, gate 7, delay 3, EQ-all
            // bypass 1, ten bands of 6, dynamics 8, mute/sensitivity/48V 3, and a 20-byte name.
            // Twelve channels end at 20 + 1248 = 1268 in the image.
            hIndex = 31 - cIndex;
            byte val;
            int svalue;
            int index = 0;
            for (index = 0; index < 12; index++)
            {
                Debug.WriteLine("receve current sence input channel : {0}  ", index);
                m_ChanelEdit[index].invert = data[hIndex++];
                m_ChanelEdit[index].chGain = data[hIndex++];

                // The gate threshold is capped at 100, while the dynamics threshold below is
                // capped at 50.
                m_ChanelEdit[index].gateExpData.limit_threshold = Math.Min((byte)100, data[hIndex++]);
                m_ChanelEdit[index].gateExpData.limit_attack = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].gateExpData.limit_release = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].gateExpData.limit_ratio = Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].gateExpData.limit_bypas = data[hIndex++];

                m_ChanelEdit[index].delayPower = data[hIndex++];
                // Delay time is big-endian, high*256+low, so 1 and 44 give 300; the other two-byte
                // times here use high*100+low.
                m_ChanelEdit[index].delayTime = data[hIndex++] * 256 + data[hIndex++];
                m_ChanelEdit[index].eqAll_bypas = data[hIndex++];

                // Bands 8 and 9 come first on the wire. Their stored filter index is the wire
                // value minus 3 when that value is 4 or more, so wire 5 becomes 2, while values
                // 0-3 are kept. getPackageOfCurrentScene adds 3 back for indices 1-20.
                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    val = data[hIndex++];
                    if (val >= 4)
                        val -= 3;

                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];
                    // The frequency index is high*100+low, so 12 and 34 give 1234, and it passes
                    // through CUlitity.limitFreq before being stored.
                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                // Bands 0-7 follow with a 1-based filter value: a nonzero value is decremented, so
                // wire 3 stores 2, and 0 stays 0.
                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = data[hIndex++];
                    if (val > 0)
                        val -= 1;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];

                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                m_ChanelEdit[index].dynLimitData.limit_threshold = Math.Min(data[hIndex++], (byte)50);
                m_ChanelEdit[index].dynLimitData.limit_attack = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].dynLimitData.limit_release = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].dynLimitData.limit_ratio = Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_gain = data[hIndex++];
                m_ChanelEdit[index].dynLimitData.limit_bypas = data[hIndex++];
                m_ChanelEdit[index].chMute = data[hIndex++];
                m_ChanelEdit[index].sensitivityindex = data[hIndex++];
                m_ChanelEdit[index].DC48VFlag = data[hIndex++];
                for (int i = 0; i < 20; i++)
                {
                    m_chanelName[index][i] = data[hIndex++];
                }
            }

            // Output channels start at image offset 1460 (frame offset 1471) and take 95 bytes
            // each, with no gate, sensitivity or 48V bytes. They end at 1460 + 12 * 95 = 2600, and
            // the matrix starts at a fixed 2900.
            hIndex = 1471 - cIndex;
            index = 12;
            for (; index < 24; index++)
            {
                m_ChanelEdit[index].invert = data[hIndex++];
                m_ChanelEdit[index].chGain = data[hIndex++];
                
                m_ChanelEdit[index].delayPower = data[hIndex++];
                m_ChanelEdit[index].delayTime = data[hIndex++] * 256 + data[hIndex++];
                m_ChanelEdit[index].eqAll_bypas = data[hIndex++];

                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    val = data[hIndex++];
                    if (val >= 4)
                        val -= 3;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];
                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = data[hIndex++];
                    if (val > 0)
                        val -= 1;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];

                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                    Debug.WriteLine(hIndex - 1 + " eq " + eqindex + " bypass " + m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass);
                }
                val = m_ChanelEdit[index].dynLimitData.limit_threshold = 
                    Math.Min((byte)50, data[hIndex++]);
                Debug.WriteLine("receve current sence output channel : {0}  compressor threshold value {1}",index,val);
                // Unlike the input block, attack and release here are capped as ints without a
                // byte cast: 0 and 30 give 30, which is stored as 24.
                m_ChanelEdit[index].dynLimitData.limit_attack = 
                    Math.Min(24, data[hIndex++] * 100 + data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_release = 
                    Math.Min(24, data[hIndex++] * 100 + data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_ratio = 
                    Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_gain = data[hIndex++];
                m_ChanelEdit[index].dynLimitData.limit_bypas = data[hIndex++];
                m_ChanelEdit[index].chMute = data[hIndex++];

                for (int i = 0; i < 20; i++)
                {
                    m_chanelName[index][i] = data[hIndex++];
                }
            }

            // Matrix levels take 484 bytes, row by row, from image offset 2900, followed by 20
            // rows of on/off bits.
            hIndex = 2911 - cIndex;
            for (int rindex = 0; rindex < 22; rindex++)
            {
                for (int cindex = 0; cindex < 22; cindex++)
                {
                    m_matrixAry[rindex][cindex] = data[hIndex++];
                }
            }
            // Each on/off row is three big-endian bytes forming one 24-bit value, and bit c sets
            // column c for c < 20. So 0x00, 0x00, 0x05 switches on columns 0 and 2, and rows and
            // columns 20-21 are not in the image.
            for (int rindex = 0; rindex < 20; rindex++)
            {
                int Value = 0;
                for (int cindex = 2; cindex >= 0; cindex--)
                {
                    Value += (data[hIndex++] << (8 * cindex));
                }
                for (int cindex = 0; cindex < 20; cindex++)
                {
                    m_matrixAryOnOff[rindex][cindex] = (byte)(((Value) & (1 << cindex)) >> cindex);
                }
            }
            byte data1;
            // One byte per channel from image offset 3412: the high nibble goes to m_DuckerSourch
            // and the low nibble to m_DuckerBgm.
            hIndex = 3423 - cIndex;
            for (int chindex = 0; chindex < 24; chindex++)
            {
                data1 = data[hIndex++];
                m_DuckerSourch[chindex] = (byte)((data1 & 0xf0) >> 4);//chanel for insert the bgm chanel .
                m_DuckerBgm[chindex] = (byte)(data1 & 0x0f);       // chanel type SM MUSIC band FX bgm 
            }

            // The FBC block starts at image offset 3444. It holds settings in the order 2, 0, 1,
            // 4, 5, then 24 status bytes, 24 big-endian frequencies and 24 big-endian gains. That
            // is 125 bytes in all, ending at 3569 where the auto mixer starts.
            hIndex = 3455 - cIndex;
            m_FbcParam[2] = data[hIndex++];
            m_FbcParam[0] = data[hIndex++];
            m_FbcParam[1] = data[hIndex++];
            m_FbcParam[4] = data[hIndex++];
            m_FbcParam[5] = data[hIndex++];
            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_FbcFilterStatus[chindex] = data[hIndex++];
            }
            // Loading a scene resets the FBC step counter that iRead_FBCStatus otherwise sets.
            m_fbcNextStep = 0;
            for (int chindex = 0; chindex < 24; chindex++)
            {
                int freq = (m_FbcEQData[chindex].eq_freqindex = data[hIndex++] * 256 + data[hIndex++]);
                Debug.WriteLine("fbc freq {0}  with index : {1}", freq, chindex);
            }
            Debug.WriteLine("'Length : " + data.Length);
            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_FbcEQData[chindex].eq_gainindex = data[hIndex++] * 256 + data[hIndex++];
            }
            // The auto mixer block holds attack and release as high*100+low, then autoHavgTau and
            // power. Then come 24 selector bytes, one per channel and not nibble-packed as in
            // iRead_AutoMixerSelect.
            hIndex = (3580 - cIndex);
            autoMixerParam.autoAttack = data[hIndex++] * 100 + data[hIndex++];
            autoMixerParam.autoRelease = data[hIndex++] * 100 + data[hIndex++];
            autoMixerParam.autoHavgTau = data[hIndex++];
            autoMixerParam.autoPower = data[hIndex++];

            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_autoMixerCHSelect[chindex] = data[hIndex++];
            }

            // Relays sit at 3599, the page zone at 3601, eight AES mixer bytes at 3609 and the
            // device name at 3617. Each block has a fixed offset, so the gaps between them are
            // skipped.
            hIndex = (3610 - cIndex);
            for (int i = 0; i < 2; i++)
            {
                m_Relay[i] = data[hIndex++];
            }

            hIndex = 3612 - cIndex;
            m_pageZone = data[hIndex++];


            hIndex = 3620 - cIndex;

            for (int i = 0; i < 8; i++)
            {
                m_AesMixerData[i] = data[hIndex++];
            }

            hIndex = (3628 - cIndex);
            for (int i = 0; i < LEN_DEVN; i++)
            {
                m_DeviceName[i] = data[hIndex++];
            }

            // The MCU version sits at image offset 3637. The next three bytes are skipped: the
            // writer puts m_FbcParam[2] in the first, but this reader takes slot 2 only from the
            // FBC block. The lock password follows at 3641-3644 and lockFlag at 3645.
            hIndex = 3648 - cIndex;
            m_MCUVer = data[hIndex++];

            hIndex++;
            hIndex++;
            hIndex++;

            for (int i = 0; i < 4; i++ )
            {
                lock_pass[i] = data[hIndex++];
            }

            lockFlag = data[hIndex++];

            // Ducker priority is 8 duckers x 10 bytes from 3646. Each byte splits into the high
            // nibble (even slot) and the low nibble (odd slot), since byte - (byte>>4)*16 equals
            // the low nibble; 0x3A gives 3 and 10.
            hIndex = 3657 - cIndex;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    duckerPriorityData[i][2 * j] = (byte)(data[hIndex] >> 4);
                    duckerPriorityData[i][2 * j + 1] = (byte)((data[hIndex] - (data[hIndex] >> 4) * 0x10));
                    hIndex++;
                }
            }
            // Ducker sets are recreated from 5 bytes each: slots 0 and 1, slot 4 as high*100+low,
            // and slot 5. Slots 2 and 3 end up 0 whatever they held before.
            for (int j = 0; j < 8; j++)
            {
                m_duckerParameters[j] = new int[6];
                m_duckerParameters[j][0] = data[hIndex++];
                m_duckerParameters[j][1] = data[hIndex++];
                m_duckerParameters[j][4] = data[hIndex++] * 100 + data[hIndex++];
                m_duckerParameters[j][5] = data[hIndex++];
            }

            // GPIO 
            for (int i = 0; i < 2; i++)
            {
                // Each GPIO entry starts with one byte holding m_Gpi in the low nibble and
                // m_GpiStatus in the high nibble. Then come the input channel, the input gain and
                // eight output gains, with the s_ copies refreshed to match. The two entries end
                // at image offset 3788 of the 3790-byte buffer.
                m_Gpi[i] = (data[hIndex]&0x0f);
                m_GpiStatus[i] = (data[hIndex++]>>4);
                m_GpiInputChannel[i] = data[hIndex++];
                m_GpiInputGain[i] = data[hIndex++];
                s_GpiInputGain[i] = m_GpiInputGain[i];
                for(int k =0 ;k < m_GpiOutputGain[i].Length;k++)
                {
                    m_GpiOutputGain[i][k] = data[hIndex++];
                    s_GpiOutputGain[i][k] = m_GpiOutputGain[i][k];
                }                
            }

            IPProces.printAryByte("iread " ,data);

            int dataCheckCreate = 0;
            if (IsCheckData)
            {
                // Recomputes the XOR after parsing; it matches the earlier value when the loaded
                // bytes serialize to the same checksum as the state they replaced.
                byte[] Temp = getPackageOfCurrentScene();
                dataCheckCreate = 0;
                for (int i = 0; i < Temp.Length; i++)
                {
                    dataCheckCreate ^= Temp[i];
                }
            }
            return dataCheckCreate == dataCheckRev;
        }

        /// <summary>
        /// Reads a differently padded file layout. The preset name starts at 12, and each channel
        /// block from 32 is followed by padding so that every channel takes 120 bytes; the later
        /// blocks are contiguous, with no fixed offsets. isload is not consulted and DevID is not
        /// set, and the return value uses the same XOR comparison as iRead_CurrentScene.
        /// </summary>
        public bool iRead_CurrentScene_FromLocalFile(byte[] data, bool isload, bool IsCheckData = false)
        {
            int dataCheckRev = 0;
            if (IsCheckData)
            {
                byte[] Temp = getPackageOfCurrentScene();
                dataCheckRev = 0;
                for (int i = 0; i < Temp.Length; i++)
                {
                    dataCheckRev ^= Temp[i];
                }
            }

            int hIndex = 12;
            int cIndex = 0;

                for (int i = 0; i < 20; i++)
                {
                    m_presetName[0][i] = data[hIndex++];
                }

            hIndex = 32 - cIndex;
            byte val;
            int svalue;
            int index = 0;
            for (index = 0; index < 12; index++)
            {
                Debug.WriteLine("receve current sence input channel : {0}  ", index);
                m_ChanelEdit[index].invert = data[hIndex++];
                m_ChanelEdit[index].chGain = data[hIndex++];

                m_ChanelEdit[index].gateExpData.limit_threshold = Math.Min((byte)100, data[hIndex++]);
                m_ChanelEdit[index].gateExpData.limit_attack = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].gateExpData.limit_release = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].gateExpData.limit_ratio = Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].gateExpData.limit_bypas = data[hIndex++];

                m_ChanelEdit[index].delayPower = data[hIndex++];
                m_ChanelEdit[index].delayTime = data[hIndex++] * 256 + data[hIndex++];
                m_ChanelEdit[index].eqAll_bypas = data[hIndex++];

                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    val = data[hIndex++];
                    if (val >= 4)
                        val -= 3;

                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];
                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = data[hIndex++];
                    if (val > 0)
                        val -= 1;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];

                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                m_ChanelEdit[index].dynLimitData.limit_threshold = Math.Min(data[hIndex++], (byte)50);
                m_ChanelEdit[index].dynLimitData.limit_attack = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].dynLimitData.limit_release = Math.Min((byte)(data[hIndex++] * 100 + data[hIndex++]), (byte)24);
                m_ChanelEdit[index].dynLimitData.limit_ratio = Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_gain = data[hIndex++];
                m_ChanelEdit[index].dynLimitData.limit_bypas = data[hIndex++];
                m_ChanelEdit[index].chMute = data[hIndex++];
                m_ChanelEdit[index].sensitivityindex = data[hIndex++];
                m_ChanelEdit[index].DC48VFlag = data[hIndex++];
                for (int i = 0; i < 20; i++)
                {
                    m_chanelName[index][i] = data[hIndex++];
                }

                // 104 data bytes plus these 16 give 120 bytes per input channel.
                hIndex += 16;     // 16 byte alignment to 4 byte 
            }

            index = 12;
            for (; index < 24; index++)
            {
                m_ChanelEdit[index].invert = data[hIndex++];
                m_ChanelEdit[index].chGain = data[hIndex++];

                m_ChanelEdit[index].delayPower = data[hIndex++];
                m_ChanelEdit[index].delayTime = data[hIndex++] * 256 + data[hIndex++];
                m_ChanelEdit[index].eqAll_bypas = data[hIndex++];

                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    val = data[hIndex++];
                    if (val >= 4)
                        val -= 3;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];
                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                }

                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = data[hIndex++];
                    if (val > 0)
                        val -= 1;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_Filterindex = val;
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_gainindex = data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_qfactorindex = data[hIndex++];

                    svalue = data[hIndex++] * 100 + data[hIndex++];
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_freqindex = CUlitity.limitFreq(svalue);
                    m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass = data[hIndex++];
                    Debug.WriteLine(hIndex - 1 + " eq " + eqindex + " bypass " + m_ChanelEdit[index].m_eqEdit[eqindex].eq_byPass);
                }

                val = m_ChanelEdit[index].dynLimitData.limit_threshold = 
                    Math.Min((byte)50, data[hIndex++]);
                Debug.WriteLine("receve current sence output channel : {0}  compressor threshold value {1}", index, val);
                m_ChanelEdit[index].dynLimitData.limit_attack = 
                    Math.Min(24, data[hIndex++] * 100 + data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_release = 
                    Math.Min(24, data[hIndex++] * 100 + data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_ratio = 
                    Math.Min((byte)24, data[hIndex++]);
                m_ChanelEdit[index].dynLimitData.limit_gain = data[hIndex++];
                m_ChanelEdit[index].dynLimitData.limit_bypas = data[hIndex++];
                m_ChanelEdit[index].chMute = data[hIndex++];
                for (int i = 0; i < 20; i++)
                {
                    m_chanelName[index][i] = data[hIndex++];
                }

                // Output channels carry 95 data bytes plus these 25, also 120 bytes per channel.
                hIndex += 25;     // new compressor data alignment .
            }

            for (int rindex = 0; rindex < 22; rindex++)
            {
                for (int cindex = 0; cindex < 22; cindex++)
                {
                    m_matrixAry[rindex][cindex] = data[hIndex++];
                }
            }
            for (int rindex = 0; rindex < 20; rindex++)
            {
                int Value = 0;

                for (int cindex = 2; cindex >= 0; cindex--)
                {
                    Value += (data[hIndex++] << (8 * cindex));
                }
                for (int cindex = 0; cindex < 20; cindex++)
                {
                    m_matrixAryOnOff[rindex][cindex] = (byte)(((Value) & (1 << cindex)) >> cindex);
                }
            }
            
            // This layout holds only FBC settings 0, 4 and 5, so slots 1 and 2 keep their previous
            // values.
            m_FbcParam[0] = data[hIndex++];
            m_FbcParam[4] = data[hIndex++];
            m_FbcParam[5] = data[hIndex++];
            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_FbcFilterStatus[chindex] = data[hIndex++];
            }
            m_fbcNextStep = 0;
            for (int chindex = 0; chindex < 24; chindex++)
            {
                int freq = (m_FbcEQData[chindex].eq_freqindex = data[hIndex++] * 256 + data[hIndex++]);
                Debug.WriteLine("fbc freq {0}  with index : {1}", freq, chindex);
            }
            Debug.WriteLine("'Length : " + data.Length);
            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_FbcEQData[chindex].eq_gainindex = data[hIndex++] * 256 + data[hIndex++];
            }
            autoMixerParam.autoAttack = data[hIndex++] * 100 + data[hIndex++];
            autoMixerParam.autoRelease = data[hIndex++] * 100 + data[hIndex++];
            autoMixerParam.autoHavgTau = data[hIndex++];
            autoMixerParam.autoPower = data[hIndex++];

            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_autoMixerCHSelect[chindex] = data[hIndex++];
            }

            // Relays follow directly; the page zone, AES mixer data, MCU version and lock bytes
            // are not read from this layout.
            for (int i = 0; i < 2; i++)
            {
                m_Relay[i] = data[hIndex++];
            }

            // GPIO 
            for (int i = 0; i < 2; i++)
            {
                m_Gpi[i] = (data[hIndex] & 0x0f);
                m_GpiStatus[i] = (data[hIndex++] >> 4);
                m_GpiInputChannel[i] = data[hIndex++];
                m_GpiInputGain[i] = data[hIndex++];
                s_GpiInputGain[i] = m_GpiInputGain[i];
                for (int k = 0; k < m_GpiOutputGain[i].Length; k++)
                {
                    m_GpiOutputGain[i][k] = data[hIndex++];
                    s_GpiOutputGain[i][k] = m_GpiOutputGain[i][k];
                }
            }

            // Skips a 256-byte block between the GPIO data and the ducker data.
            hIndex += 256;

                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        duckerPriorityData[i][2 * j] = (byte)(data[hIndex] >> 4);
                        duckerPriorityData[i][2 * j + 1] = (byte)((data[hIndex] - (data[hIndex] >> 4) * 0x10));
                        hIndex++;
                    }
                }
                for (int j = 0; j < 8; j++)
                {
                    m_duckerParameters[j] = new int[6];
                    m_duckerParameters[j][0] = data[hIndex++];
                    m_duckerParameters[j][1] = data[hIndex++];
                    // Slot 4 is a single byte here, unlike the high*100+low pair in the scene
                    // image and in frames.
                    m_duckerParameters[j][4] = data[hIndex++];
                    m_duckerParameters[j][5] = data[hIndex++];
                }

                // Eleven bytes separate the ducker parameters from the 16-byte device name.
                hIndex += 11; // alignment to 4 byte 

                for (int i = 0; i < LEN_DEVN; i++)
                {
                    m_DeviceName[i] = data[hIndex++];
                }

            IPProces.printAryByte("iread ", data);

            int dataCheckCreate = 0;
            if (IsCheckData)
            {
                byte[] Temp = getPackageOfCurrentScene();
                dataCheckCreate = 0;
                for (int i = 0; i < Temp.Length; i++)
                {
                    dataCheckCreate ^= Temp[i];
                }
            }
            return dataCheckCreate == dataCheckRev;
        }
        #endregion

        #region update the DC 48V IN data when receive the UDP access right package data 
        /// <summary>
        /// update the DC 48V IN data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write .</param>
        public void iRead_DC48VFlag(List<byte> data)
        {
            // Only command 0x0056 is accepted. Twelve bytes from offset 11 then set the 48V flags
            // of channels 0-11; any other code leaves the flags unchanged.
            int cmdindex = data[9] * 256 + data[10];
            if (cmdindex == 0x0056)
            {
                for (int i = 0; i < 12; i++)
                {
                    m_ChanelEdit[i].DC48VFlag = data[11 + i];
                }
            }
        }
        #endregion

        #region to update the delay data when receive the UDP access right package data 
        /// <summary>
        /// to update the delay data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write</param>
        public void iRead_Delay(List<byte> data)
        {
            // Command 0x4a targets channels 12-23. The payload is a 1-based channel, a power byte
            // and a big-endian time, so 0x01 0x2C gives 300.
            int hIndex = 9;
            int cmdindex = data[hIndex++] * 256 + data[hIndex++];

            int chIndex = data[hIndex++] - 1;
            if (cmdindex == 0x4a)
            {
                chIndex += 12;
            }
            m_ChanelEdit[chIndex].delayPower = data[hIndex++];
            m_ChanelEdit[chIndex].delayTime = data[hIndex++] * 256 + data[hIndex++];
        }
        #endregion

        #region to receive package from other GDS device about device

        public void iRead_DeviceName(List<byte> data)
        {
            // Sixteen bytes from offset 11 overwrite the device name, so m_DeviceName must hold at
            // least 16 bytes.
            int hindex = 11;
            for (int j = 0; j < 16; j++)
            {
                m_DeviceName[j] = data[hindex++];
            }
        }

        #endregion

        #region update the ducker gain data when receive the UDP access right package data 
        /// <summary>
        /// update the ducker gain data when receive the UDP access right package data
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_DuckerGainInsert(List<byte> data)
        {
            // Writes the raw bytes into m_DuckerBgm only. Unlike the scene reader, there is no
            // nibble split, and m_DuckerSourch is left unchanged.
            int hindex = 11;
            for (int chindex = 0; chindex < 24; chindex++)
            {
                m_DuckerBgm[chindex] = data[hindex++];
            }
        }
        #endregion

        #region update  ducker parameters when receive the UDP access right package data 
        /// <summary>
        /// update  ducker parameters when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_DuckerParameter(List<byte> data)
        {
            int hindex = 11;
            // Byte 11 selects the ducker, and an index of 8 or more returns without changes. The
            // set is recreated, so slots 2 and 3 become 0.
            int index = data[hindex++];
            if (index >= m_duckerParameters.Length)
            {
                return;
            }
            m_duckerParameters[index] = new int[6];
            m_duckerParameters[index][0] = data[hindex++];//threshhold value 
            m_duckerParameters[index][1] = data[hindex++];//over time value .
            
            m_duckerParameters[index][4] = data[hindex++] * 100 + data[hindex++];
            m_duckerParameters[index][5] = data[hindex++];
        }
        #endregion

        #region update duker priority when receive the UDP access right package data 
        /// <summary>
        /// update duker priority when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_DuckerPriority(List<byte> data)
        {
            try
            {
                // Uses the same nibble unpacking as the scene reader for one ducker's ten bytes.
                // An out-of-range index returns early. A short frame throws inside the try and is
                // only logged, possibly after part of the row has already been written.
                int hindex = 11;
                int index = data[hindex++];
                if (index >= duckerPriorityData.Length)
                {
                    return;
                }
                for (byte j = 0; j < 10; j++)//j:the number in the aray
                {
                    duckerPriorityData[index][2 * j] = (byte)(data[hindex] >> 4);
                    duckerPriorityData[index][2 * j + 1] = (byte)((data[hindex] - (data[hindex] >> 4) * 0x10));
                    hindex++;
                }
                IPProces.printAryByte(" Receive " , duckerPriorityData[index]);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }
        #endregion

        #region update eq data when receive the UDP access right package data 
        /// <summary>
        /// update eq data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_EQ(List<byte> data)
        {
            // Command 0x46 targets channels 12-23. The band byte is 1-based in wire order: wire
            // bands 1-2 are stored bands 8-9 and wire bands 3-10 are stored bands 0-7. So wire
            // band 3 gives eqindex 2 and realeqindex 0, and wire band 1 gives realeqindex 8.
            int hindex = 9;
            int cmdindex = data[hindex++] * 256 + data[hindex++];
            int chindex = data[hindex++] - 1;
            int eqindex = data[hindex++] - 1;
            if (cmdindex == 0x46)
            {
                chindex = chindex + 12;
            }
            int realeqindex = (eqindex >= 2 && eqindex < 10) ? (eqindex - 2) : (eqindex + 8);
            byte val = data[hindex++];
            // Filter decoding matches the scene reader: bands 0-7 subtract 1, and bands 8-9
            // subtract 3 only for wire values 4-23, keeping any other value.
            if (eqindex >= 2 && eqindex < 10)
            {
                m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_Filterindex = (byte)(val - 1);
                
            }
            else if(eqindex >= 0 && eqindex < 2)
            {
                if (val >= 4 && val < 24)
                {
                    m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_Filterindex = (byte)(val - 3);
                    
                }
                else
                {
                    m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_Filterindex = val;
                    
                }
            }
            // Fields here come in the order frequency, Q, gain, bypass, then the channel-wide EQ
            // bypass, unlike the scene image's order of filter, gain, Q, frequency, bypass.
            int svalue = data[hindex++] * 100 + data[hindex++];
            m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_freqindex = CUlitity.limitFreq(svalue);
            m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_qfactorindex = data[hindex++];
            m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_gainindex = data[hindex++];
            m_ChanelEdit[chindex].m_eqEdit[realeqindex].eq_byPass = data[hindex++];

            m_ChanelEdit[chindex].eqAll_bypas = data[hindex++];
            Debug.WriteLine("receive all eq bypass is  {0}.....chindex is {1} ", m_ChanelEdit[chindex].eqAll_bypas, chindex);
        }
        #endregion

        #region initial the eq data by flat mode
        /// <summary>
        /// initial the eq data by flat mode
        /// </summary>
        /// <param name="data">the package data that received from the PC app ;</param>
        public void iRead_EQFlat(List<byte> data)
        {
            int hindex = 9;
            int cmdindex = data[hindex++] * 256 + data[hindex++];
            int chindex = data[hindex++] - 1;
            if (cmdindex == 0x54)
            {
                chindex = chindex + 12;
            }
        }
        #endregion

        #region update the fader gain data when receive the UDP access right package data 
        /// <summary>
        /// update the fader gain data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_FaderGain(List<byte> data)
        {
            // Command 0x7c sends gains for channels 12-23, and any other code updates 0-11. Twelve
            // bytes from offset 11, one per channel, go through setChGain.
            int hindex = 9;
            int cmdindex = data[hindex++] * 256 + data[hindex++];
            int begIndex = 0;
            int endIndex = 12;
            if (cmdindex == 0x7c)
            {
                begIndex = 12;
                endIndex = 24;
            }
            for (int chindex = begIndex; chindex < endIndex; chindex++)
            {
                setChGain(chindex, data[hindex++]);
            }
            string temp = BitConverter.ToString(data.ToArray());
            Debug.WriteLine("receive fader gain: " + temp);
           
        }
        #endregion

        #region update the fbc setting when receive the UDP access right package data 
        /// <summary>
        /// update the fbc setting when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_FBCSetting(List<byte> data)
        {
            // Four bytes from offset 11 fill m_FbcParam slots 0, 1, 4 and 5; slots 2 and 3 keep
            // their values.
            int hindex = 11;
            int i = 0;
            for (i = 0; i < 2; i++)
            {
                m_FbcParam[i] = data[hindex++];
            }
            m_FbcParam[4] = data[hindex++];
            m_FbcParam[5] = data[hindex++];
        }
        #endregion

        #region update the fbc filter data when receive the UDP access right package data 
        /// <summary>
        /// update the fbc filter data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_FBCStatus(List<byte> data)
        {
            int hindex = 11;
            int i = 0;
            // Byte 11 selects the block: 0 for filter status, 1 for frequencies, 2 for gains.
            // Two-byte values here are low byte first (low + high*256), so 0xE8 0x03 gives 1000,
            // whereas scene images store the high byte first. Any other selector reads nothing,
            // and the next-step byte then comes from offset 12.
            switch (data[hindex++])
            {
                case 0:
                    for (i = 0; i < 24; i++)
                    {
                        m_FbcFilterStatus[i] = data[hindex++];
                    }
                    break;
                case 1:
                    for (i = 0; i < 24; i++)
                    {
                        m_FbcEQData[i].eq_freqindex = (data[hindex++] + data[hindex++] * 256);
                    }
                    break;
                case 2:
                    for (i = 0; i < 24; i++)
                    {
                        m_FbcEQData[i].eq_gainindex = (data[hindex++] + data[hindex++] * 256);
                    }
                    break;
            }
            m_fbcNextStep = data[hindex++];
            Debug.WriteLine("fbc nextblink index is : {0}", m_fbcNextStep);
            
        }
        #endregion

        #region update the gpi data when receive the UDP access right package data 
        public void iRead_Gpi(List<byte> data)
        {
            // Same GPIO byte layout as the scene reader, starting at offset 11, with each value
            // mirrored into the s_ arrays.
            int hindex = 11;
            for (int i = 0; i < 2; i++)
            {
                m_Gpi[i] = (data[hindex] & 0x0f);
                m_GpiStatus[i] = (data[hindex++] >> 4);
                m_GpiInputChannel[i] = data[hindex++];
                m_GpiInputGain[i] = data[hindex++];
                s_GpiInputGain[i] = m_GpiInputGain[i];
                for (int j = 0; j < m_GpiOutputGain[i].Length; j++)
                {
                    m_GpiOutputGain[i][j] = data[hindex++];
                    s_GpiOutputGain[i][j] = m_GpiOutputGain[i][j];
                }
            }
        }
        #endregion

        #region update the input gate data when receive the UDP access right package data 
        /// <summary>
        /// update the input gate data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_InputExpGate(List<byte> data)
        {

            // Only channels 0-11 are addressed, because the command code is read but does not
            // shift the channel. Fields come in the order bypass, threshold (capped at 100), ratio
            // (capped at 24), attack, release, which differs from the scene image.
            int hindex = 9;
            int cmdCode = data[hindex++] * 256 + data[hindex++];
            int chindex = data[hindex++] - 1;
            m_ChanelEdit[chindex].gateExpData.limit_bypas = data[hindex++];
            m_ChanelEdit[chindex].gateExpData.limit_threshold = Math.Min((byte)100, data[hindex++]);
            m_ChanelEdit[chindex].gateExpData.limit_ratio = Math.Min((byte)24, data[hindex++]);
            m_ChanelEdit[chindex].gateExpData.limit_attack = Math.Min(data[hindex++] * 100 + data[hindex++], 24);
            m_ChanelEdit[chindex].gateExpData.limit_release = Math.Min((byte)(data[hindex++] * 100 + data[hindex++]), (byte)24);
        }
        #endregion

        #region read password when I receive the UDP access right package data 
        /// <summary>
        /// read password when I receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_LockPwd(List<byte> data)
        {
            // Four password bytes and then the lock flag, from offset 11, in the same order as in
            // the scene image.
            int hindex = 11;
            for (int i = 0; i < 4; i++)
            {
                lock_pass[i] = data[hindex++];
            }
            lockFlag = data[hindex++];

            System.Diagnostics.Debug.WriteLine("read lock pwd now....,lockflag is {0}", lockFlag);
        }
        #endregion

        #region receive matrix data and instance it by udp access right package data 
        /// <summary>
        /// receive matrix data and instance it by udp access right package data .
        /// </summary>
        /// <param name="data">the package data ;</param>
        public void iRead_MatrixA8DeviceInfo(List<byte> data)
        {
            // The device name occupies bytes 11-26, and the MCU version is the byte right after it
            // at 27.
            int hindex = 11;
            int j;
            for (j = 0; j < 16; j++)
            {
                m_DeviceName[j] = data[hindex++];
            }
            m_MCUVer = data[27];
        }
        #endregion

        #region update matrix data when receive the UDP access right package data 
        /// <summary>
        /// update matrix data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_MatrixSingleChanel(List<byte> data)
        {
            // Byte 11 is a 1-based row. The frame then carries 22 level bytes and 20 on/off bytes,
            // one byte per column rather than the packed bits of the scene image.
            int hindex = 11;
            int rindex = data[hindex++] - 1;
            for (int i = 0; i < 22; i++)
            {
                m_matrixAry[rindex][i] = data[hindex++];
            }
            for (int i = 0; i < 20; i++)
            {
                m_matrixAryOnOff[rindex][i] = data[hindex++];
            }
        }
        #endregion

        #region update the mute state when receive the UDP access right package data 
        /// <summary>
        /// update the mute state when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_Mute(List<byte> data)
        {
            // Each of 12 bytes carries two mute values: the high nibble for channel i and the low
            // nibble for channel 12+i. So 0x10 sets chMute 1 on channel 0 and 0 on channel 12.
            int hindex = 11;
            byte val = 0;
            for (int i = 0; i < 12; i++)
            {
                val = data[hindex++];
                m_ChanelEdit[i].chMute = (byte)((val & 0xF0) >> 4);
                m_ChanelEdit[12 + i].chMute = (byte)(val & 0x0F);
            }
        }
        #endregion

        #region update access right network device chanel name data 

        public void iRead_NetChName(List<byte> data)
        {
            // 256 bytes from offset 11 hold sixteen 16-byte network channel names in order.
            int hindex = 11;
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    m_NetChanelName[i][j] = data[hindex++];
                }
            }

        }
        #endregion

        #region get the zone when receive the access right package data from device 
        /// <summary>
        /// get the zone when receive the access right package data from device 
        /// </summary>
        /// <param name="data">the package data from red device when write.</param>
        public void iRead_PageZone(List<byte> data)
        {
            m_pageZone = data[11];
        }
        #endregion

        #region update the phase state when receive the access right when been write 
        /// <summary>
        /// update the phase state when receive the access right when been write .
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_Phase(List<byte> data)
        {
            // Command 0x7e selects channels 12-23, and each of twelve bytes from offset 11 becomes
            // one channel's invert value.
            int hindex = 9;
            int cmdindex = data[hindex++] * 256 + data[hindex++];
            int begIndex = 0;
            int endIndex = 12;
            if (cmdindex == 0x7e)
            {
                begIndex = 12;
                endIndex = 24;
            }
            for (int chindex = begIndex; chindex < endIndex; chindex++)
            {
                m_ChanelEdit[chindex].invert = data[hindex++];
            }
            string temp = BitConverter.ToString(data.ToArray());
            Debug.WriteLine("receive phase: " + temp);
        }
        #endregion

        #region receive preset data from when receive the UDP access right package data 
        /// <summary>
        /// receive preset data from when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_PresetList(List<byte> data)
        {
            // Replaces all 25 preset names with 500 bytes from offset 11, 20 bytes each, including
            // the marker bytes that determinePresetEmptyInPos checks.
            int hindex = 11;
            for (int i = 0; i < 25; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    m_presetName[i][j] = data[hindex++];
                }
            }
        }

        #endregion

        #region update the relay state data when receive the UDP access right package data 
        /// <summary>
        /// update the relay state data when receive the UDP access right package data 
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_Relay(List<byte> data)
        {
            int hindex = 11;
            for (int i = 0; i < 2; i++)
            {
                m_Relay[i] = data[hindex++];
            }
        }

        #endregion

        #region update the chanel name of any chanel when receive the UDP access right package data .
        /// <summary>
        /// update the chanel name of any chanel when receive the UDP access right package data .
        /// </summary>
        /// <param name="data">the package data from green device when write.</param>
        public void iRead_renewChname(List<byte> data)
        {
            // Byte 11 is a 1-based channel and byte 12 a flag. From 13 up, a 16-byte network name
            // goes to chIndex - 12, 8 further with flag 1: raw 13 gives net name 0, or 8 with the
            // flag. From 1 to 12, a 20-byte name goes to chIndex, or chIndex + 12 with the flag.
            int hIndex = 11;
            int chIndex = data[hIndex++] - 1;
            int dataIndex = data[hIndex++];
            if (chIndex >= 12)
            {
                if (dataIndex == 0x01)//interface A
                    chIndex += 8;
                for (int i = 0; i < 16; i++)
                {
                    m_NetChanelName[chIndex - 12][i] = data[hIndex++];
                }
            }
            else
            {
                if (dataIndex == 0x01)//interface A
                    chIndex += 12;
                for (int i = 0; i < 20; i++)
                {
                    m_chanelName[chIndex][i] = data[hIndex++];
                }
            }
        }
        #endregion

        #region update  chanel sensitive state data when receive the UDP access right write package data 
        /// <summary>
        /// update  chanel sensitive state data when receive the UDP access right write package data 
        /// </summary>
        /// <param name="data">the package data from green device ;</param>
        public void iRead_sensitivity(List<byte> data)
        {
            // Twelve bytes from offset 11, for channels 0-11 only.
            int hindex = 11;
            for (int i = 0; i < 12; i++)
            {
                m_ChanelEdit[i].sensitivityindex = data[hindex++];
            }
        }
        #endregion
       
        #region update meter state when receive the UDP access right package data
        /// <summary>
        /// update meter state when receive the UDP access right package data
        /// </summary>
        /// <param name="data">the package data from spy chanel device ;</param>
        public void iRead_sigMeters(List<byte> data)
        {
            // The payload from offset 11 holds 24 signal meters, compressor meters for channels
            // 0-11, 12 gate meters, then compressor meters for channels 12-23, 60 bytes in all.
            int begindex = 0;
            int index = 11;
            for (begindex = 0; begindex < 24; begindex++)
            {
                sigMeterLedvalue[begindex] = data[index++];
            }
            for (begindex = 0; begindex < 12; begindex++)
            {
                compMeterLedvalue[begindex] = data[index++];
            }

            for (begindex = 0; begindex < 12; begindex++)
            {
                igateExpMeterLedValue[begindex] = data[index++];
            }
            for (begindex = 0; begindex < 12; begindex++)
            {
                compMeterLedvalue[begindex + 12] = data[index++];
            }
        }//iRead_sigMeters
        #endregion

        #region determine whether the lock pwd is right when pc app want
        /// <summary>
        /// determine whether the lock pwd is right when pc app want 
        /// </summary>
        /// <param name="strcPWD">the lock password from UI</param>
        /// <returns></returns>
        public bool isLockPwdRight(string strcPWD)
        {
            // Passes when the stored password string matches the input or the input equals a fixed
            // literal; strcPWD must not be null.
            bool res = false;
            if (strLockPWD().CompareTo(strcPWD) == 0 || strcPWD.CompareTo("<MASTER_PASSWORD>") == 0)
                res = true;
            return res;
        }
        #endregion

        /// <summary>
        /// Always returns false, whatever m_MCUVer holds.
        /// </summary>
        public bool isLowFirmware() { return false; }

        #region return matrix firmware ver value .
        /// <summary>
        /// return matrix firmware ver value .
        /// </summary>
        /// <returns></returns>
        public string matrixVer()
        {
            return kVer(this.m_MCUVer);
        }
        #endregion

        #region return any chanel name by chanel index .
        /// <summary>
        /// return any chanel name by chanel index .
        /// </summary>
        /// <param name="chindex">the index of chanel.</param>
        /// <returns></returns>
        public string nameOfChannel(int chindex)
        {
            // Reads only the first 12 of the 20 name bytes, matching the 12 that setNameOfChannel
            // writes.
            return UtilCover.BytesToString(m_chanelName[chindex], 12, false);
        }
        #endregion
        
        #region return the name of this device
        /// <summary>
        /// return the name of this device
        /// </summary>
        /// <returns></returns>
        public string nameofDevice()
        {
            // The hex dump only feeds the debug log; the returned name is the 16 bytes converted
            // and trimmed.
            string strs = System.BitConverter.ToString(m_DeviceName);
            Debug.WriteLine("print device name is  " + strs);
            return UtilCover.BytesToString(m_DeviceName, 16, false).Trim();            
        }
        #endregion

        #region return network chanel name by index ;
        /// <summary>
        /// return network chanel name by index ;
        /// </summary>
        /// <param name="chindex"></param>
        /// <returns></returns>
        public string nameOfNetChannel(int chindex)
        {
            return UtilCover.BytesToString(m_NetChanelName[chindex], 12, true);
        }
        #endregion

        #region return the preset name by index without parcial empty flag bytes 
        /// <summary>
        /// return the preset name by index without parcial empty flag bytes 
        /// </summary>
        /// <param name="pindex">the index of priset</param>
        /// <returns></returns>
        public string nameOfPresetIndex(int pindex)
        {
            string tempS = UtilCover.BytesToString(m_presetName[pindex], 16, true);
            string res = "";
            // Indices below 10 get a leading zero, so index 3 becomes "03. name" and index 12
            // becomes "12. name". Only the first 16 bytes are used, which leaves out the marker
            // bytes.
            if (pindex < 10)
            {
                res = String.Format("0{0}. {1}", pindex, tempS);
            }
            else
            {
                res = String.Format("{0}. {1}", pindex, tempS);
            }
            return res;
        }
        //without flag byte
        public string gPresetName(int index)
        {
            // Returns the trimmed name without the number prefix; isPresetNameExists compares
            // against this value.
            return UtilCover.BytesToString(this.m_presetName[index], 16, true).Trim();
        }
        #endregion

        #region return current sence name ;
        /// <summary>
        /// return current sence name ;
        /// </summary>
        /// <returns></returns>
        public string nameCurrentSence()
        {
            return UtilCover.BytesToString(m_presetName[0], 16, true);
        }
        #endregion

        #region return EQParam class by eq index and channel index .
        /// <summary>
        /// return EQParam class by eq index and channel index .
        /// </summary>
        /// <param name="eindex">the index of eq.</param>
        /// <param name="chindex">the index of channel.</param>
        /// <returns></returns>
        public EQParam paramOfEQ(int eindex, int chindex)
        {
            // Converts the stored indices through FFTConstaint and StrValueTables lookups, so each
            // index must lie within its table.
            EQParam res = new EQParam();
            int freaIndex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_freqindex;
            int gainIndex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_gainindex;
            int qfactorIndex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_qfactorindex;
            int filterindex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_Filterindex;
            Byte byPass = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_byPass;
            res.Freq = FFTConstaint.FreqTable[freaIndex];
            res.Gain = FFTConstaint.EqGain[gainIndex];
            // Bands 8-9 get a fixed Q of 0.05, and their filter index goes through XoverType and
            // getFilterWithType. Bands 0-7 use the Q table and their filter index plus 1.
            if (eindex >= 8)
            {
                res.QValue = 0.05;
            }
            else
            { 
                res.QValue = StrValueTables.QVFactorTable[qfactorIndex];
            }
            if (eindex >= 0 && eindex < 8)
            {
                res.TypeFilter = filterindex + 1;
            }
            else
            {
                FFTConstaint.XoverType type = (FFTConstaint.XoverType)filterindex;
                filterindex = FFTConstaint.getFilterWithType(type);
                res.TypeFilter = filterindex;
            }           

            // Bands 5-7 of channels 0-11 are always reported as bypassed, whatever the stored byte
            // holds; resetData also stores 1 there.
            if ((chindex < 12 && eindex > 4 && eindex < 8))
            {
                byPass = 1;
            }
            res.ByPass = byPass;
            return res;

        }

        public EQParam paramOfFBCEQ(int eindex)
        {
            EQParam res = new EQParam();
            int freaIndex = m_FbcEQData[eindex].eq_freqindex;
            int gainIndex = m_FbcEQData[eindex].eq_gainindex;
            int qfactorIndex = m_FbcEQData[eindex].eq_qfactorindex;
            int filterindex = m_FbcEQData[eindex].eq_Filterindex;
            Byte byPass = m_FbcEQData[eindex].eq_byPass;
            // FBC values are used directly rather than through tables. The frequency is the raw
            // stored value and the gain is scaled by -0.001, so a stored 6000 becomes -6.0.
            res.Freq = freaIndex;
            res.Gain = gainIndex * -0.001;
            res.QValue = m_FbcParam[4] == 0?FBCQL:FBCQH;
            res.TypeFilter = filterindex + 1;
            res.ByPass = byPass;
            return res;
        }

        public EQParam paramOfFBCFlatEQ(int eindex)
        {
            // The same FBC band with the gain index fixed at 36, the index setFBC_EQFlat writes.
            // Frequency and Q go through the tables, unlike paramOfFBCEQ, which uses the raw
            // values.
            EQParam res = new EQParam();
            int freaIndex = m_FbcEQData[eindex].eq_freqindex;
            int gainIndex = 36;
            int qfactorIndex = m_FbcEQData[eindex].eq_qfactorindex;
            int filterindex = m_FbcEQData[eindex].eq_Filterindex;
            Byte byPass = m_FbcEQData[eindex].eq_byPass;
            res.Freq = FFTConstaint.FreqTable[freaIndex];
            res.Gain = FFTConstaint.EqGain[gainIndex];
            res.QValue = StrValueTables.QVFactorTable[qfactorIndex];
            res.TypeFilter = filterindex + 1;
            res.ByPass = byPass;
            return res;
        }

        /// <summary>
        /// Same as paramOfEQ except that the gain index is fixed at 36, the value setUser_EQFlat
        /// writes, so the result shows the band with its gain reset.
        /// </summary>
        public EQParam paramOfFlatEQ(int eindex, int chindex)
        {
            EQParam res = new EQParam();
            int freaIndex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_freqindex;
            int gainIndex = 36;
            int qfactorIndex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_qfactorindex;
            int filterindex = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_Filterindex;
            Byte byPass = m_ChanelEdit[chindex].m_eqEdit[eindex].eq_byPass;
            res.Freq = FFTConstaint.FreqTable[freaIndex];
            res.Gain = FFTConstaint.EqGain[gainIndex];
            if (eindex >= 8)
            {
                res.QValue = 0.05;
            }
            else
            {
                res.QValue = StrValueTables.QVFactorTable[qfactorIndex];
            }
            if (eindex >= 0 && eindex < 8)
            {
                res.TypeFilter = filterindex + 1;
            }
            else
            {
                FFTConstaint.XoverType type = (FFTConstaint.XoverType)filterindex;
                filterindex = FFTConstaint.getFilterWithType(type);
                res.TypeFilter = filterindex;
            }
            if ((chindex < 12 && eindex > 4 && eindex < 8))
            {
                byPass = 1;
            }
            res.ByPass = byPass;
            return res;
        }
        #endregion

        #region if channel not have name uses  predifine name .  ( MIC/LINE X+number ,  CHX+number ,BGM X+number )   
        /// <summary>
        /// if channel not have name uses  predifine name .  ( MIC/LINE X+number ,  CHX+number ,BGM X+number )   
        /// </summary>
        public void resetAllChanelNames()
        {
            // Overwrites every channel and network name with the CUlitity defaults, whether or not
            // a name was set; setNameOfChannel cuts channel names to 12 bytes.
            for (int i = 0; i < 24; i++)
            {
                setNameOfChannel(i, CUlitity.defaultChName(i));
            }
            for (int i = 0; i < 16; i++)
            {
                setNameOfNetChannel(i, CUlitity.defaultNetChName(i));
            }
        }
        #endregion

        #region reset chanel data and other data with default or original mode
        /// <summary>
        /// reset chanel data and other data with default or original mode
        /// </summary>
        public void resetData()
        {
            // For each channel, setUser_EQFlat gives a flat EQ and gain 160, and gate and dynamics
            // attack/release get fixed values. Thresholds, ratios, mute and delay keep their
            // values.
            for (int i = 0; i < 24; i++)
            {
                setUser_EQFlat(i);
                m_ChanelEdit[i].gateExpData.limit_attack = 8;
                m_ChanelEdit[i].gateExpData.limit_release = 15;
                m_ChanelEdit[i].dynLimitData.limit_attack = 8;
                m_ChanelEdit[i].dynLimitData.limit_release = 11;
            }
            for (int i = 0; i < 22; i++)
            {
                // Clears all 22 x 22 levels and on/off flags.
                Array.Clear(m_matrixAry[i], 0, 22);
                Array.Clear(m_matrixAryOnOff[i], 0, 22);

            }
            setFBC_EQFlat();
            resetAllChanelNames();
            initAllPresetName();
            //其他重置....
            for(int i = 0 ;i < 12;i++)
                for(int j = 5;j < 8;j++)
            {
                // Marks bands 5-7 of channels 0-11 as bypassed, the same bands that paramOfEQ
                // reports as bypassed for those channels.
                m_ChanelEdit[i].m_eqEdit[j].eq_byPass = 1;
            }
        }
        #endregion

        #region reset all of FBC value
        /// <summary>
        /// reset all of FBC value
        /// </summary>
        public void resetFBCData()
        {
            // Clears the filter status and all six settings and restores flat FBC bands;
            // m_fbcNextStep is not reset.
            Array.Clear(m_FbcFilterStatus, 0, 24);
            setFBC_EQFlat();
            Array.Clear(m_FbcParam, 0, 6);
        }
        #endregion

        #region reset some data for when FBC setup button is click 
        /// <summary>
        /// reset some data for when FBC setup button is click 
        /// </summary>
        public void resetFBCWhenSetup_Pressed()
        {
            // Zeroes settings 0, 1, 4 and 5 only; slots 2 and 3, the filter status and the bands
            // are kept.
            m_FbcParam[1] = m_FbcParam[0] = m_FbcParam[4] = m_FbcParam[5] = 0;
        }
        #endregion

        #region reset the sigMeter value to defult 0
        /// <summary>
        /// reset the sigMeter value to defult 0
        /// </summary>
        public void resetSigMeter()
        {
            Array.Clear(sigMeterLedvalue, 0, 24);
        }
        #endregion

        #region set the gain value by channel index and given gain value 
        /// <summary>
        /// set the gain value by channel index and given gain value 
        /// </summary>
        /// <param name="chindex">channel index ,value is 0~23</param>
        /// <param name="chg">the new gain value ,value is 0~255</param>
        public void setChGain(int chindex, byte chg)
        {
            m_ChanelEdit[chindex].chGain = chg;
        }
        #endregion

        #region set the name of device 
        /// <summary>
        /// set the name of device 
        /// </summary>
        /// <param name="strname"></param>
        public void setDevicename(string strname)
        {
            // Clears all 16 bytes before copying, so a shorter name leaves zeros after it.
            // Array.Copy copies byTemp.Length bytes, so byTemp must not exceed 16.
            byte []byTemp = UtilCover.StringToBytes(strname, 16);
            Array.Clear(m_DeviceName, 0, 16);
            Array.Copy(byTemp, m_DeviceName, byTemp.Length);
        }

        #endregion

        #region initial the fbc with flat eq mode by code  
        /// <summary>
        /// initial the fbc with flat eq mode by code  
        /// </summary>
        public void setFBC_EQFlat()
        {
            // Each of the 24 FBC bands gets its start frequency from CFinal.initial_fbcfreqAry,
            // gain index 36, Q index 68, filter 0 and bypass off.
            int cnt = 24;
            for (byte index = 0; index < cnt; index++)
            {
                m_FbcEQData[index].eq_byPass = 0;
                m_FbcEQData[index].eq_Filterindex = 0;
                m_FbcEQData[index].eq_freqindex = CFinal.initial_fbcfreqAry[index];
                m_FbcEQData[index].eq_gainindex = 36;
                m_FbcEQData[index].eq_qfactorindex = 68;

            }
        }
        #endregion

        #region copy string to LockPWD 
        /// <summary>
        /// copy string to LockPWD 
        /// </summary>
        /// <param name="strPWD"></param>
        public void setLockPWD(string strPWD)
        {
            // Clears the four bytes first, so a shorter password leaves trailing zeros; temp must
            // not exceed four bytes.
            byte[] temp = UtilCover.StringToBytes(strPWD, 4);
            Array.Clear(lock_pass, 0, 4);
            Array.Copy(temp, lock_pass, temp.Length);
        }
        #endregion

        #region to copy string to chanel name by channel index  ;
        /// <summary>
        /// to copy string to chanel name by channel index  ;
        /// </summary>
        /// <param name="chindex"> the index of channel .</param>
        /// <param name="sname">the string to be copied.</param>
        public void setNameOfChannel(int chindex, string sname)
        {
            // The name is trimmed, and at most 12 bytes are copied into the 20-byte buffer; the
            // rest stay zero from the clear. sname must not be null.
            byte[] temp = UtilCover.StringToBytes(sname.Trim(), 12);
            Array.Clear(m_chanelName[chindex], 0, 20);
            if (temp.Length > 12)
            {
                Array.Copy(temp, m_chanelName[chindex], 12);
            }
            else
            {
                Array.Copy(temp, m_chanelName[chindex], temp.Length);
            }
        }
        #endregion

        public void setNameOfNetChannel(int chindex, string sname)
        {
            // Clears the whole 16-byte buffer and copies temp.Length bytes, so temp must not
            // exceed 16.
            byte[] temp = UtilCover.StringToBytes(sname.Trim(), 16);
            Array.Clear(m_NetChanelName[chindex], 0,m_NetChanelName[chindex].Length);
            Array.Copy(temp, m_NetChanelName[chindex], temp.Length);
        }

        #region set preset name ,return (true or fales) if preset name is exists 
        /// <summary>
        /// set preset name ,return (true or fales) if preset name is exists 
        /// </summary>
        /// <param name="pindex">the index of preset</param>
        /// <param name="strname">the name of preset will be changed</param>
        /// <returns></returns>
        public bool setPresetName(int pindex, string strname)
        {
            // Returns false and changes nothing when any of the 25 slots, including slot 0,
            // already holds the trimmed name. Only 16 name bytes are written, and bytes 17-19 are
            // cleared.
            if (isPresetNameExists(strname))
                return false;
            byte[] charData = UtilCover.StringToBytes(strname, 16);
            Array.Clear(m_presetName[pindex], 0, 20);
            Array.Copy(charData, m_presetName[pindex],charData.Length);
            return true;
        }
 

        /// <summary>
        /// check the preset name have been existed or not 
        /// </summary>
        /// <param name="strName">the preset name that you want to check</param>
        /// <returns></returns>
        public bool isPresetNameExists(string strName)
        {
            bool res = false;
            for (int i = 0; i < 25; i++)
            {
                // Compares each trimmed stored name with the trimmed input through String.Compare,
                // and the first match ends the loop.
                if (String.Compare(gPresetName(i), strName.Trim()) == 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
        #endregion

        #region  initial the eqs to user flat eq status 
        /// <summary>
        /// Resets all ten bands of one channel: bypass off, filter 0, default frequency from
        /// CFinal.inital_freq_ary, gain index 36 and Q index 35. It then sets the channel gain to
        /// 160, and eqAll_bypas is left unchanged.
        /// </summary>
        public void setUser_EQFlat(int chindex)
        {
            int cnt = 10;
            for (byte index = 0; index < cnt; index++)
            {
                m_ChanelEdit[chindex].m_eqEdit[index].eq_byPass = 0;
                m_ChanelEdit[chindex].m_eqEdit[index].eq_Filterindex = 0;
                m_ChanelEdit[chindex].m_eqEdit[index].eq_freqindex = CFinal.inital_freq_ary[index];
                m_ChanelEdit[chindex].m_eqEdit[index].eq_gainindex = 36;
                m_ChanelEdit[chindex].m_eqEdit[index].eq_qfactorindex = 35;
            }
            this.setChGain(chindex, 160);
        }
        #endregion

        #region receive string value about lock password by 4 byte bytes
        /// <summary>
        /// receive string value about lock password .
        /// </summary>
        /// <returns></returns>
        public string strLockPWD()
        {
            return UtilCover.BytesToString(lock_pass, 4, true);
        }
        #endregion

        /// <summary>
        /// Every preset is named Empty. setPresetName would refuse the name after the first, so
        /// the bytes are written here.
        /// </summary>
        private void initAllPresetName()
        {
            byte[] charData = UtilCover.StringToBytes(CDefine.Empty_Presets, 16);
            for (int i = 0; i < 25; i++)
            {
                Array.Clear(m_presetName[i], 0, 20);
                Array.Copy(charData, m_presetName[i], charData.Length);
            }
        }

        #region save data into file: .MCSP
        /// <summary>
        /// save data into file: .MCSP
        /// </summary>
        /// <returns></returns>
        public byte[] getPackageOfCurrentScene()
        {
            // Builds the scene image at the fixed offsets that iRead_CurrentScene reads back with
            // isload true: the name at 0, inputs at 20, outputs at 1460, the matrix at 2900, FBC
            // at 3444, the auto mixer at 3569 and relays at 3599. The page zone sits at 3601, AES
            // data at 3609, the device name at 3617, the version at 3637, the lock bytes at 3641
            // and the duckers at 3646. Unwritten gaps stay zero.
            byte[] buffer = new byte[3790];
            int index = 0;
            for (int i = 0; i < 20; i++)
            {
                buffer[index++] = m_presetName[0][i];
            }
            index = 20;
            int chindex = 0;
            byte val = 0;
            for (chindex = 0; chindex < 12; chindex++)
            {
                buffer[index++] = m_ChanelEdit[chindex].invert;
                buffer[index++] = m_ChanelEdit[chindex].chGain;

                buffer[index++] = m_ChanelEdit[chindex].gateExpData.limit_threshold;
                // Attack and release are split as value/100 and value%100, so 325 gives 3 and 25;
                // the readers recombine them as high*100+low.
                buffer[index++] = (byte)(m_ChanelEdit[chindex].gateExpData.limit_attack / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].gateExpData.limit_attack % 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].gateExpData.limit_release / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].gateExpData.limit_release % 100);
                buffer[index++] = m_ChanelEdit[chindex].gateExpData.limit_ratio;
                buffer[index++] = m_ChanelEdit[chindex].gateExpData.limit_bypas;

                buffer[index++] = m_ChanelEdit[chindex].delayPower;
                // Delay time is split as /256 and %256, so 300 gives 1 and 44.
                buffer[index++] = (byte)(m_ChanelEdit[chindex].delayTime / 256);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].delayTime % 256);
                buffer[index++] = m_ChanelEdit[chindex].eqAll_bypas;
                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    // Bands 8-9 come first. Filter indices 1-20 are written plus 3, so 2 becomes
                    // 5, matching the reader's minus 3 for wire values of 4 or more; 0 and values
                    // from 21 up are written unchanged.
                    val = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex;
                    if (val >= 1 && val < 21)
                        val += 3;
                    buffer[index++] = val;
                 
               
                    buffer[index++] = (byte)m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
                    // The frequency index is split into /100 and %100, so 1234 gives 12 and 34.
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                }
                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex;
                    // Bands 0-7 are written 1-based, as the stored index plus 1.
                    val++;
                    buffer[index++] = val;
                    buffer[index++] = (byte)m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);

                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                }

                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_threshold;
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_attack / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_attack % 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_release / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_release % 100);
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_ratio;
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_gain;
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_bypas;
                buffer[index++] = m_ChanelEdit[chindex].chMute;
                buffer[index++] = m_ChanelEdit[chindex].sensitivityindex;
                buffer[index++] = m_ChanelEdit[chindex].DC48VFlag;

                for (int i = 0; i < 20; i++)
                {
                    buffer[index++] = m_chanelName[chindex][i];
                }
            }
            Debug.WriteLine("get current sence pacakge count value is :   {0}", index);
            // Input data ends at 20 + 12 * 104 = 1268, and outputs start at the fixed offset 1460,
            // leaving the bytes in between zero.
            index = 1460;
            chindex = 12;
            for (; chindex < 24; chindex++)
            {
                buffer[index++] = m_ChanelEdit[chindex].invert;
                buffer[index++] = m_ChanelEdit[chindex].chGain;

                buffer[index++] = m_ChanelEdit[chindex].delayPower;
                buffer[index++] = (byte)(m_ChanelEdit[chindex].delayTime / 256);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].delayTime % 256);
                buffer[index++] = m_ChanelEdit[chindex].eqAll_bypas;
                for (int eqindex = 8; eqindex < 10; eqindex++)
                {
                    val = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex;
                    if (val >= 1 && val < 21)
                        val += 3;
                    buffer[index++] = val;
                    buffer[index++] = (byte)m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                }
                for (int eqindex = 0; eqindex < 8; eqindex++)
                {
                    val = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_Filterindex;
                    val++;
                    buffer[index++] = val;
                    buffer[index++] = (byte)m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_gainindex;
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_qfactorindex;
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex / 100);
                    buffer[index++] = (byte)(m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_freqindex % 100);
                    buffer[index++] = m_ChanelEdit[chindex].m_eqEdit[eqindex].eq_byPass;
                }
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_threshold;
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_attack / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_attack % 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_release / 100);
                buffer[index++] = (byte)(m_ChanelEdit[chindex].dynLimitData.limit_release % 100);
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_ratio;
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_gain;
                buffer[index++] = m_ChanelEdit[chindex].dynLimitData.limit_bypas;
                buffer[index++] = m_ChanelEdit[chindex].chMute;

                for (int i = 0; i < 20; i++)
                {
                    buffer[index++] = m_chanelName[chindex][i];
                }
            }

            index = 2900;


            for (int i = 0; i < 22; i++)
            {
                for (int j = 0; j < 22; j++)
                {
                    buffer[index++] = m_matrixAry[i][j];
                }
            }
            // Packs columns 0-19 of each of the first 20 rows into bits 0-19 and writes the value
            // high byte first. Columns 0 and 2 switched on give 0x00, 0x00, 0x05. Entries must be
            // 0 or 1, because they are added after shifting.
            for (int i = 0; i < 20; i++)
            {
                int Value = 0;

                for (int j = 0; j < 20; j++)
                {
                    Value += m_matrixAryOnOff[i][j] << (j);     // little endian .
                }
                buffer[index++] = (byte)(Value >> 16);
                buffer[index++] = (byte)((Value >> 8) & 0XFF);
                buffer[index++] = (byte)(Value & 0XFF);
            }
            // The FBC parameters sit where iRead_CurrentScene reads them: 2, 0, 1, 4 and 5.
            index = 3444;
            buffer[index++] = m_FbcParam[2];

            buffer[index++] = m_FbcParam[0];
            buffer[index++] = m_FbcParam[1];
            buffer[index++] = m_FbcParam[4];
            buffer[index++] = m_FbcParam[5];

            for (int i = 0; i < 24; i++)
            {
                buffer[index++] = m_FbcFilterStatus[i];
            }
            // FBC frequencies and gains are written high byte first (/256, %256), the order the
            // scene readers expect; iRead_FBCStatus frames use the opposite order.
            for (int i = 0; i < 24; i++)
            {
                buffer[index++] = ((byte)(m_FbcEQData[i].eq_freqindex / 256));
                buffer[index++] = ((byte)(m_FbcEQData[i].eq_freqindex % 256));
            }
            for (int i = 0; i < 24; i++)
            {
                buffer[index++] = ((byte)(m_FbcEQData[i].eq_gainindex / 256));
                buffer[index++] = ((byte)(m_FbcEQData[i].eq_gainindex % 256));
            }

            // Auto mixer order here is attack, release, autoHavgTau, power, then 24 selector
            // bytes, ending at 3599.
            index = 3569;

            buffer[index++] = (byte)(autoMixerParam.autoAttack / 100);
            buffer[index++] = (byte)(autoMixerParam.autoAttack % 100);
            buffer[index++] = (byte)(autoMixerParam.autoRelease / 100);
            buffer[index++] = (byte)(autoMixerParam.autoRelease % 100);
            buffer[index++] = autoMixerParam.autoHavgTau;
            buffer[index++] = autoMixerParam.autoPower;

            for (int i = 0; i < 24; i++)
            {
                buffer[index++] = m_autoMixerCHSelect[i];
            }
            index = 3599;
            for (int i = 0; i < 2; i++)
            {
                buffer[index++] = m_Relay[i];
            }
            index = 3601;
            buffer[index++] = m_pageZone;


            index = 3609;

            for (int i = 0; i < 8; i++)
            {
                buffer[index++] = m_AesMixerData[i];
            }

            index = 3617;

            for (int i = 0; i < 16; i++)
            {
                buffer[index++] = m_DeviceName[i];
            }

            // Writes the version at 3637 and m_FbcParam[2] again at 3638, leaves two zero bytes,
            // then writes the lock password at 3641-3644 and lockFlag at 3645.
            index = 3637;
            buffer[index++] = m_MCUVer;
            buffer[index++] = m_FbcParam[2];
            index ++;
            index ++;

            for (int i = 0; i < 4; i++)
            {
                buffer[index++] = lock_pass[i];
            }
            buffer[index++] = lockFlag;


            index = 3646;

            // Packs two nibbles per byte, the even slot shifted left 4 plus the odd slot, so 3 and
            // 10 give 0x3A; both values must stay within 0-15.
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    buffer[index++] = (byte)((duckerPriorityData[i][2 * j] << 4) + duckerPriorityData[i][2 * j + 1]);
                }
                Debug.WriteLine(index);
            }
            // Five bytes per ducker: slots 0 and 1, slot 4 as /100 and %100, and slot 5. Slots 2
            // and 3 are not stored.
            for (int i = 0; i < 8; i++)
            {
                Debug.WriteLine(index);
                buffer[index++] = (byte)(m_duckerParameters[i][0]);
                buffer[index++] = (byte)(m_duckerParameters[i][1]); 
                buffer[index++] = (byte)(m_duckerParameters[i][4] / 100);
                buffer[index++] = (byte)(m_duckerParameters[i][4] % 100);
                buffer[index++] = (byte)m_duckerParameters[i][5];
            }

            // GPIO IN /OUT 
            for (int i = 0; i < 2; i++)
            {
                // Puts m_Gpi in the low nibble and m_GpiStatus in the high nibble, so 2 and 1 give
                // 0x12. The input channel, the input gain and eight output gains follow, and the
                // two entries end at offset 3788.
                buffer[index++] = (byte)(m_Gpi[i]|(m_GpiStatus[i])<<4);
                buffer[index++] = m_GpiInputChannel[i];
                buffer[index++] = m_GpiInputGain[i];
                for(int k = 0 ;k < m_GpiOutputGain[i].Length;k++)
                {
                    buffer[index++] = m_GpiOutputGain[i][k];
                }
            }

            IPProces.printAryByte("get", buffer);
            return buffer;

        }
        #endregion
    }
}

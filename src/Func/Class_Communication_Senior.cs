/*
 * Drives a device over one serial port. Each public operation opens the port at 8 data bits, no
 * parity, one stop bit and the stored baud rate. It writes command frames that are built as hex
 * text and turned into bytes, with a trailing checksum, by StringToBytes. It then polls
 * BytesToRead until a reply arrives, the whole-second time-out passes or the disposal flag is set,
 * and closes the port on its return paths. Uploads read fixed byte offsets of the replies, and
 * downloads split their data into packets that each wait for a single 00 byte. The synchronized
 * operations lock this instance, so they run one at a time, while Reader_Open keeps the port open
 * between calls until Reader_Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Runtime.CompilerServices;
using Patrol;
using Patrol.Model;

namespace Patrol.Func
{
    /// <summary>
    /// One instance owns one SerialPort for its whole life. The settings are reapplied before every
    /// open, so an operation can reopen the port after an earlier one closed it.
    /// </summary>
    public class Class_Communication_Senior : IDisposable
    {
        /// <summary>
        /// Created in each constructor and reused by every operation. Settings are reassigned
        /// before each Open because PortName cannot be changed while the port is open.
        /// </summary>
        private SerialPort _SerialPort1;
        private string _PortName;
        private int _BaudRate;
        /// <summary>
        /// Volatile because Dispose may set it on another thread while a polling loop reads it.
        /// Once true it is never cleared, so every later operation leaves its loops at the first
        /// check.
        /// </summary>
        private volatile bool _Disposing = false;
        /// <summary>
        /// Set only by the three-argument constructor and null otherwise.
        /// </summary>
        private FrmSj_Sc _Frm = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="PortName">串口</param>
        /// <param name="BaudRate">波特率</param>
        public Class_Communication_Senior(string PortName, int BaudRate)
        {
            // Only stores settings; no port is opened until an operation runs.
            _PortName = PortName;
            _BaudRate = BaudRate;
            _SerialPort1 = new SerialPort();
            _Frm = null;
        }

        public Class_Communication_Senior(string PortName, int BaudRate, FrmSj_Sc Frmtemp)
        {
            // Same as the two-argument constructor, but also keeps the given form.
            _PortName = PortName;
            _BaudRate = BaudRate;
            _SerialPort1 = new SerialPort();
            _Frm = Frmtemp;
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after the explicit call keeps the finalizer from running
            // Dispose(false) a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 内部类型释放对象
        /// </summary>
        /// <param name="disposing">是否手工调用</param>
        protected void Dispose(bool disposing)
        { 
            // The flag is set first, so loops that are still polling leave on their next check.
            _Disposing = true;
            // A call still running holds this object's lock. It sees the flag and closes the port
            // itself, so the port is not closed under it.
            if (!System.Threading.Monitor.TryEnter(this))
                return;
            if (_SerialPort1.IsOpen)
                _SerialPort1.Close();
            // The port is disposed whether or not it was open.
            _SerialPort1.Dispose();
            // Released only on the path where TryEnter succeeded, so the lock count stays
            // balanced.
            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~Class_Communication_Senior()
        {
            // The finalizer takes the same path as an explicit call; Dispose(bool) does not branch
            // on its argument.
            Dispose(false);
        }

        #region 上传读卡器卡号
        /// <summary>
        /// 上传读卡器卡号
        /// </summary>
        /// <param name="ErrorMsg">输出错误消息</param>
        /// <param name="Card_Number">读取的卡号</param>
        public bool Reader_Open(out string ErrorMsg,out string Card_Number)
        {
            #region 串口状态
            // The port is opened only while closed, so repeated polling calls keep it open and
            // keep whatever bytes arrived between them. Reader_Close ends that state.
            if (!_SerialPort1.IsOpen)
            {
                try
                {
                    _SerialPort1.PortName = _PortName;
                    _SerialPort1.DataBits = 8;
                    _SerialPort1.StopBits = StopBits.One;
                    _SerialPort1.Parity = Parity.None;
                    _SerialPort1.BaudRate = _BaudRate;
                    _SerialPort1.ReadBufferSize = 1024;
                    _SerialPort1.WriteBufferSize = 512;
                    // Stale input is discarded only at this first open, not on each later poll.
                    _SerialPort1.Open();
                    _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
                    _SerialPort1.DiscardOutBuffer();
                }
                catch
                {
                    // This is the only non-empty message. A false return with an empty message
                    // means fewer than 13 bytes are waiting yet.
                    ErrorMsg = "串口打开失败！";
                    Card_Number = "";
                    return false;
                }
            }
            #endregion

            // Filled only when a whole 13-byte frame is waiting.
            byte[] Rccv_ary = new byte[13];                                //从串口读取
            #region 读取数据
            // Nothing blocks here: with fewer than 13 bytes buffered the call returns at once, so
            // the caller repeats it until a full frame is in the buffer.
            if (_SerialPort1.BytesToRead >= 13)
            {
                // Exactly 13 bytes are consumed, so a second frame that is already buffered is
                // returned by the next call.
                _SerialPort1.Read(Rccv_ary, 0, 13);
                ErrorMsg = "";
                // Bytes 8 to 11 become the card number as eight upper-case hex digits; for
                // example, bytes 12 AB 00 FF give "12AB00FF". The other nine bytes are read and
                // dropped.
                Card_Number = Rccv_ary[8].ToString("X2") + Rccv_ary[9].ToString("X2") + Rccv_ary[10].ToString("X2") + Rccv_ary[11].ToString("X2"); //卡号
                return true;
            }
            else
            {
                ErrorMsg = "";
                Card_Number = "";
                return false;
            }
            #endregion

        }
        #endregion

        #region 关闭读卡器
        /// <summary>
        /// 关闭读卡器
        /// </summary>
        public void Reader_Close()
        {
            // A closed port is left alone, so this can be called even before any Reader_Open call.
            if (_SerialPort1.IsOpen) //判断串口状态
            {
                _SerialPort1.Close();
            }
        }
        #endregion

        #region 字符串转Byte数组
        /// <summary>
        /// 字符串转Byte数组
        /// </summary>
        /// <param name="ML">字符串</param>
        /// <returns>Byte[]</returns>
        public byte[] StringToBytes(string ML)
        {
            // Input must be an even number of hex digits. One byte is allocated per pair, plus one
            // for the checksum. An odd count leaves a single digit for Substring(0, 2), which
            // throws, and a non-hex pair makes int.Parse throw.
            byte[] Buffer_Sent_ary = new byte[ML.Length / 2 + 1];
            // Return1 is the write index, Check1 the running checksum, Send_Len the parsed byte
            // and Count1 the remainder from DivRem.
            int Check1 = 0; int Return1 = 0; int Send_Len = 0; int Count1 = 0;

            while (ML.Length > 0)
            {
                // Each pass consumes the first two digits and shortens ML, so the loop ends when
                // the string is empty. An empty input returns a single byte, the zero checksum.
                Send_Len = int.Parse(ML.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                Buffer_Sent_ary[Return1] = (byte)Send_Len;
                ML = ML.Substring(2, ML.Length - 2);
                // The byte at index 1 is stored but left out of the checksum; every other byte is
                // added.
                if (Return1 != 1)
                {
                    Check1 = Check1 + Send_Len;
                    // The remainder of 256 keeps the checksum within one byte. Example: "0102FF"
                    // gives bytes 01 02 FF; 02 is skipped and 01 + FF = 256 wraps to 00, so the
                    // result is 01 02 FF 00.
                    Check1 = Math.DivRem(Check1, 256, out Count1);
                    Check1 = Count1;
                }
                Return1++;
            }
            // Return1 now equals the count of bytes written, which is the last slot of the array.
            Buffer_Sent_ary[Return1] = (byte)Check1;

            return Buffer_Sent_ary;
        }
        #endregion

        #region 指纹提取
        /// <summary>
        /// 指纹提取
        /// </summary>
        ///<param name="Time_out">超时时间</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        /// <param name="Finger_Data">返回指纹数据</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Upload_User_Finger(int Time_out, out string ErrorMsg, out string Finger_Data)
        {
            #region 串口状态
                // The port is opened unconditionally. If it is already open, as Reader_Open leaves
                // it, setting PortName or calling Open throws inside the try, and the call reports
                // the open failure.
                try
                {
                    _SerialPort1.PortName = _PortName;
                    _SerialPort1.DataBits = 8;
                    _SerialPort1.StopBits = StopBits.One;
                    _SerialPort1.Parity = Parity.None;
                    _SerialPort1.BaudRate = _BaudRate;
                    _SerialPort1.ReadBufferSize = 1024;
                    _SerialPort1.WriteBufferSize = 512;
                    _SerialPort1.Open();
                }
                catch
                {
                    ErrorMsg = "串口打开失败！";
                    Finger_Data = "";
                    return false;
                }
            #endregion

                // Clearing after the open means only bytes that arrive from this point count
                // toward the 265-byte frame.
                _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
                _SerialPort1.DiscardOutBuffer();

            // No request is written; the method only waits for the device to send a 265-byte
            // frame.
            byte[] Rccv_ary = new byte[265];
            #region 超时判断
            // The time-out counts whole seconds because (int) truncates the elapsed time. With
            // Time_out 5 the loop gives up once 6 seconds have passed, and Time_out 0 allows about
            // one second.
            DateTime Time_start = DateTime.Now;
            TimeSpan Time_cost;
            // The loop spins without sleeping, checking the clock, the disposal flag and the
            // buffered count on each pass.
            while (!_Disposing)
            {
                Time_cost = DateTime.Now - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "指纹提取超时！";
                    _SerialPort1.Close();
                    Finger_Data = "";
                    return false;
                }
                // The read waits until the whole frame is buffered, so a partial frame is never
                // consumed.
                if (_SerialPort1.BytesToRead >= 265)
                {
                    int xq= _SerialPort1.Read(Rccv_ary, 0, 265);
                    break;
                }
            }
            #endregion

            // Starting empty leaves Finger_Data assigned on both branches below; only the success
            // path fills it.
            Finger_Data = "";
            // When disposal ends the wait, this closes the port and returns false with an empty
            // ErrorMsg.
            if (!_Disposing)
            {
                _SerialPort1.Close();
                // Bytes 8 to 263 are the payload: 256 bytes as 512 upper-case hex characters, the
                // length Download_Records_Fingers sends per finger slot. The first 8 bytes and the
                // last byte are dropped.
                for (int i = 8; i < 264; i++)
                {
                    Finger_Data = Finger_Data + Rccv_ary[i].ToString("X2");
                }
                ErrorMsg = "";
                return true;
            }
            else
            {
                _SerialPort1.Close();
                ErrorMsg = "";
                return false;
            }
        }
        #endregion

        #region 棒号提取
        /// <summary>
        /// 棒号提取
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        /// <param name="BarNumber">返回棒号</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Upload_BarNumber(int Time_out, out string ErrorMsg, out string BarNumber)
        {
            #region 串口状态
            // Same open rule as Upload_User_Finger: a port that is already open is reported as an
            // open failure.
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                BarNumber = "";
                return false;
            }
            #endregion

            _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
            _SerialPort1.DiscardOutBuffer();

            // StringToBytes appends its checksum, so the fixed eight-byte request goes out as nine
            // bytes.
            string J1 = "A35C000100000000";
            byte[] J11 = StringToBytes(J1);

            byte[] Rccv_ary;
            // Return is the number of bytes the current step waits for, and Count is the step.
            // Step 0 waits for a 1-byte acknowledgement, step 1 waits for a 13-byte frame, and
            // step 2 sends the closing byte.
            int Return = 0, Count = 0;
            DateTime Time_start = DateTime.Now;
            Return = 1; BarNumber = "";
            // The timer starts before the write and is not reset between steps, so Time_out covers
            // the acknowledgement and the frame together.
            _SerialPort1.Write(J11, 0, J11.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "读取棒号超时！";
                    BarNumber = "";
                    _SerialPort1.Close();
                    return false;
                }
                // Step 0 consumes exactly one byte; the 13-byte frame is left in the buffer for
                // step 1 even if it has already arrived.
                if (Count == 0)
                {
                    if (_SerialPort1.BytesToRead >= Return)
                    {
                        Rccv_ary = new byte[Return];
                        _SerialPort1.Read(Rccv_ary, 0, Return);
                        // Any acknowledgement other than 00 ends the call with the receive-error
                        // message.
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            BarNumber = "";
                            _SerialPort1.Close();
                            return false;
                        }
                        // From here the loop waits for 13 bytes.
                        Return = 13;
                        Count = 1;
                    }
                }
                else if (Count == 1)
                {
                    if (_SerialPort1.BytesToRead >= Return)
                    {
                        Rccv_ary = new byte[Return];
                        _SerialPort1.Read(Rccv_ary, 0, Return);
                        BarNumber = "";
                        // Bytes 8 to 11 become the bar number as eight hex digits, the same
                        // offsets Reader_Open uses for the card number.
                        for (int i =8; i <12; i++)
                        {
                            BarNumber = BarNumber + Rccv_ary[i].ToString("X2");
                        }
                        Count = 2;
                    }
                }
                else if (Count == 2)
                {
                    // Leftover input is cleared before the single 00 byte is sent, and the loop
                    // then ends without waiting for any reply.
                    _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
                    _SerialPort1.DiscardOutBuffer();
                    _SerialPort1.Write(new byte[1] { 0X00 }, 0, 1);

                    break;
                }
            }
            // Every exit after the open closes the port, so the next operation can reopen it.
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion

        #region 巡更记录提取
        /// <summary>
        /// 巡更记录提取
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        /// <param name="List_DeviceData_Ls">巡更记录</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Upload_PatrolData(int Time_out, out string ErrorMsg, out List<Class_DeviceData_Senior> List_DeviceData_Ls)
        {
            // Records accumulate here across packets. Every return after a successful open hands
            // this list back, so a time-out or receive error still returns the records parsed
            // before it.
            List<Class_DeviceData_Senior> _List_DeviceData_Ls = new List<Class_DeviceData_Senior>();
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                List_DeviceData_Ls = _List_DeviceData_Ls;
                return false;
            }
            #endregion

            // Clearing the buffers here keeps stale input from being taken as the acknowledgement.
            _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
            _SerialPort1.DiscardOutBuffer();

            string J1 = "A15E000100000000"; byte[] J11 = StringToBytes(J1);

            byte[] Rccv_ary;
            int Return = 0;
            // Return is the step and Count is the number of bytes awaited. Step 0 waits for a
            // 1-byte acknowledgement, step 1 for an 8-byte packet header and step 2 for the packet
            // body. Step 3 answers and then either finishes or loops back to step 1.
            int Count = 0, Packet_Total = 0, Packet_Count = 0, Datalen = 0;

            DateTime Time_start = DateTime.Now;
            Count = 1;
            // After this request, the only bytes this method writes are the single 00 bytes sent
            // in step 3.
            _SerialPort1.Write(J11, 0, J11.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "读取记录超时！";
                    _SerialPort1.Close();
                    List_DeviceData_Ls = _List_DeviceData_Ls;
                    return false;
                }

                // Each step checks BytesToRead first, so it reads only once its whole block is
                // buffered.
                if (Return == 0)
                {
                    if (_SerialPort1.BytesToRead >= Count)
                    {
                        Rccv_ary = new byte[Count];
                        _SerialPort1.Read(Rccv_ary, 0, Count);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            List_DeviceData_Ls = _List_DeviceData_Ls;
                            return false;
                        }
                        // After the acknowledgement, every packet begins with an 8-byte header.
                        Count = 8;
                        Return = 1;
                    }
                }
                else if (Return == 1)
                {
                    if (_SerialPort1.BytesToRead >= Count)
                    {
                        Rccv_ary = new byte[Count];
                        _SerialPort1.Read(Rccv_ary, 0, Count);
                        // Header bytes 2-3, 4-5 and 6-7 are read as big-endian 16-bit values by
                        // joining their hex digits; for example, 01 40 gives "0140", which is 320.
                        // They go into Packet_Total, Packet_Count and Datalen, and bytes 0-1 are
                        // not parsed.
                        Packet_Total = int.Parse(Rccv_ary[2].ToString("X2") + Rccv_ary[3].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                        Packet_Count = int.Parse(Rccv_ary[4].ToString("X2") + Rccv_ary[5].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                        Datalen = int.Parse(Rccv_ary[6].ToString("X2") + Rccv_ary[7].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                        // One byte beyond Datalen is read with the body and is not parsed.
                        Count = Datalen + 1;
                        Return = 2;
                    }
                }
                else if (Return == 2)
                {
                    if (_SerialPort1.BytesToRead >= Count)
                    {
                        Rccv_ary = new byte[Count];
                        _SerialPort1.Read(Rccv_ary, 0, Count);
                        // A body length of 0 leaves only that extra byte, so the packet adds no
                        // records.
                        if (Count == 1)
                        {
                        }
                        else
                        {
                            // Each 16-byte slice is one record. Datalen is taken as a multiple of
                            // 16; a remainder makes the last slice reach past the array and throw.
                            for (int i = 0; i < Datalen; i += 16)
                            {
                                Class_DeviceData_Senior temp_DeviceData = new Class_DeviceData_Senior();
                                // The time fields are stored last to first, from byte i+5 down to
                                // byte i. Each byte's two hex digits are used as the digits of
                                // year, month, day, hour, minute and second, with "20" before the
                                // year, giving yyyy-MM-dd HH:mm:ss.
                                temp_DeviceData.Patrol_Time = "20" + Rccv_ary[i + 5].ToString("X2") + "-" + Rccv_ary[i + 4].ToString("X2") + "-" + Rccv_ary[i + 3].ToString("X2") + " " + Rccv_ary[i + 2].ToString("X2") + ":" + Rccv_ary[i + 1].ToString("X2") + ":" + Rccv_ary[i + 0].ToString("X2");
                                temp_DeviceData.Patrol_CardNumber = Rccv_ary[i + 6].ToString("X2") + Rccv_ary[i + 7].ToString("X2") + Rccv_ary[i + 8].ToString("X2") + Rccv_ary[i + 9].ToString("X2");
                                // User, event and state numbers are single bytes, turned into
                                // 0-255 by the hex round trip.
                                temp_DeviceData.Patrol_UserNumber = int.Parse(Rccv_ary[i + 10].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                                temp_DeviceData.Patrol_EventNumber = int.Parse(Rccv_ary[i + 11].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                                temp_DeviceData.Patrol_EventStateNumber = int.Parse(Rccv_ary[i + 12].ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                                // The value field is bytes 13 and 14 as four hex digits, a dot,
                                // then byte 15 as two digits; for example, 01 23 45 gives
                                // "0123.45".
                                temp_DeviceData.Patrol_EnterValue = Rccv_ary[i + 13].ToString("X2") + Rccv_ary[i + 14].ToString("X2") + "." + Rccv_ary[i + 15].ToString("X2");
                                _List_DeviceData_Ls.Add(temp_DeviceData);
                            }
                        }
                        // The packet's records are added before it is answered, so the list holds
                        // them even if a later packet fails.
                        Return = 3;
                    }
                }
                else if (Return == 3)
                {
                    // Every packet, including the last, is answered with a single 00 byte after
                    // leftover input is cleared.
                    _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
                    _SerialPort1.DiscardOutBuffer();
                    _SerialPort1.Write(new byte[1] { 0X00 }, 0, 1);
                    // Packet indexes start at 0, so with a total of 3 the loop ends after the
                    // packet numbered 2.
                    if (Packet_Total - 1 == Packet_Count)
                    {
                        break;
                    }
                    // The next packet starts with another 8-byte header.
                    Count = 8;
                    Return = 1;
                    // The timer restarts for each later packet, so Time_out limits each packet and
                    // not the whole upload. The first packet shares one timer with the initial
                    // acknowledgement.
                    Time_start = DateTime.Now;
                }
            }

            // Reached after the last packet or when disposal ends the loop.
            _SerialPort1.Close();
            ErrorMsg = "";
            List_DeviceData_Ls = _List_DeviceData_Ls;
            // Disposal ends the upload early: false with an empty ErrorMsg and the records so far.
            return !_Disposing;
        }
        #endregion

        #region 下载字库
        /// <summary>
        /// 下载字库
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="FilePath">路径文件名</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_WordStock(int Time_out, string FilePath, out string ErrorMsg)
        {
            #region 串口状态
            // Same open rule as the other operations: a port that is already open is reported as
            // an open failure.
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // A missing or unreadable file throws out of this method, after the port is closed; it
            // is not reported through ErrorMsg.
            FileStream FistrFilestream;
            try
            {
                FistrFilestream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                _SerialPort1.Close();
                throw;
            }
            BinaryReader Searchbinaryreader = new BinaryReader(FistrFilestream);
            // The whole file is loaded into memory at once.
            int length = (int)FistrFilestream.Length;
            byte[] Checkbyte = new byte[length];
            Searchbinaryreader.Read(Checkbyte, 0, length);
            Searchbinaryreader.Close();
            FistrFilestream.Close();

            // J1 is rebuilt from scratch for each packet.
            string J1 = "";
            DateTime Time_start; DateTime Time_end; TimeSpan Time_cost;
            // Exactly 1024 packets of 256 bytes are sent, covering the first 262,144 bytes. A
            // shorter file is padded with 00, and any bytes past that point are not sent.
            for (int j = 0; j < 1024; j++)
            {
                // Stopping on disposal closes the port and returns false with an empty message.
                if (_Disposing)
                {
                    _SerialPort1.Close();
                    ErrorMsg = "";
                    return false;
                }
                // 0400 and 0100 are the hex forms of 1024 and 256, this loop's packet count and
                // size. The index j goes between them as four hex digits; for example, packet 26
                // is "001A".
                J1 = "B04F0400" + j.ToString("X4") + "0100";
                for (int i = j * 256; i < (j * 256) + 256; i++)
                {
                    if (i > (length - 1))
                    {
                        J1 = J1 + "00";
                    }
                    else
                    {
                        J1 = J1 + Checkbyte[i].ToString("X2");
                    }
                }

                // The 8 header bytes and 256 data bytes become 264 bytes, plus the checksum, so
                // 265 bytes are written.
                byte[] J11 = StringToBytes(J1);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
                _SerialPort1.DiscardOutBuffer();
                // Each packet waits 300 ms after the buffers are cleared. Over 1024 packets, these
                // pauses alone add up to more than five minutes.
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J11, 0, J11.Length);
                // The timer starts before the pause, so the 300 ms counts against each packet's
                // Time_out.
                while (!_Disposing)
                {
                    Time_end = DateTime.Now;
                    Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载字库超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    // A single 00 byte acknowledges the packet and moves on to the next. Any other
                    // byte stops the download with the receive-error message.
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        byte[] Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        break;
                    }
                }
            }
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion

        #region 下载校时
        /// <summary>
        /// 下载校时
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="Time">时间</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_CalibrationTime(int Time_out,string Time, out string ErrorMsg)
        {
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // Characters 2 to 13 of Time must be hex digits. They become six bytes, which matches
            // the 0006 that ends the fixed header. A string shorter than 14 characters makes
            // Substring throw out of the method.
            string J = "B748000100000006" + Time.Substring(2, 12); byte[] J1 = StringToBytes(J);

            // The timer starts before the buffers are cleared and the frame is written.
            DateTime Time_start = DateTime.Now;
            _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
            _SerialPort1.DiscardOutBuffer();
            _SerialPort1.Write(J1, 0, J1.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "校时超时！";
                    _SerialPort1.Close();
                    return false;
                }
                // One 00 byte means success, and the loop ends so the port can be closed.
                if (_SerialPort1.BytesToRead >= 1)
                {
                    byte[] Rccv_ary = new byte[1];
                    _SerialPort1.Read(Rccv_ary, 0, 1);
                    if (Rccv_ary[0].ToString("X2") != "00")
                    {
                        ErrorMsg = "数据接收异常！";
                        _SerialPort1.Close();
                        return false;
                    }
                    break;
                }
            }
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion

        #region 下载机器信息
        /// <summary>
        /// 下载机器信息
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="CompanyName">公司名称</param>
        /// <param name="DeviceName">机器名称</param>
        /// <param name="DeviceNumber">机号</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_DeviceInformation(int Time_out, string CompanyName, string DeviceName, string DeviceNumber, out string ErrorMsg)
        {
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // Names are encoded with Encoding.Default, so the bytes sent depend on the runtime's
            // default encoding.
            byte[] CompanyName_Byte = System.Text.Encoding.Default.GetBytes(CompanyName);
            byte[] DeviceName_Byte = System.Text.Encoding.Default.GetBytes(DeviceName);
            // Must contain only decimal digits. PadLeft does not shorten, so only the first 8
            // characters are used. A non-digit makes Convert.ToInt32 throw, after the port is
            // closed.
            DeviceNumber = DeviceNumber.PadLeft(8, '0');
            // J collects the whole frame as hex text, and J2 builds each field before it is
            // appended.
            string J = "B847000100000080"; string J2 = "";
            for (int i = 0; i < CompanyName_Byte.Length; i++)
            {
                J2 += CompanyName_Byte[i].ToString("X2");
            }
            // The company name field is fixed at 32 bytes: its hex is zero-padded or cut to 64
            // digits. A longer name loses its trailing bytes, even in the middle of a multi-byte
            // character.
            J = J + J2.PadRight(64, '0').Substring(0, 64);
            J2 = "";
            for (int i = 0; i < DeviceName_Byte.Length; i++)
            {
                J2 += DeviceName_Byte[i].ToString("X2");
            }
            // The device name field is fixed at 16 bytes in the same way.
            J = J + J2.PadRight(32, '0').Substring(0, 32);
            J2 = "";
            for (int i = 0; i < 8; i++)
            {
                try
                {
                    // Each decimal digit becomes one hex nibble, so "123", padded to "00000123",
                    // is sent as bytes 00 00 01 23.
                    J2 += Convert.ToInt32(DeviceNumber.Substring(i, 1)).ToString("X");
                }
                catch
                {
                    _SerialPort1.Close();
                    throw;
                }
            }
            J = J + J2;
            J2 = "";
            // 152 zero digits add 76 empty bytes, bringing the body to 32 + 16 + 4 + 76 = 128
            // bytes, which is the 0080 that ends the header.
            J2 = J2.PadRight(152, '0');
            J = J + J2;

            // The 8-byte header, the 128-byte body and the checksum make 137 bytes.
            byte[] J1 = StringToBytes(J); 
            DateTime Time_start = DateTime.Now;
            _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
            _SerialPort1.DiscardOutBuffer();
            _SerialPort1.Write(J1, 0, J1.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "下载机器信息超时！";
                    _SerialPort1.Close();
                    return false;
                }
                if (_SerialPort1.BytesToRead >= 1)
                {
                    byte[] Rccv_ary = new byte[1];
                    _SerialPort1.Read(Rccv_ary, 0, 1);
                    if (Rccv_ary[0].ToString("X2") != "00")
                    {
                        ErrorMsg = "数据接收异常！";
                        _SerialPort1.Close();
                        return false;
                    }
                    break;
                }
            }
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion

        #region 下载删除记录
        /// <summary>
        /// 下载删除记录
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_DeleteRecords(int Time_out, out string ErrorMsg)
        {
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // The fixed request has no body; with the checksum it is nine bytes.
            string J = "A25D000100000000"; byte[] J1 = StringToBytes(J);

            DateTime Time_start = DateTime.Now;
            _SerialPort1.DiscardInBuffer();                         //收发缓冲区中的数据 
            _SerialPort1.DiscardOutBuffer();
            _SerialPort1.Write(J1, 0, J1.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                if ((int)Time_cost.TotalSeconds > Time_out)
                {
                    ErrorMsg = "删除数据超时！";
                    _SerialPort1.Close();
                    return false;
                }
                if (_SerialPort1.BytesToRead >= 1)
                {
                    byte[] Rccv_ary = new byte[1];
                    _SerialPort1.Read(Rccv_ary, 0, 1);
                    if (Rccv_ary[0].ToString("X2") != "00")
                    {
                        ErrorMsg = "数据接收异常！";
                        _SerialPort1.Close();
                        return false;
                    }
                    break;
                }
            }
            _SerialPort1.Close();
            // Disposal ends the wait without an acknowledgement.
            bool Acknowledged = !_Disposing;

            // The port is already closed, but the call blocks 2 seconds more while it still holds
            // the instance lock, so any operation queued on this instance waits too.
            System.Threading.Thread.Sleep(2000);

            ErrorMsg = "";
            return Acknowledged;
        }
        #endregion

        #region 下载档案
        /// <summary>
        /// 下载档案
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="Object_User">人员object对象</param>
        /// <param name="Object_Place">地点object对象</param>
        /// <param name="Object_Event">事件object对象</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_Records_Fingers(int Time_out, object Object_User, object Object_Place, object Object_Event, out string ErrorMsg)
        {
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // The three arguments must be List<Class_DownUser>, List<Class_DownPlace> and
            // List<Class_DownEvent>. Any other type makes these casts throw out of the method.
            List<Class_DownUser> List_User = (List<Class_DownUser>)Object_User;
            List<Class_DownPlace> List_Place = (List<Class_DownPlace>)Object_Place;
            List<Class_DownEvent> List_Event = (List<Class_DownEvent>)Object_Event;
            int Num = 0, User_Count = 0, Packet_Total = 0, Packet_Count = 0, Datalen = 0, Data_Total = 0;
            // Here Packet_Total holds the event count and Data_Total the place count. Packet_Count
            // starts at 0 and goes up by one for each acknowledged data packet.
            User_Count = List_User.Count; Data_Total = List_Place.Count; Packet_Total = List_Event.Count;

            string J = "B14E";
            Num = 1; Datalen = 6;
            // The opening frame has a 6-byte body: the user, place and event counts as 16-bit
            // values. Example: 20 users, 10 places and 5 events give 0014 000A 0005 after the
            // header.
            J = J + Num.ToString("X4") + Packet_Count.ToString("X4") + Datalen.ToString("X4") + User_Count.ToString("X4") + Data_Total.ToString("X4") + Packet_Total.ToString("X4");
            byte[] J1 = StringToBytes(J);

            byte[] Rccv_ary;
            DateTime Time_start = DateTime.Now;
            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();
            _SerialPort1.Write(J1, 0, J1.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                // This first acknowledgement has a fixed 8-second limit, whatever Time_out is.
                if ((int)Time_cost.TotalSeconds > 8)
                {
                    ErrorMsg = "下载档案超时！";
                    _SerialPort1.Close();
                    return false;
                }
                if (_SerialPort1.BytesToRead >= 1)
                {
                    Rccv_ary = new byte[1];
                    _SerialPort1.Read(Rccv_ary, 0, 1);
                    if (Rccv_ary[0].ToString("X2") != "00")
                    {
                        ErrorMsg = "数据接收异常！";
                        _SerialPort1.Close();
                        return false;
                    }
                    break;
                }
            }


            //下载人员
            Num = (int)Math.Ceiling((double)User_Count / 16);
            // Users go 16 per packet, rounded up, so 20 users make 2 packets and an empty list
            // sends none. The loop also stops between packets once the disposal flag is set.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                // Every packet but the last is full at 256 bytes. The last one holds the rest at
                // 16 bytes per user; for example, (20 - 16) * 16 = 64.
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (User_Count - Number * 16) * 16;
                }
                // Each data header is the fixed prefix, then the packet count, this packet's index
                // and the body length, each as four hex digits.
                J = "B24D" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                // i runs over this packet's 16 slots and stops at the end of the list.
                for (int i = Number * 16; i < (Number + 1) * 16; i++)
                {
                    if (i > (User_Count - 1))
                    {
                        break;
                    }
                    // Each user record is 16 bytes: a one-byte number, 11 bytes of name and 4
                    // bytes of card. User_Number must be 0-255, because X2 writes more digits for
                    // larger values and shifts every later field.
                    J2 = J2 + List_User[i].User_Number.ToString("X2");

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_User[i].User_Name);
                    // Names longer than 11 encoded bytes are cut; shorter ones are zero-filled to
                    // 22 hex digits.
                    int Num_A1 = Byte_A1.Length > 11 ? 11 : Byte_A1.Length;
                    string User_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        User_Name = User_Name + Byte_A1[j].ToString("X2");
                    }
                    User_Name = User_Name.PadRight(22, '0');
                    J2 = J2 + User_Name;

                    // User_Card is copied as is, so it must already be eight hex digits. An empty
                    // card is sent as four zero bytes.
                    if (string.IsNullOrEmpty(List_User[i].User_Card))
                    {
                        J2 = J2 + "00000000";
                    }
                    else
                    {
                        J2 = J2 + List_User[i].User_Card;
                    }
                }
                // StringToBytes adds the checksum, so a full user packet is 8 + 256 + 1 = 265
                // bytes.
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                // As in Download_WordStock, the timer started before this 300 ms pause, so the
                // pause counts against Time_out.
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        // The counter goes up only after a 00 acknowledgement.
                        Packet_Count++;
                        break;
                    }
                }
            }

            //下载地点
            Num = (int)Math.Ceiling((double)Data_Total / 4);
            // Places go 4 per packet, so 10 places give 3 packets, and the last holds (10 - 8) *
            // 64 = 128 bytes.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (Data_Total - Number * 4) * 64;
                }
                J = "B34C" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                for (int i = Number * 4; i < (Number + 1) * 4; i++)
                {
                    if (i > (Data_Total - 1))
                    {
                        break;
                    }
                    // A place record is 64 bytes when Place_Card is eight hex digits: 4 bytes of
                    // card, 26 of name, 30 of event numbers, 2 of place number and 2 zero bytes.
                    // Place_Card is copied as given.
                    J2 = J2 + List_Place[i].Place_Card;

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_Place[i].Place_Name); ;
                    int Num_A1 = Byte_A1.Length > 26 ? 26 : Byte_A1.Length;
                    string Place_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        Place_Name = Place_Name + Byte_A1[j].ToString("X2");
                    }
                    Place_Name = Place_Name.PadRight(52, '0');
                    J2 = J2 + Place_Name;

                    // A place with no event numbers of its own gets the numbers of the first 30
                    // events in List_Event, one byte each, zero-filled to 30 bytes.
                    if (string.IsNullOrEmpty(List_Place[i].Place_EventNumber))
                    {
                        string Event_Number = "";
                        Num_A1 = List_Event.Count > 30 ? 30 : List_Event.Count;
                        for (int j = 0; j < Num_A1; j++)
                        {
                            Event_Number = Event_Number + List_Event[j].Event_Number.ToString("X2");
                        }
                        Event_Number = Event_Number.PadRight(60, '0');

                        J2 = J2 + Event_Number;
                    }
                    else
                    {
                        // A given list is copied as hex text and only padded, never cut, so it
                        // must be at most 60 digits to keep the record at 64 bytes.
                        string Event_Number = List_Place[i].Place_EventNumber;
                        Event_Number = Event_Number.PadRight(60, '0');
                        J2 = J2 + Event_Number;
                    }

                    // Place_Number is written as four hex digits (two bytes), followed by two zero
                    // bytes.
                    J2 = J2 + List_Place[i].Place_Number.ToString("X4") + "0000";
                }
                // The whole packet is converted at once after all its records are appended.
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }
            }

            //下载事件
            Num = (int)Math.Ceiling((double)Packet_Total / 2);
            // Events go 2 per packet at 128 bytes each, so 5 events give 3 packets, and the last
            // holds (5 - 4) * 128 = 128 bytes.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (Packet_Total - Number * 2) * 128;
                }
                J = "B44B" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                for (int i = Number * 2; i < (Number + 1) * 2; i++)
                {
                    if (i > (Packet_Total - 1))
                    {
                        break;
                    }
                    // Each event record holds one byte of number, 32 bytes of name and five
                    // 19-byte state fields: 1 + 32 + 95 = 128.
                    J2 = J2 + List_Event[i].Event_Number.ToString("X2");

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_Event[i].Event_Name);
                    int Num_A1 = Byte_A1.Length > 32 ? 32 : Byte_A1.Length;
                    string Event_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        Event_Name = Event_Name + Byte_A1[j].ToString("X2");
                    }
                    Event_Name = Event_Name.PadRight(64, '0');
                    J2 = J2 + Event_Name;

                    // The states come from Event_State1 to Event_State5 in order. Each is cut to
                    // 19 encoded bytes or zero-filled to 38 hex digits.
                    for (int k = 1; k <= 5; k++)
                    {
                        string Event_Status = "", Event_Timestr = "";
                        switch (k)
                        {
                            case 1: Event_Timestr = List_Event[i].Event_State1; break;
                            case 2: Event_Timestr = List_Event[i].Event_State2; break;
                            case 3: Event_Timestr = List_Event[i].Event_State3; break;
                            case 4: Event_Timestr = List_Event[i].Event_State4; break;
                            case 5: Event_Timestr = List_Event[i].Event_State5; break;
                        }
                        byte[] Byte_A2 = System.Text.Encoding.Default.GetBytes(Event_Timestr);
                        int Num_A2 = Byte_A2.Length > 19 ? 19 : Byte_A2.Length;
                        for (int j = 0; j < Num_A2; j++)
                        {
                            Event_Status = Event_Status + Byte_A2[j].ToString("X2");
                        }
                        Event_Status = Event_Status.PadRight(38, '0');
                        J2 = J2 + Event_Status;
                    }
                }
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }
            }

            //下载指纹
            Num = User_Count * 4;
            // There are four fingerprint packets per user, one per finger slot: cnt2 is the user
            // index and cnt1 the slot, 0-3. With 3 users there are 12 packets, and packet 5
            // carries user 1, slot 1.
            int cnt1 = 0, cnt2 = 0;
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                // Every fingerprint packet declares a full 256-byte body.
                Datalen = 256;
                // The header carries User_Count * 4 as the packet count, so the device gets the
                // full total with the first fingerprint packet.
                J = "B946" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                if(cnt1==0)
                {
                    // An empty slot is sent as 512 zero digits. A stored template is upper-cased
                    // and copied as is, so it must be exactly 512 hex digits, the length
                    // Upload_User_Finger returns.
                    if (string.IsNullOrEmpty(List_User[cnt2].User_Finger1))
                    {
                        J2 = J2.PadRight(512, '0');
                    }
                    else
                    {
                        J2 = List_User[cnt2].User_Finger1.ToUpper();
                    }
                }
                else if (cnt1 == 1)
                {
                    if (string.IsNullOrEmpty(List_User[cnt2].User_Finger2))
                    {
                        J2 = J2.PadRight(512, '0');
                    }
                    else
                    {
                        J2 = List_User[cnt2].User_Finger2.ToUpper();
                    }
                }
                else if (cnt1 == 2)
                {
                    if (string.IsNullOrEmpty(List_User[cnt2].User_Finger3))
                    {
                        J2 = J2.PadRight(512, '0');
                    }
                    else
                    {
                        J2 = List_User[cnt2].User_Finger3.ToUpper();
                    }
                }
                else if (cnt1 == 3)
                {
                    if (string.IsNullOrEmpty(List_User[cnt2].User_Finger4))
                    {
                        J2 = J2.PadRight(512, '0');
                    }
                    else
                    {
                        J2 = List_User[cnt2].User_Finger4.ToUpper();
                    }
                }
                J = J + J2;
                // A full packet is 8 header bytes, 256 template bytes and the checksum: 265 bytes.
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }

                // After slot 3, cnt1 wraps to 0 and cnt2 moves to the next user, so users are sent
                // in list order with four slots each.
                if(cnt1==3)
                {
                    cnt1 = 0;
                    cnt2++;
                }
                else
                {
                    cnt1++;
                }
            }

            // Reached after the last fingerprint acknowledgement, or early on disposal, because
            // each section's loop also checks the flag.
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion

        #region 下载档案
        /// <summary>
        /// 下载档案
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="Object_User">人员object对象</param>
        /// <param name="Object_Place">地点object对象</param>
        /// <param name="Object_Event">事件object对象</param>
        /// <param name="ErrorMsg">输出错误消息</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download_Records(int Time_out, object Object_User, object Object_Place, object Object_Event, out string ErrorMsg)
        {
            #region 串口状态
            try
            {
                _SerialPort1.PortName = _PortName;
                _SerialPort1.DataBits = 8;
                _SerialPort1.StopBits = StopBits.One;
                _SerialPort1.Parity = Parity.None;
                _SerialPort1.BaudRate = _BaudRate;
                _SerialPort1.ReadBufferSize = 1024;
                _SerialPort1.WriteBufferSize = 512;
                _SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            #endregion

            // This method uses the same list arguments, counts and opening frame as
            // Download_Records_Fingers. It sends user, place and event packets but no fingerprint
            // packets.
            List<Class_DownUser> List_User = (List<Class_DownUser>)Object_User;
            List<Class_DownPlace> List_Place = (List<Class_DownPlace>)Object_Place;
            List<Class_DownEvent> List_Event = (List<Class_DownEvent>)Object_Event;
            int Num = 0, User_Count = 0, Packet_Total = 0, Packet_Count = 0, Datalen = 0, Data_Total = 0;
            User_Count = List_User.Count; Data_Total = List_Place.Count; Packet_Total = List_Event.Count;

            string J = "B14E";
            Num = 1; Datalen = 6;
            // Again a 6-byte body of three 16-bit counts, with Packet_Count still 0.
            J = J + Num.ToString("X4") + Packet_Count.ToString("X4") + Datalen.ToString("X4") + User_Count.ToString("X4") + Data_Total.ToString("X4") + Packet_Total.ToString("X4");
            byte[] J1 = StringToBytes(J);

            byte[] Rccv_ary;
            DateTime Time_start = DateTime.Now;
            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();
            _SerialPort1.Write(J1, 0, J1.Length);
            while (!_Disposing)
            {
                DateTime Time_end = DateTime.Now;
                TimeSpan Time_cost = Time_end - Time_start;
                // The opening acknowledgement also has a fixed 8-second limit here.
                if ((int)Time_cost.TotalSeconds > 8)
                {
                    ErrorMsg = "下载档案超时！";
                    _SerialPort1.Close();
                    return false;
                }
                if (_SerialPort1.BytesToRead >= 1)
                {
                    Rccv_ary = new byte[1];
                    _SerialPort1.Read(Rccv_ary, 0, 1);
                    if (Rccv_ary[0].ToString("X2") != "00")
                    {
                        ErrorMsg = "数据接收异常！";
                        _SerialPort1.Close();
                        return false;
                    }
                    break;
                }
            }


            //下载人员
            Num = (int)Math.Ceiling((double)User_Count / 16);
            // 16 users per packet, and the last is sized (User_Count - Number * 16) * 16. For
            // example, 33 users give 3 packets, and the last carries 16 bytes.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (User_Count - Number * 16) * 16;
                }
                // Same header layout: prefix, packet count, index and body length as four hex
                // digits each.
                J = "B24D" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                for (int i = Number * 16; i < (Number + 1) * 16; i++)
                {
                    if (i > (User_Count - 1))
                    {
                        break;
                    }
                    // The same 16-byte user record: a one-byte number, an 11-byte name and a
                    // 4-byte card.
                    J2 = J2 + List_User[i].User_Number.ToString("X2");

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_User[i].User_Name);
                    int Num_A1 = Byte_A1.Length > 11 ? 11 : Byte_A1.Length;
                    string User_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        User_Name = User_Name + Byte_A1[j].ToString("X2");
                    }
                    User_Name = User_Name.PadRight(22, '0');
                    J2 = J2 + User_Name;

                    // An empty card becomes four zero bytes; a non-empty one must already be eight
                    // hex digits.
                    if(string.IsNullOrEmpty(List_User[i].User_Card))
                    {
                        J2 = J2 + "00000000";
                    }
                    else
                    {
                        J2 = J2 + List_User[i].User_Card;
                    }
                }
                // With StringToBytes' checksum, a full packet is 265 bytes.
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }
            }

            //下载地点
            Num = (int)Math.Ceiling((double)Data_Total / 4);
            // 4 places per packet. With exactly 4 places the only packet is also the last, so its
            // length is (4 - 0) * 64 = 256.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (Data_Total - Number * 4) * 64;
                }
                // Same header layout as the user packets.
                J = "B34C" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                for (int i = Number * 4; i < (Number + 1) * 4; i++)
                {
                    if (i > (Data_Total - 1))
                    {
                        break;
                    }
                    J2 = J2 + List_Place[i].Place_Card;

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_Place[i].Place_Name); ;
                    int Num_A1 = Byte_A1.Length > 26 ? 26 : Byte_A1.Length;
                    string Place_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        Place_Name = Place_Name + Byte_A1[j].ToString("X2");
                    }
                    Place_Name = Place_Name.PadRight(52, '0');
                    J2 = J2 + Place_Name;

                    // A place without its own event numbers falls back to the first 30 events of
                    // List_Event.
                    if (string.IsNullOrEmpty(List_Place[i].Place_EventNumber))
                    {
                        string Event_Number = "";
                        Num_A1 = List_Event.Count > 30 ? 30 : List_Event.Count;
                        for (int j = 0; j < Num_A1; j++)
                        {
                            Event_Number = Event_Number + List_Event[j].Event_Number.ToString("X2");
                        }
                        Event_Number = Event_Number.PadRight(60, '0');

                        J2 = J2 + Event_Number;
                    }
                    else
                    {
                        string Event_Number = List_Place[i].Place_EventNumber;
                        Event_Number = Event_Number.PadRight(60, '0');
                        J2 = J2 + Event_Number;
                    }

                    J2 = J2 + List_Place[i].Place_Number.ToString("X4") + "0000";
                }
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }
            }

            //下载事件
            Num = (int)Math.Ceiling((double)Packet_Total / 2);
            // 2 events per packet, so an odd count leaves a single 128-byte record in the last
            // packet.
            for (int Number = 0; Number < Num && !_Disposing; Number++)
            {
                if (Number < (Num - 1))
                {
                    Datalen = 256;
                }
                else
                {
                    Datalen = (Packet_Total - Number * 2) * 128;
                }
                // Same header layout as the user and place packets.
                J = "B44B" + Num.ToString("X4") + Number.ToString("X4") + Datalen.ToString("X4");
                string J2 = "";
                for (int i = Number * 2; i < (Number + 1) * 2; i++)
                {
                    if (i > (Packet_Total - 1))
                    {
                        break;
                    }
                    J2 = J2 + List_Event[i].Event_Number.ToString("X2");

                    byte[] Byte_A1 = System.Text.Encoding.Default.GetBytes(List_Event[i].Event_Name);
                    int Num_A1 = Byte_A1.Length > 32 ? 32 : Byte_A1.Length;
                    string Event_Name = "";
                    for (int j = 0; j < Num_A1; j++)
                    {
                        Event_Name = Event_Name + Byte_A1[j].ToString("X2");
                    }
                    Event_Name = Event_Name.PadRight(64, '0');
                    J2 = J2 + Event_Name;

                    for (int k = 1; k <= 5; k++)
                    {
                        string Event_Status = "", Event_Timestr = "";
                        switch (k)
                        {
                            case 1: Event_Timestr = List_Event[i].Event_State1; break;
                            case 2: Event_Timestr = List_Event[i].Event_State2; break;
                            case 3: Event_Timestr = List_Event[i].Event_State3; break;
                            case 4: Event_Timestr = List_Event[i].Event_State4; break;
                            case 5: Event_Timestr = List_Event[i].Event_State5; break;
                        }
                        byte[] Byte_A2 = System.Text.Encoding.Default.GetBytes(Event_Timestr);
                        int Num_A2 = Byte_A2.Length > 19 ? 19 : Byte_A2.Length;
                        for (int j = 0; j < Num_A2; j++)
                        {
                            Event_Status = Event_Status + Byte_A2[j].ToString("X2");
                        }
                        Event_Status = Event_Status.PadRight(38, '0');
                        J2 = J2 + Event_Status;
                    }
                }
                // Five state fields of 38 digits follow the 66-digit number and name, so each
                // record adds 256 hex digits.
                J = J + J2;
                J1 = StringToBytes(J);
                Time_start = DateTime.Now;
                _SerialPort1.DiscardInBuffer();
                _SerialPort1.DiscardOutBuffer();
                System.Threading.Thread.Sleep(300);
                _SerialPort1.Write(J1, 0, J1.Length);
                while (!_Disposing)
                {
                    DateTime Time_end = DateTime.Now;
                    TimeSpan Time_cost = Time_end - Time_start;
                    if ((int)Time_cost.TotalSeconds > Time_out)
                    {
                        ErrorMsg = "下载档案超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    if (_SerialPort1.BytesToRead >= 1)
                    {
                        Rccv_ary = new byte[1];
                        _SerialPort1.Read(Rccv_ary, 0, 1);
                        if (Rccv_ary[0].ToString("X2") != "00")
                        {
                            ErrorMsg = "数据接收异常！";
                            _SerialPort1.Close();
                            return false;
                        }
                        Packet_Count++;
                        break;
                    }
                }
            }

            // With no fingerprint phase, the port closes right after the last event
            // acknowledgement.
            _SerialPort1.Close();
            ErrorMsg = "";
            // Disposal ends the wait early: false with an empty ErrorMsg.
            return !_Disposing;
        }
        #endregion
    }
}

/*
 * Drives a card reader over a serial port using a framed request and acknowledge protocol. It can
 * send the reader a reader number with a server IPv4 address and port, set the reader's clock,
 * delete its stored records, read back its reader number, and pull every stored card record. Each
 * of the five exchange methods takes the object's lock, opens the shared SerialPort with 8-N-1
 * settings and sends a request. It then steps through a DataIndex state machine that waits for
 * fixed-size replies through ReadBytes, checks them with Crc8, answers with acknowledge frames and
 * closes the port. Every frame is an 11-byte header built as hex text and converted by
 * StringToBytes, a CRC byte over that header, a payload, and a second CRC that continues from the
 * header CRC. Results stay in fields read through GetReaderNum, GetListDeviceData and GetErrorMsg
 * after the call returns, and Dispose raises a volatile flag that stops a running loop.
 */
using System;
using System.Collections.Generic;
using Patrol.Base;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net;
using System.Runtime.CompilerServices;
using Patrol.Model;

namespace Patrol.Func
{
    /// <summary>

    /// 巡更读卡器串口通讯操作类

    /// </summary>

    public class Class_Communication_Distance : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused. Each exchange method reapplies the port
        /// name, 8-N-1 framing, baud rate and buffer sizes, opens the port, and closes it again on
        /// its return paths.
        /// </summary>
        SerialPort _SerialPort1 = null;
        /// <summary>
        /// Baud rate copied onto the port before each Open.
        /// </summary>
        int _BaudRate = 0;
        string _PortName = "";
        /// <summary>
        /// Reply timeout in whole seconds, used by ReadBytes; both constructors replace the default
        /// 3 with their argument.
        /// </summary>
        int _TimeOut = 3;
        /// <summary>
        /// Set by Dispose from any thread; volatile so the polling loops in ReadBytes and the
        /// exchange methods see the change while another thread holds the lock.
        /// </summary>
        volatile bool _Disposing = false;
        /// <summary>
        /// Last complete reply. ReadBytes replaces it with a new array of exactly the requested
        /// length, so callers can index from its end, e.g. Length - 1 is the trailing CRC byte.
        /// </summary>
        byte[] _BytesReceive = null;
        /// <summary>
        /// Optional form that gets one progress line per card record in UploadReaderData; null when
        /// the three-argument constructor is used.
        /// </summary>
        FrmSj_Sc _Frm = null;
        

        /// <summary>
        /// Set only by UploadReaderInfor, as eight hex digits, once its configuration reply passes
        /// both CRC checks; empty until then.
        /// </summary>
        string _ReaderNum = "";       //读卡器编号
        /// <summary>
        /// Written on failure paths only. A successful call does not clear it, so it is meaningful
        /// only right after a call returned false.
        /// </summary>
        string _ErrorMsg = "";        // 错误信息
        /// <summary>
        /// Replaced by a new list each time UploadReaderData opens the port; null before the first
        /// such call.
        /// </summary>
        List<Class_DeviceData_3000EF> _ListDeviceData = null;   //上传数据


        
#region "构造函数"
        /// <summary>
        /// Stores the port settings only. The port is not opened until an exchange method runs, so
        /// a wrong port name shows up there as a false return with the open-failure message.
        /// </summary>
        public Class_Communication_Distance(string PortName, int BaudRate,int TimeOutSecond)
        {
            _PortName = PortName;
            _BaudRate = BaudRate;
            _TimeOut = TimeOutSecond;
            _SerialPort1 = new SerialPort();
            _Frm = null;
        }

        /// <summary>
        /// Same as the three-argument form, plus a form that UploadReaderData notifies for each
        /// record it accepts.
        /// </summary>
        public Class_Communication_Distance(string PortName, int BaudRate, int TimeOutSecond, FrmSj_Sc Ls_frm)
        {
            _PortName = PortName;
            _BaudRate = BaudRate;
            _TimeOut = TimeOutSecond;
            _SerialPort1 = new SerialPort();
            _Frm = Ls_frm;
        }

#endregion

        #region "释放一次性对象"
        /// <summary>
        /// Raises the stop flag, releases the port when no exchange holds the lock, and suppresses
        /// the finalizer.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            // The flag is raised before the lock is tried so that an exchange already inside the
            // lock leaves its loop at the next check.
            _Disposing = true;
            // A call still running holds this object's lock. It sees the flag and closes the port
            // itself, so the port is not closed under it.
            if (!System.Threading.Monitor.TryEnter(this))
                return;
            // Reached only when TryEnter got the lock, so no exchange method is using the port at
            // this point. The lock is released right after the port is disposed.
            if(_SerialPort1.IsOpen)
              _SerialPort1.Close();
            _SerialPort1.Dispose();
            System.Threading.Monitor.Exit(this);
        }
        /// <summary>
        /// Runs the same shutdown path as Dispose when the object was never disposed explicitly.
        /// </summary>
        ~Class_Communication_Distance()
        {
            Dispose(false);
        }
        #endregion


        #region "私有方法-16进制数转bytes数组"
        /// <summary>
        /// Turns a hex string into bytes two characters at a time, e.g. "0001" gives {0x00, 0x01}
        /// and "A1" gives {0xA1}. An odd-length string makes Substring throw on the last single
        /// character, a non-hex pair makes int.Parse throw a FormatException, and an empty string
        /// gives an empty array.
        /// </summary>
        private byte[] StringToBytes(string ML)
        {
            byte[] bytes = new byte[ML.Length / 2];
            int index = 0;
            int one = 0;

            while (ML.Length > 0)
            {
                one = int.Parse(ML.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                bytes[index] = (byte)one;
                ML = ML.Substring(2, ML.Length - 2);
                index++;
            }
            return bytes;
        }
        

        #endregion

        #region "私有方法-数据校验"

        /// <summary>
        /// Bitwise CRC-8 that shifts right with the polynomial 0x8C, so bits are taken
        /// least-significant first; for example Crc8(0, {0x01}, 1) returns 0x5E. The running value
        /// is the only state, so seeding with an earlier result continues that CRC: Crc8(Crc8(0,
        /// a), b) equals the CRC of a followed by b. The frames rely on this to chain the payload
        /// CRC onto the header CRC. Only the first len bytes of ptr are used, and the result is
        /// always 0 to 255.
        /// </summary>
        private int Crc8(byte firstbyte, byte[] ptr, int len)
        {
            byte crc = firstbyte;
            int i;
            for (int j = 0; j < len; j++)
            {
                crc = (byte)(crc ^ ptr[j]);
                for (i = 0; i < 8; i++)
                {
                    // When the low bit is set, the polynomial is folded in after the shift;
                    // otherwise the value only shifts right.
                    if ((crc & 0x01) == 1)
                    {
                        crc = (byte)((crc >> 1) ^ 0x8c);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }


        #endregion

        /// <summary>
        /// 获取读卡器编号
        /// </summary>
        /// <returns></returns>
        public string GetReaderNum()
        {
            // Returns the empty string until UploadReaderInfor has read a configuration record.
            return _ReaderNum;
        }

        /// <summary>
        /// 获取巡更数据集合
        /// </summary>
        /// <returns></returns>
        public List<Class_DeviceData_3000EF> GetListDeviceData()
        {
            // Returns the field itself, so a later UploadReaderData call replaces the list this
            // hands out.
            return _ListDeviceData;
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <returns></returns>
        public string GetErrorMsg()
        {
            return _ErrorMsg;
        }


        /// <summary>
        /// Busy-waits until the driver buffer holds at least NumToRead bytes, then reads exactly
        /// that many into a new _BytesReceive and returns true. Any bytes beyond that count stay in
        /// the driver buffer for the next call. Returns false on timeout or when Dispose raises the
        /// stop flag, and every caller then reports a timeout.
        /// </summary>
        private bool ReadBytes(int NumToRead)
        {
            DateTime beg_t=DateTime.Now;

            while (!_Disposing)
            {
                DateTime end_t=DateTime.Now;
                // Elapsed time is truncated to whole seconds before the comparison. With _TimeOut
                // = 3, a wait of 3.9 s still continues, and the call gives up only once 4 whole
                // seconds have passed.
                if ((int)(end_t - beg_t).TotalSeconds > _TimeOut)
                {
                    //超时
                    return false;
                }
                
                // Nothing is consumed until the whole reply is available, so a reply is never
                // split across two reads.
                if (_SerialPort1.BytesToRead >= NumToRead)
                {
                    //有接收数据
                    _BytesReceive = new byte[NumToRead];
                    _SerialPort1.Read(_BytesReceive, 0, NumToRead);
                    return true;
                }
            }

            // Reached only when the stop flag ends the wait.
            _ErrorMsg = "";
            return false;
        }

        #region "下载巡更设备参数"
        /// <summary>
        /// 下载巡更设备参数
        /// </summary>
        /// <param name="ReaderNum">读卡器编号</param>
        /// <param name="IP">服务器IP</param>
        /// <param name="PortNum">服务器端口号</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool DownloadDeviceInfor(string ReaderNum,IPAddress IP,int PortNum)
        {
            //打开串口
            try
            {
                // Sends the reader a reader number, a server IPv4 address and a port with command
                // A7. The sequence is: request, a 12-byte confirmation header, a data block of the
                // length that header gives, the settings frame, a 14-byte reply, and a final
                // acknowledge. Returns false with _ErrorMsg set on open failure, timeout or CRC
                // mismatch. A ReaderNum with non-hex characters throws instead.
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
                _ErrorMsg = "串口打开失败！";
                return false;
            }

            // Drops anything left from an earlier exchange, so the first ReadBytes sees only the
            // reply to this request.
            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();

            #region "读取参数
            byte[] SendByte, ReceiveByte, CrcBytes;
            string low1 = "";
            string HexStr = "";
            string HexStr2 = "";

            // The header fields are a four-byte address of zeros, a two-byte control number, a
            // one-byte command, a two-byte sequence number and a two-byte packet index.
            string Addr = "00000000";                       //设备地址
            // Sequence number; 0 in the opening request.
            int Num = 0;                                    //通信流水号
            int CMDType = 0;                                //通信控制号
            string CMD = "";                                //通信命令码
            CMD = "A7";                         //读取参数
            CMDType = 0x2;                                 //数据从平台到读卡器
            // Packet index; 0 in every frame this class sends.
            int DataFlag = 0;                               //数据包索引


            int CrcCheck, CrcCheck2, NumReceive;
            CrcCheck = 0;
            CrcCheck2 = 0;


            // The first reply is a bare header plus its CRC: 11 + 1 bytes.
            NumReceive = 12;      //通信应答包 或 通信确认包 字节数

            // Length of every header, sent or received: 4 + 2 + 1 + 2 + 2 bytes. In a reply, index
            // 11 is the header CRC and any payload starts at index 12.
            int HostCrcLen = 11;
            int DataIndex = 0;

            //发送读参数命令码
            HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
            // The hex text is 22 characters: "00000000" + "0002" + "A7" + "0000" + "0000". This
            // yields the 11 header bytes.
            ReceiveByte = StringToBytes(HexStr);
            CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

            HexStr2 = "0001";

            CrcBytes = StringToBytes(HexStr2);
            // The payload CRC starts from the header CRC rather than from zero, so it covers
            // header and payload together.
            CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

            // Frame layout is header, header CRC, payload, payload CRC. With the two-byte payload
            // here that is 11 + 1 + 2 + 1 = 15 bytes.
            SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
            Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
            SendByte[ReceiveByte.Length] = (byte)CrcCheck;
            Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
            SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
            _SerialPort1.Write(SendByte, 0, SendByte.Length);


            // Each pass handles one DataIndex step. The loop ends by the break after the last
            // acknowledge, by a return on failure, or when the stop flag is raised.
            while (!_Disposing)
            {
                if (DataIndex == 0)
                {
                    //通信确认包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    // The first 11 bytes are the header and the 12th is its CRC. CrcCheck is kept
                    // because the CRC of the following data block continues from it.
                    ReceiveByte = new byte[NumReceive - 1];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, NumReceive - 1);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);
                    if (CrcCheck != _BytesReceive[NumReceive - 1])
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }

                    // Header bytes 4 and 5 (the control field) are read big-endian as the length
                    // of the data block that follows, and one is added for its CRC. For example,
                    // 00 02 means two data bytes, so NumReceive becomes 3. A length of 0 gives 1:
                    // only a CRC byte is awaited, and it must equal the header CRC.
                    low1 = ReceiveByte[4].ToString("X2") + ReceiveByte[5].ToString("X2");
                    NumReceive = Convert.ToInt32(low1, 16) + 1;

                    DataIndex = 1;
                }
                else if (DataIndex == 1)
                {                    
                    //确认分包编号
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    ReceiveByte = new byte[NumReceive - 1];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, NumReceive - 1);
                    // This block has no header of its own. Its last byte must match a CRC over its
                    // data seeded with the confirmation header's CRC.
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);
                    if (CrcCheck2 != _BytesReceive[NumReceive - 1])
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }

                    // The sequence number advances after each accepted exchange, so the settings
                    // frame goes out with sequence 1 and the final acknowledge with sequence 2.
                    Num += 1;
                    DataIndex = 2;
                }
                else if (DataIndex == 2)
                {                  
                    //设置读卡器参数
                    CMDType = 10;
                    // Control number 10 is written as 000A in the header; the command byte stays
                    // A7.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验


                    // The reader number must be hex digits. It is left-padded to 8 and taken as
                    // four bytes, e.g. "1234" gives 00 00 12 34. Characters after the eighth are
                    // ignored, and a non-hex character makes StringToBytes throw, after the port is
                    // closed.
                    string Ls_ReaderNum = ReaderNum.PadLeft(8, '0');

                    HexStr2 = "";
                    HexStr2 += Ls_ReaderNum.Substring(0, 2);
                    HexStr2 += Ls_ReaderNum.Substring(2, 2);
                    HexStr2 += Ls_ReaderNum.Substring(4, 2);
                    HexStr2 += Ls_ReaderNum.Substring(6, 2);

                    // Each dotted part of the address becomes one byte, e.g. an octet of 192
                    // becomes C0. An IPv4 address adds four bytes, so the payload is 4 + 4 + 2 =
                    // 10 bytes and the frame 23 bytes.
                    string[] sArray = IP.ToString().Split('.');
                    foreach (string i in sArray)
                    {
                        HexStr2 += Convert.ToInt32(i).ToString("X2");
                    }
                    // The port is sent big-endian as two bytes, e.g. 8080 becomes 1F 90.
                    HexStr2 += PortNum.ToString("X4");

                    // A conversion error here closes the port before the exception propagates, so
                    // the caller gets an exception rather than false.
                    try
                    {
                        CrcBytes = StringToBytes(HexStr2);
                    }
                    catch
                    {
                        _SerialPort1.Close();
                        throw;
                    }
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

                    // The expected reply is header, header CRC, one payload byte and its CRC: 11 +
                    // 1 + 1 + 1 = 14 bytes.
                    NumReceive = 14;
                    DataIndex = 3;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                }
                else if (DataIndex == 3)
                {                   
                    //通信应答包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    // Checks the header CRC against index 11. It then checks a CRC over the single
                    // payload byte at index 12, seeded with the header CRC, against index 13. The
                    // payload byte's value is not inspected.
                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验              
                    ReceiveByte = new byte[] { _BytesReceive[_BytesReceive.Length - 2] };
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        Num += 1;
                        DataIndex = 4;
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }
                else if (DataIndex == 4)
                {
                    //确认分包编号
                    CMDType = 1;
                    // Acknowledge frame: control number 1, the current sequence number and the
                    // one-byte payload A1. No reply is awaited after it.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    // Leaving the loop here is the only way to reach the success return.
                    break;
                }
            }
            #endregion

            // Gives the final acknowledge time to leave the port before Close.
            System.Threading.Thread.Sleep(100);
            _SerialPort1.Close();

            // Disposal ends the exchange early.
            return !_Disposing;
        }

        #endregion


        #region "时间校正"
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool CorrectionTime(DateTime ServerTime)
        {
            //打开串口
            try
            {
                // Sets the reader's clock from ServerTime with command A1. The exchange has the
                // same shape as DownloadDeviceInfor: request, 12-byte confirmation header, data
                // block of the announced length, the time frame, a 14-byte reply and a final
                // acknowledge. Returns false with _ErrorMsg set on open failure, timeout or CRC
                // mismatch.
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
                _ErrorMsg = "串口打开失败！";
                return false;
            }

            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();

            #region "读取参数
            byte[] SendByte, ReceiveByte, CrcBytes;
            string low1 = "";
            string HexStr = "";
            string HexStr2 = "";

            string Addr = "00000000";                       //设备地址
            int Num = 0;                                    //通信流水号
            int CMDType = 0;                                //通信控制号
            string CMD = "";                                //通信命令码
            CMD = "A1";                         //设置解卡器时间
            CMDType = 0x2;                                 //数据从平台到读卡器
            int DataFlag = 0;                               //数据包索引


            int CrcCheck, CrcCheck2, NumReceive;
            CrcCheck = 0;
            CrcCheck2 = 0;


            NumReceive = 12;      //通信应答包 或 通信确认包 字节数

            int HostCrcLen = 11;
            int DataIndex = 0;

            //发送读参数命令码
            HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
            ReceiveByte = StringToBytes(HexStr);
            CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

            // The opening request carries the same two payload bytes, 00 01, as the settings
            // download.
            HexStr2 = "0001";

            CrcBytes = StringToBytes(HexStr2);
            CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

            SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
            Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
            SendByte[ReceiveByte.Length] = (byte)CrcCheck;
            Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
            SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
            _SerialPort1.Write(SendByte, 0, SendByte.Length);


            // Same DataIndex steps as DownloadDeviceInfor; only the frame sent in step 2 differs.
            while (!_Disposing)
            {
                if (DataIndex == 0)
                {
                    //通信确认包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[NumReceive - 1];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, NumReceive - 1);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);
                    if (CrcCheck != _BytesReceive[NumReceive - 1])
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }

                    // As in DownloadDeviceInfor, header bytes 4 and 5 give the length of the data
                    // block that follows, plus one for its CRC.
                    low1 = ReceiveByte[4].ToString("X2") + ReceiveByte[5].ToString("X2");
                    NumReceive = Convert.ToInt32(low1, 16) + 1;

                    DataIndex = 1;
                }
                else if (DataIndex == 1)
                {
                    //确认分包编号
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }
                    ReceiveByte = new byte[NumReceive - 1];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, NumReceive - 1);
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);
                    if (CrcCheck2 != _BytesReceive[NumReceive - 1])
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }

                    Num += 1;
                    DataIndex = 2;
                }
                else if (DataIndex == 2)
                {
                    //设置时间
                    CMDType = 7;
                    // Control number 7 goes into the header as 0007; the sequence number is 1
                    // here.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验


                    HexStr2 = "";
                    // Seven payload bytes in plain binary: year minus 2000, month, day, day of
                    // week with Sunday as 0 per DayOfWeek, hour, minute, second. For example, year
                    // 2024 gives 18, hour 14 gives 0E and minute 30 gives 1E. The frame is 11 + 1
                    // + 7 + 1 = 20 bytes, and each field must lie in 0 to 255 for its hex text to
                    // stay two characters.
                    HexStr2 += (ServerTime.Year - 2000).ToString("X2"); ;
                    HexStr2 += ServerTime.Month.ToString("X2");
                    HexStr2 += ServerTime.Day.ToString("X2");
                    HexStr2 += ((int)ServerTime.DayOfWeek).ToString("X2");
                    HexStr2 += ServerTime.Hour.ToString("X2");
                    HexStr2 += ServerTime.Minute.ToString("X2");
                    HexStr2 += ServerTime.Second.ToString("X2");


                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

                    // Same 14-byte reply shape as after the settings write.
                    NumReceive = 14;
                    DataIndex = 3;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                }
                else if (DataIndex == 3)
                {
                    //通信应答包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    ReceiveByte = new byte[] { _BytesReceive[_BytesReceive.Length - 2] };
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        Num += 1;
                        DataIndex = 4;
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }
                else if (DataIndex == 4)
                {
                    //确认分包编号
                    CMDType = 1;
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    break;
                }
            }
            #endregion

            System.Threading.Thread.Sleep(100);
            _SerialPort1.Close();

            // Disposal ends the exchange early.
            return !_Disposing;
        }


        #endregion


        #region "删除所有巡检数据"
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool DeleteReaderData()
        {
            //打开串口
            try
            {
                // Asks the reader to delete its stored records with command A4. This exchange is
                // shorter than the write operations: there is no confirmation header or data
                // block, only the request, a 14-byte reply and the final acknowledge.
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
                _ErrorMsg = "串口打开失败！";
                return false;
            }

            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();

            #region "读取参数
            byte[] SendByte, ReceiveByte, CrcBytes;
            string HexStr = "";
            string HexStr2 = "";

            string Addr = "00000000";                       //设备地址
            int Num = 0;                                    //通信流水号
            int CMDType = 0;                                //通信控制号
            string CMD = "";                                //通信命令码
            CMD = "A4";                         //删除巡检数据
            CMDType = 0x2;                                 //数据从平台到读卡器
            int DataFlag = 0;                               //数据包索引


            int CrcCheck, CrcCheck2, NumReceive;
            CrcCheck = 0;
            CrcCheck2 = 0;


            // The first and only reply is already the 14-byte form: header, header CRC, one
            // payload byte and its CRC.
            NumReceive = 14;      //通信应答包 或 通信确认包 字节数

            int HostCrcLen = 11;
            int DataIndex = 0;

            //发送读参数命令码
            HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
            ReceiveByte = StringToBytes(HexStr);
            CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

            // The request payload is two zero bytes, giving a 15-byte frame.
            HexStr2 = "0000";

            CrcBytes = StringToBytes(HexStr2);
            CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

            SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
            Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
            SendByte[ReceiveByte.Length] = (byte)CrcCheck;
            Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
            SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
            _SerialPort1.Write(SendByte, 0, SendByte.Length);


            while (!_Disposing)
            {
                if (DataIndex == 0)
                {
                    //通信应答包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    // Same two CRC checks as the 14-byte reply elsewhere. On success the sequence
                    // moves from 0 to 1 for the acknowledge.
                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    ReceiveByte = new byte[] { _BytesReceive[_BytesReceive.Length - 2] };
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        Num += 1;
                        DataIndex = 1;
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }
                else if (DataIndex == 1)
                {
                    //确认分包编号
                    CMDType = 1;
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    break;
                }
            }
            #endregion

            System.Threading.Thread.Sleep(100);
            _SerialPort1.Close();

            // Disposal ends the exchange early.
            return !_Disposing;
        }


#endregion


        #region "读取读卡器当前配置信息"

        /// <summary>
        /// 读取读卡器当前配置信息，包括：编号，IP，端口号。
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UploadReaderInfor()
        {
            //打开串口
            try
            {
                // Reads the reader's stored reader number with command A8. The sequence is:
                // request, a 15-byte reply, an acknowledge, a 23-byte configuration reply, and a
                // final acknowledge. Only _ReaderNum is kept, and a failure leaves its earlier
                // value.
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
                _ErrorMsg = "串口打开失败！";
                return false;
            }

            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();


            #region "设置读参数"
            byte[] SendByte, ReceiveByte, CrcBytes;
            string HexStr = "";
            string HexStr2 = "";

            string Addr = "00000000";                       //设备地址
            int Num = 0;                                    //通信流水号
            int NumOfData = 0;                              //有多少条数据
            int CMDType = 0;                                //通信控制号
            string CMD = "";                                //通信命令码
            CMD = "A8";                         //读取信息
            CMDType = 0x2;                                 //数据从平台到读卡器 
            int DataFlag = 0;                               //数据包索引

            int CrcCheck, CrcCheck2, NumReceive;
            CrcCheck = 0;
            CrcCheck2 = 0;
            // First reply: header, header CRC, a two-byte value at indexes 12 and 13, and a CRC at
            // 14.
            NumReceive = 15;      //通信应答包 或 通信确认包 字节数

            int HostCrcLen = 11;
            int DataIndex = 0;

            //发送读参数命令码
            HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
            ReceiveByte = StringToBytes(HexStr);
            CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

            HexStr2 = "0000";

            CrcBytes = StringToBytes(HexStr2);
            CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

            SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
            Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
            SendByte[ReceiveByte.Length] = (byte)CrcCheck;
            Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
            SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

            _SerialPort1.Write(SendByte, 0, SendByte.Length);

            while (!_Disposing)
            {
                if (DataIndex == 0)
                {                   
                    //通信应答包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    // The payload CRC covers the two bytes at Length - 3 and Length - 2, i.e.
                    // indexes 12 and 13.
                    ReceiveByte = new byte[] { _BytesReceive[_BytesReceive.Length - 3], _BytesReceive[_BytesReceive.Length - 2] };
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        // The two bytes are read big-endian, e.g. 01 2C gives 300. The steps that
                        // follow are the same whatever value they hold.
                        NumOfData = Convert.ToInt32(_BytesReceive[_BytesReceive.Length - 3].ToString("X2") + _BytesReceive[_BytesReceive.Length - 2].ToString("X2"),16);       //获取当前数量
                        Num += 1;
                        DataIndex = 1;             
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }
                else if (DataIndex == 1)
                {
                    //通信确认包
                    CMDType = 1;
                    // The acknowledge with sequence 1 precedes the configuration record.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") +DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
 
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
 
                    DataIndex = 2;
                    // Configuration reply: 12 header bytes, 10 payload bytes at indexes 12 to 21,
                    // and a CRC at 22.
                    NumReceive = 23;
                }
                else if (DataIndex == 2)
                {
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    ReceiveByte = new byte[10];
                    // The payload CRC is checked over indexes 12 to 21, seeded with the header
                    // CRC.
                    Array.Copy(_BytesReceive, 12, ReceiveByte, 0, 10);
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        // Bytes 12 to 15 become eight hex digits, e.g. 00 00 12 34 gives
                        // "00001234". This matches the layout DownloadDeviceInfor writes from its
                        // ReaderNum.
                        _ReaderNum = _BytesReceive[12].ToString("X2") + _BytesReceive[13].ToString("X2") + _BytesReceive[14].ToString("X2") + _BytesReceive[15].ToString("X2");
                        
                        // Bytes 16 to 19 become dotted decimal text, one byte per part.
                        string Ls_IP=    Convert.ToInt32(_BytesReceive[16].ToString("X2"), 16).ToString()+
                            "."+ Convert.ToInt32(_BytesReceive[17].ToString("X2"), 16).ToString()+
                            "."+ Convert.ToInt32(_BytesReceive[18].ToString("X2"), 16).ToString()+
                            "."+Convert.ToInt32(_BytesReceive[19].ToString("X2"), 16).ToString();

                        // Bytes 20 and 21 are read big-endian as a decimal port, e.g. 1F 90 gives
                        // "8080".
                        string Ls_Port = Convert.ToInt32(_BytesReceive[20].ToString("X2") +
                            _BytesReceive[21].ToString("X2"),16).ToString();

                        DataIndex = 3;
                        Num += 1;
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }

                else if (DataIndex==3)
                {
                    //通信确认包
                    CMDType = 1;
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

                    // Final acknowledge with sequence 2; no reply is read after it.
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    break;
                }
            #endregion
            }
            System.Threading.Thread.Sleep(100);
            _SerialPort1.Close();

            // Disposal ends the exchange early.
            return !_Disposing;
        }
#endregion


         #region "上传所有卡数据"
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UploadReaderData()
        {
            //打开串口
            try
            {
                // Downloads every stored card record with command A3. The sequence is: request, a
                // 15-byte reply carrying the record count, then an acknowledge followed by a
                // 29-byte record for each entry, and a final acknowledge. Records are appended as
                // they pass their CRC checks, so a failure part way leaves the earlier ones in
                // _ListDeviceData.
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
                _ErrorMsg = "串口打开失败！";
                return false;
            }

            // Created only after a successful Open, so a failed open leaves the previous call's
            // list in place.
            _ListDeviceData = new List<Class_DeviceData_3000EF>();

            _SerialPort1.DiscardInBuffer();
            _SerialPort1.DiscardOutBuffer();


            #region "读数据"
            byte[] SendByte, ReceiveByte, CrcBytes;
            string HexStr = "";
            string HexStr2 = "";

            string Addr = "00000000";                       //设备地址
            int Num = 0;                                    //通信流水号
            int NumOfData = 0;                              //有多少条数据
            int CMDType = 0;                                //通信控制号
            string CMD = "";                                //通信命令码
            CMD = "A3";                         //读取数据
            CMDType = 0x2;                                 //数据从平台到读卡器 
            int DataFlag = 0;                               //数据包索引


            int CrcCheck, CrcCheck2, NumReceive;
            CrcCheck = 0;
            CrcCheck2 = 0;


            // Same 15-byte count reply as in UploadReaderInfor.
            NumReceive = 15;      //通信应答包 或 通信确认包 字节数

            int HostCrcLen = 11;
            int DataIndex = 0;


            //发送读参数命令码
            HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
            ReceiveByte = StringToBytes(HexStr);
            CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

            HexStr2 = "0000";

            CrcBytes = StringToBytes(HexStr2);
            CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

            SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
            Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
            SendByte[ReceiveByte.Length] = (byte)CrcCheck;
            Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
            SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

            _SerialPort1.Write(SendByte, 0, SendByte.Length);
           


            while (!_Disposing)
            {
                if (DataIndex == 0)
                {                    
                    //通信应答包
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    // CRC input is the two count bytes at indexes 12 and 13.
                    ReceiveByte = new byte[] { _BytesReceive[_BytesReceive.Length - 3], _BytesReceive[_BytesReceive.Length - 2] };
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        // Record count, read big-endian from indexes 12 and 13.
                        NumOfData = Convert.ToInt32(_BytesReceive[_BytesReceive.Length - 3].ToString("X2") + _BytesReceive[_BytesReceive.Length - 2].ToString("X2"), 16);       //获取当前数量
                        Num += 1;
                        // From here Num is the number of the next record. A count of 0 makes Num 1
                        // > 0 and goes straight to the final acknowledge. With a count of 2 the
                        // flow is ack 1, record, ack 2, record, then the final acknowledge with
                        // sequence 3.
                        if (Num > NumOfData)
                        {
                            DataIndex = 3;
                        }
                        else
                        {
                            DataIndex = 1;
                        }
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }
                else if (DataIndex == 1)
                {
                    //通信确认包
                    CMDType = 1;
                    // Each acknowledge carries the number of the record that follows it.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;
                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    DataIndex = 2;
                    // Record reply: 12 header bytes, 16 payload bytes at indexes 12 to 27, and a
                    // CRC at 28.
                    NumReceive = 29;
                }
                else if (DataIndex == 2)
                {
                    if (!ReadBytes(NumReceive))
                    {
                        _ErrorMsg = "通讯超时！";
                        _SerialPort1.Close();
                        return false;
                    }

                    ReceiveByte = new byte[HostCrcLen];
                    Array.Copy(_BytesReceive, 0, ReceiveByte, 0, HostCrcLen);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验
                    ReceiveByte = new byte[16];
                    Array.Copy(_BytesReceive, 12, ReceiveByte, 0, 16);
                    // The payload CRC spans all 16 payload bytes, including ones this step does
                    // not decode.
                    CrcCheck2 = Crc8((byte)CrcCheck, ReceiveByte, ReceiveByte.Length);          //crc-8 校验



                    if ((CrcCheck == _BytesReceive[HostCrcLen]) && (CrcCheck2 == _BytesReceive[_BytesReceive.Length - 1]))
                    {
                        // Time fields are taken as hex text, not converted to numbers, so a byte
                        // 0x30 reads as "30".
                        string Time_Year = _BytesReceive[12].ToString("X2");
                        string Time_Month = _BytesReceive[13].ToString("X2");
                        string Time_Day = _BytesReceive[14].ToString("X2");

                        string Time_Hour = _BytesReceive[15].ToString("X2");
                        string Time_Min = _BytesReceive[16].ToString("X2");
                        string Time_Sec = _BytesReceive[17].ToString("X2");
                        // Kept as text in yyyy-MM-dd HH:mm:ss form with the century fixed at "20".
                        // For example, bytes 08 30 00 for hour, minute and second end in
                        // "08:30:00".
                        string Ls_Time = "20" + Time_Year + "-" + Time_Month + "-" + Time_Day + " " + Time_Hour + ":" + Time_Min + ":" + Time_Sec;
                        // The card number is bytes 18 to 21 as eight hex digits. Payload bytes 22
                        // to 27 are covered by the CRC but not decoded.
                        string Ls_CarNum =  _BytesReceive[18].ToString("X2") + _BytesReceive[19].ToString("X2") +
                            _BytesReceive[20].ToString("X2") + _BytesReceive[21].ToString("X2");     //卡号

                        // Added before the progress line and before Num advances, so the list
                        // holds every record accepted so far.
                        _ListDeviceData.Add(new Class_DeviceData_3000EF() { Patrol_CardNumber = Ls_CarNum, Patrol_Time = Ls_Time });
                        // The progress line is the record's sequence number and card number, sent
                        // only when a form was passed to the constructor.
                        if (_Frm != null)
                        {
                            _Frm.Set_Rich_Text(Num.ToString() + "   " + Ls_CarNum + "\n");
                        }
                        Num += 1;
                        if (Num > NumOfData)
                        {
                            DataIndex = 3;
                        }
                        else
                        {
                            DataIndex = 1;
                        }
                    }
                    else
                    {
                        _ErrorMsg = "通讯校验失败";
                        _SerialPort1.Close();
                        return false;
                    }
                }

                else if (DataIndex == 3)
                {

                    //通信确认包
                    CMDType = 1;
                    // The final acknowledge carries sequence NumOfData + 1.
                    HexStr = Addr + CMDType.ToString("X4") + CMD + Num.ToString("X4") + DataFlag.ToString("X4");  //形成16进制字符串
                    ReceiveByte = StringToBytes(HexStr);
                    CrcCheck = Crc8(0, ReceiveByte, ReceiveByte.Length);          //crc-8 校验

                    HexStr2 = "A1";
                    CrcBytes = StringToBytes(HexStr2);
                    CrcCheck2 = Crc8((byte)CrcCheck, CrcBytes, CrcBytes.Length);       //crc-8 校验

                    SendByte = new byte[ReceiveByte.Length + 1 + CrcBytes.Length + 1];
                    Array.Copy(ReceiveByte, 0, SendByte, 0, ReceiveByte.Length);
                    SendByte[ReceiveByte.Length] = (byte)CrcCheck;
                    Array.Copy(CrcBytes, 0, SendByte, ReceiveByte.Length + 1, CrcBytes.Length);
                    SendByte[SendByte.Length - 1] = (byte)CrcCheck2;

                    _SerialPort1.Write(SendByte, 0, SendByte.Length);
                    break;
                }
                #endregion
            }


            // Same pause before closing as in the other operations, so the last acknowledge can
            // leave the port.
            System.Threading.Thread.Sleep(100);
            _SerialPort1.Close();

            // Disposal ends the exchange early.
            return !_Disposing;
        }
        #endregion


    }
}

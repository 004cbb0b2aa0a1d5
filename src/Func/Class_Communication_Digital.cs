/*
 * Drives patrol data collectors and a card reader over one SerialPort set to 8 data bits, one stop
 * bit, no parity and the given baud rate. Reader_Open polls for 13-byte frames and turns four of
 * their bytes into a hex card number. Download_BarNumber_LanJinGang writes a fixed command
 * sequence followed by two bytes taken from a hex string. The three upload methods send
 * single-byte commands and read a header giving a device number and a record count, then collect
 * fixed-size records into Class_DeviceData_3000EF objects; on success they end by writing clock
 * bytes back to the device. The upload and download methods are Synchronized, so they lock this
 * instance, and Dispose uses that lock together with the volatile _Disposing flag to stop their
 * polling loops, while an optional FrmSj_Sc receives progress calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Globalization;
using System.Runtime.CompilerServices;
using Patrol.Model;
namespace Patrol.Func
{
    /// <summary>
    /// 连接和接收数据
    /// </summary>
    public class Class_Communication_Digital : IDisposable
    {
        /// <summary>
        /// Created once per instance and reused. Each upload or download call sets its properties
        /// and opens it, and their normal return paths close it again, so the same object is opened
        /// repeatedly until Dispose releases it.
        /// </summary>
        private SerialPort _SerialPort1;
        private String _PortName;
        private Int32 _BaudRate;
        /// <summary>
        /// Set by Dispose and read on every pass of the polling loops. Because it is volatile, each
        /// read fetches the current value, so a loop spinning on BytesToRead notices a dispose
        /// request made from another thread.
        /// </summary>
        private volatile Boolean _Disposing = false;
        /// <summary>
        /// Optional progress target. It is null with the two-argument constructor, and then every
        /// progress call is skipped because each one is guarded by a null check.
        /// </summary>
        private FrmSj_Sc _Frm = null;
        /// <param name="PortName">通信端口如：COM1</param>
        /// <param name="BaudRate">波特率如：2400</param>
        public Class_Communication_Digital(String PortName, Int32 BaudRate)
        {
            // Only stores the settings. No port property is set and nothing is opened until
            // Reader_Open or a transfer method runs, so an invalid port name or baud rate surfaces
            // there as the 串口打开失败 message.
            this._PortName = PortName;
            this._BaudRate = BaudRate;
            this._SerialPort1 = new SerialPort();
            this._Frm = null;
        }
        public Class_Communication_Digital(String PortName, Int32 BaudRate, FrmSj_Sc Frmtemp)
        {
            this._PortName = PortName;
            this._BaudRate = BaudRate;
            this._SerialPort1 = new SerialPort();
            // Same as the two-argument form, except that Upload_3000EF and Upload_3000EF_Display
            // pass the record count to SetMaxValue and call Set_Label_Text once per record.
            // Upload_3000EF_Display also adds one line per record through Set_Rich_Text.
            this._Frm = Frmtemp;
        }
        public void Dispose()
        {
            // Suppressing finalization here means the finalizer runs only for instances that were
            // never disposed explicitly.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        protected void Dispose(Boolean disposing)
        {
            // The flag is raised before trying the lock. Even when the lock is busy and this
            // method returns at once, a running transfer loop still sees the request on its next
            // check and leaves through its own Close.
            this._Disposing = true;
            // A call still running holds this object's lock. It sees the flag and closes the port
            // itself, so the port is not closed under it.
            if (!Monitor.TryEnter(this)) return;
            // Reached only when no Synchronized method holds the lock. Close is guarded by IsOpen,
            // so a port that Reader_Close or a transfer already closed is not closed again, and
            // Dispose then releases the port object for good.
            if (_SerialPort1.IsOpen) _SerialPort1.Close();
            _SerialPort1.Dispose();
            Monitor.Exit(this);
        }
        /// <summary>
        /// 析构
        /// </summary>
        ~Class_Communication_Digital()
        {
            // Passes false, but Dispose(Boolean) does not look at its argument, so the finalizer
            // goes through the same flag, lock and close steps as an explicit Dispose.
            this.Dispose(false);
        }
        /// <summary>
        /// 读卡器打开
        /// </summary>
        public bool Reader_Open(out String ErrorMsg, out String Card_Number)
        {
            // Opens and configures the port only when it is closed. Afterwards the port stays open
            // between calls, so a caller can poll this method repeatedly and each call just checks
            // the receive buffer.
            if (!this._SerialPort1.IsOpen)
            {
                try
                {
                    this._SerialPort1.PortName = this._PortName;
                    this._SerialPort1.DataBits = 8;
                    this._SerialPort1.StopBits = StopBits.One;
                    this._SerialPort1.Parity = Parity.None;
                    this._SerialPort1.BaudRate = this._BaudRate;
                    this._SerialPort1.ReadBufferSize = 1024;
                    this._SerialPort1.WriteBufferSize = 512;
                    this._SerialPort1.Open();
                    // Clearing both buffers right after opening drops bytes left from before, so
                    // stale data is not taken as the start of a 13-byte frame.
                    this._SerialPort1.DiscardInBuffer();
                    this._SerialPort1.DiscardOutBuffer();
                }
                catch
                {
                    ErrorMsg = "串口打开失败！";
                    Card_Number = "";
                    return false;
                }
            }
            byte[] Data_Recv = new byte[13];
            // Does not block. With fewer than 13 bytes buffered, nothing is consumed and false is
            // returned, so a partial frame stays in the buffer and is completed on a later call.
            // Only one frame is taken per call, and any further buffered bytes wait for the next
            // call.
            if (this._SerialPort1.BytesToRead >= 13)
            {
                int Num1 = this._SerialPort1.Read(Data_Recv, 0, 13);
                ErrorMsg = "";
                // The card number is bytes 8 to 11 of the frame, each written as two uppercase hex
                // digits. For example, bytes 0x00, 0x1A, 0x2B, 0x3C give "001A2B3C". The other
                // nine bytes are read but not examined.
                Card_Number = Data_Recv[8].ToString("X2") + Data_Recv[9].ToString("X2") +
                    Data_Recv[10].ToString("X2") + Data_Recv[11].ToString("X2");
                return true;
            }
            else
            {
                // Returning false with an empty ErrorMsg means no complete frame yet, while 串口打开失败
                // means the port could not be opened. Callers tell the two cases apart by the
                // message.
                ErrorMsg = "";
                Card_Number = "";
                return false;
            }
        }
        /// <summary>
        /// 读卡器释放
        /// </summary>
        public void Reader_Close()
        {
            // Closes without disposing, so a later Reader_Open can reopen the same port object. A
            // transfer method can only open the port after this has run, because changing PortName
            // or calling Open on an open port throws, which they report as 串口打开失败.
            if (this._SerialPort1.IsOpen)
            {
                this._SerialPort1.Close();
            }
        }
        /// <summary>
        /// 字符串转换为byte数组
        /// </summary>
        public byte[] StringToBytes(String ML)
        {
            // Parses ML as consecutive pairs of hex digits and appends a one-byte checksum: the
            // sum, modulo 256, of every parsed byte except the one at index 1. For "A00102" the
            // bytes are 0xA0, 0x01 and 0x02, the checksum is 0xA0 + 0x02 = 0xA2, and the result is
            // A0 01 02 A2. ML must have an even length, since a single trailing digit makes
            // Substring(0, 2) throw.
            Int32 crcval = 0;
            Int32 n = 0;
            Int32 i = 0;
            Int32 Temp = 0;
            // One slot per hex pair, plus one slot for the checksum.
            byte[] SendData = new byte[ML.Length / 2 + 1];
            while (ML.Length > 0)
            {
                Temp = Int32.Parse(ML.Substring(0, 2), NumberStyles.HexNumber);
                SendData[i] = (byte)Temp;
                ML = ML.Substring(2, ML.Length - 2);
                // Index 1 is left out of the sum only; its byte is still copied into the output.
                if (i != 1)
                {
                    crcval = crcval + Temp;
                    // Reduces the running sum after each addition so it stays within 0 to 255. The
                    // remainder n becomes the new sum, which gives the same result as taking the
                    // whole sum modulo 256 at the end.
                    Math.DivRem(crcval, 256, out n);
                    crcval = n;
                }
                i++;
            }
            // i now equals the number of pairs parsed, so the checksum lands in the extra last
            // slot.
            SendData[i] = (byte)crcval;
            return SendData;
        }
        /// <summary>
        /// Synchronized locks this instance for the whole call, so two transfers on one object
        /// cannot interleave on the port, and Dispose's TryEnter fails while one is running.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Boolean Download_BarNumber_LanJinGang(Int32 Time_out, String BarNum, out String ErrorMsg)
        {
            //下载模式
            //发送控制码（0x30）
            //发送控制码（0x30）
            //发送控制码（0x50）
            //发送卡号
            //发送卡号

            //打开串口
            try
            {
                // The port is opened without first checking IsOpen. If Reader_Open left it open,
                // setting PortName or calling Open throws, and the method returns false with
                // 串口打开失败.
                this._SerialPort1.PortName = this._PortName;
                this._SerialPort1.DataBits = 8;
                this._SerialPort1.StopBits = StopBits.One;
                this._SerialPort1.Parity = Parity.None;
                this._SerialPort1.BaudRate = this._BaudRate;
                this._SerialPort1.ReadBufferSize = 1024;
                this._SerialPort1.WriteBufferSize = 512;
                this._SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            this._SerialPort1.DiscardInBuffer();
            this._SerialPort1.DiscardOutBuffer();

            //发送控制码（0x30）
            byte[] Data_Send = new byte[1] { 0x30 };
            // The device receives 0x30, 0x30, 0x50 and then the two data bytes, one byte per write
            // with 20 ms gaps. No reply is read, so true only means the bytes were handed to the
            // port.
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);
            Data_Send = new byte[1] { 0x30 };
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);
            Data_Send = new byte[1] { 0x50 };
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);
            // BarNum must start with at least four hex digits, and each of the first two pairs
            // becomes one byte, so "12AB" sends 0x12 then 0xAB. A shorter or non-hex string throws
            // an exception that is not caught here, which leaves the port open.
            Data_Send = new byte[1] { Convert.ToByte(BarNum.Substring(0, 2), 16) };
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);
            Data_Send = new byte[1] { Convert.ToByte(BarNum.Substring(2, 2), 16) };
            this._SerialPort1.Write(Data_Send, 0, 1);

            Thread.Sleep(50);
            this._SerialPort1.Close();
            ErrorMsg = "";

            return true;
        }
        /// <summary>
        /// 上传3000EF数据
        /// </summary>
        /// <param name="Time_out">超时时间</param>
        /// <param name="CorrectionTime">校正时间</param>
        /// <param name="ErrorMsg">错误信息</param>
        /// <param name="List_DeviceData_Ls">数据列表</param>
        /// <returns>是否成功上传</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Boolean Upload_3000EF(Int32 Time_out, DateTime CorrectionTime, out String ErrorMsg, out List<Class_DeviceData_3000EF> List_DeviceData_Ls)
        {
            // The list is created before the port is opened, so the out parameter is set on every
            // return, including the open-failure path. On a failure return it may already hold
            // records read before the error.
            List_DeviceData_Ls = new List<Class_DeviceData_3000EF>();
            string str_PatrolDeviceNumber = "";
            //打开串口
            try
            {
                this._SerialPort1.PortName = this._PortName;
                this._SerialPort1.DataBits = 8;
                this._SerialPort1.StopBits = StopBits.One;
                this._SerialPort1.Parity = Parity.None;
                this._SerialPort1.BaudRate = this._BaudRate;
                this._SerialPort1.ReadBufferSize = 1024;
                this._SerialPort1.WriteBufferSize = 512;
                this._SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            this._SerialPort1.DiscardInBuffer();
            this._SerialPort1.DiscardOutBuffer();

            //计时
            DateTime DateTimeStart = DateTime.Now;

            //发送控制码（0x30）
            byte[] Data_Send = new byte[] { 0x30 };
            // The 0x30 byte is followed by a 920 ms wait and a discard, so whatever the device
            // sends in that window is dropped before 0x55 is sent.
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(920);//线程休眠，继电器每920ms返回一个数据 //清缓存一次

            this._SerialPort1.DiscardInBuffer();
            //发送控制码（0x55）:巡更爷数据下载模式
            Data_Send[0] = 0x55;
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);

            // DateTimeOld is set once before the header loop and is not reset when 0x55 is resent,
            // so Time_out bounds the total time spent waiting for a header.
            DateTime DateTimeOld = DateTime.Now;
            while (this._Disposing == false)
            {
                TimeSpan TS = DateTime.Now - DateTimeOld;
                // The cast truncates the elapsed seconds, so with Time_out 5 the loop gives up
                // only once 6 whole seconds have passed. The first-record wait below compares
                // exact seconds and has no such extra second.
                if ((Int32)TS.TotalSeconds > Time_out)
                {
                    ErrorMsg = "通讯超时！";
                    this._SerialPort1.Close();
                    return false;
                }

                // The header is 9 bytes: bytes 1-2 are the device number and bytes 4-6 the count.
                // Until all 9 are buffered, the else branch discards input and resends 0x55, then
                // waits 20 ms plus the time 9 bytes take at the baud rate (10 bits a byte).
                if (this._SerialPort1.BytesToRead >= 9)
                {
                    byte[] Data_Recv = new byte[9];
                    this._SerialPort1.Read(Data_Recv, 0, 9);

                    String ML_String = Data_Recv[4].ToString("X2").Trim() + Data_Recv[5].ToString("X2").Trim()
                        + Data_Recv[6].ToString("X2").Trim();

                    // Bytes 4 to 6 form a 24-bit big-endian value, which is divided by 8 to give
                    // the record count. For example, 00 00 50 is 80, which gives 10 records, and
                    // any remainder below 8 is dropped.
                    Int32 NumberOfData = Convert.ToInt32(ML_String, 16);
                    NumberOfData = NumberOfData / 8;
                    Int32 ReceiveDataNum = 0;
                    // A count of zero ends the upload with false and 没有数据, without requesting any
                    // records or setting the device clock.
                    if (NumberOfData == 0)//考虑巡更工未巡更的情况
                    {
                        ErrorMsg = "没有数据！";
                        this._SerialPort1.Close();
                        return false;
                    }
                    else
                    {
                        if (this._Frm != null)
                        {
                            // Called once, with the count from the header, before any record is
                            // requested.
                            this._Frm.SetMaxValue(NumberOfData);
                        }
                        // The device number is bytes 1 and 2 as four hex digits, and it is copied
                        // into every record of this upload.
                        str_PatrolDeviceNumber = Data_Recv[1].ToString("X2").Trim() +
                            Data_Recv[2].ToString("X2").Trim();
                        while (this._Disposing == false)
                        {
                            // The first record is requested with 0x04 and may wait up to Time_out
                            // seconds. Every later record is requested with 0x00 and waits at most
                            // 3 seconds, and only those later frames are checked for the FF end
                            // marker.
                            if (ReceiveDataNum == 0)
                            {
                                //发送控制码（0x04）
                                Data_Send[0] = 0x04;
                                this._SerialPort1.Write(Data_Send, 0, 1);

                                //等待数据
                                DateTimeOld = DateTime.Now;
                                // Spins on BytesToRead without sleeping until a full 9-byte frame
                                // is buffered, a dispose request arrives or the timeout passes.
                                while (this._Disposing == false && this._SerialPort1.BytesToRead < 9)
                                {
                                    TS = DateTime.Now - DateTimeOld;
                                    if (TS.TotalSeconds > Time_out)//考虑超时的情况
                                    {
                                        ErrorMsg = "通讯超时！";
                                        this._SerialPort1.Close();
                                        return false;
                                    }
                                }
                                // Leaves the record loop. The header loop's own _Disposing check
                                // then ends it too.
                                if (this._Disposing) break;

                                Data_Recv = new byte[9];
                                this._SerialPort1.Read(Data_Recv, 0, 9);
                                ReceiveDataNum++;
                                String FanZhiKong_Str = "";
                                String ML_Str = "";
                                String ShuWeiFu_Str = "";
                                // The card number is the last four frame bytes as eight hex
                                // digits; for example, 00 1A 2B 3C gives "001A2B3C".
                                FanZhiKong_Str = Data_Recv[5].ToString("X2").Trim() + Data_Recv[6].ToString("X2").Trim() +
                                    Data_Recv[7].ToString("X2").Trim() + Data_Recv[8].ToString("X2").Trim();
                                // The timestamp uses the current year and the low nibble of byte 4
                                // as the month. Bytes 3, 2 and 1 are printed as hex for day, hour
                                // and minute, so bytes stored as binary-coded decimal read as
                                // their digits. For example, byte 4 0x2A, byte 3 0x15, byte 2 0x08
                                // and byte 1 0x30 give month 10, day 15 and 08:30, so the text
                                // ends "-10-15 08:30:00".
                                ML_Str = DateTime.Now.Year.ToString("D4") + "-" + int.Parse(Data_Recv[4].ToString("X2").Substring(1, 1),
                                    NumberStyles.HexNumber).ToString("D2") + "-"
                                    + Data_Recv[3].ToString("X2").Trim() + " "
                                    + Data_Recv[2].ToString("X2").Trim() + ":"
                                    + Data_Recv[1].ToString("X2").Trim() + ":00";

                                DateTime ML_DateTime = DateTime.Now;
                                // If the text does not parse, for example when a byte holds an A
                                // to F digit, ML_Str keeps the raw text and the year is not
                                // adjusted. If it parses and needs no adjustment, ML_Str also
                                // stays as built.
                                if (DateTime.TryParse(ML_Str, out ML_DateTime))
                                {
                                    // A record month later than the current month is treated as
                                    // belonging to last year. A month-11 record read in month 2
                                    // gets the current year minus one, and the text is rewritten
                                    // in yyyy-MM-dd HH:mm:ss form.
                                    if (ML_DateTime.Month > DateTime.Now.Month)//跨年问题
                                    {
                                        //若大于当前年份则为上一年，去年
                                        ML_DateTime = ML_DateTime.AddYears(-1);
                                        ML_Str = ML_DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                }

                                // The event number is the high nibble of byte 4 in decimal, from 0
                                // to 15; with byte 4 0x2A it is "2".
                                ShuWeiFu_Str = int.Parse(Data_Recv[4].ToString("X2").Substring(0, 1),
                                    NumberStyles.HexNumber).ToString();

                                Class_DeviceData_3000EF ML_CDD3000EF = new Class_DeviceData_3000EF();
                                ML_CDD3000EF.Patrol_CardNumber = FanZhiKong_Str;
                                ML_CDD3000EF.Patrol_DeviceNumber = str_PatrolDeviceNumber;
                                ML_CDD3000EF.Patrol_EventNumber = ShuWeiFu_Str;
                                ML_CDD3000EF.Patrol_Time = ML_Str;
                                List_DeviceData_Ls.Add(ML_CDD3000EF);
                                if (this._Frm != null)
                                {
                                    this._Frm.Set_Label_Text();
                                }
                            }
                            else
                            {
                                // Each later frame is requested by writing 0x00 and then waiting
                                // for 9 bytes. After the FF frame no further 0x00 is written, and
                                // the clock bytes are sent instead.
                                Data_Send[0] = 0x00;
                                this._SerialPort1.Write(Data_Send, 0, 1);

                                //等待数据
                                DateTimeOld = DateTime.Now;
                                while (this._Disposing == false && this._SerialPort1.BytesToRead < 9)
                                {
                                    TS = DateTime.Now - DateTimeOld;
                                    if (TS.TotalSeconds > 3)//考虑超时的情况
                                    {
                                        ErrorMsg = "通讯超时！";
                                        this._SerialPort1.Close();
                                        return false;
                                    }
                                }
                                if (this._Disposing) break;

                                Data_Recv = new byte[9];
                                this._SerialPort1.Read(Data_Recv, 0, 9);

                                #region 接收到的控制码为ff时
                                // A frame with 0xFF in byte 1 ends the upload. It is checked
                                // before ReceiveDataNum is incremented, so the marker is not
                                // counted as a record, and it is the only path on which this
                                // method returns true.
                                if (Data_Recv[1].ToString("X2").Trim() == "FF")
                                {
                                    //开始校准时间
                                    TS = DateTime.Now - DateTimeStart;
                                    // The clock value is CorrectionTime plus the time elapsed
                                    // since DateTimeStart, which is taken before the first
                                    // command, so the length of the transfer is added. With 42
                                    // seconds of transfer, the device is set 42 seconds past
                                    // CorrectionTime.
                                    DateTime ML_CorrectionDateTime = CorrectionTime.AddSeconds(TS.TotalSeconds);
                                    // Each field is sent as binary-coded decimal: its decimal text
                                    // is parsed as hex, so minute 37 becomes the text "37" and the
                                    // byte 0x37. Fields go out as minute, hour, day, month and
                                    // year, with 20 ms between writes.
                                    Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Minute.ToString(), NumberStyles.HexNumber);
                                    this._SerialPort1.Write(Data_Send, 0, 1);
                                    Thread.Sleep(20);
                                    Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Hour.ToString(), NumberStyles.HexNumber);
                                    this._SerialPort1.Write(Data_Send, 0, 1);
                                    Thread.Sleep(20);
                                    Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Day.ToString(), NumberStyles.HexNumber);
                                    this._SerialPort1.Write(Data_Send, 0, 1);
                                    Thread.Sleep(20);
                                    Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Month.ToString(), NumberStyles.HexNumber);
                                    this._SerialPort1.Write(Data_Send, 0, 1);
                                    Thread.Sleep(20);
                                    // The four-digit year parsed as hex does not fit in one byte.
                                    // The cast keeps only the low byte, which holds the year's
                                    // last two digits in binary-coded decimal.
                                    Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Year.ToString(), NumberStyles.HexNumber);
                                    this._SerialPort1.Write(Data_Send, 0, 1);

                                    this._SerialPort1.Close();
                                    ErrorMsg = "";
                                    return true;
                                }
                                #endregion

                                // The first record was counted when it was read, so after this
                                // increment ReceiveDataNum is the number of records including this
                                // frame.
                                ReceiveDataNum++;

                                // A frame beyond the header's count that is not the FF marker
                                // fails the upload. With a count of 10, ten records followed by
                                // the FF frame succeed, while an eleventh non-FF frame returns
                                // false with 通讯异常.
                                if (ReceiveDataNum > NumberOfData)
                                {
                                    ErrorMsg = "通讯异常！";
                                    this._SerialPort1.Close();
                                    return false;
                                }

                                String ML_Str = "";
                                String FanZhiKong_Str = "";
                                String ShuWeiFu_Str = "";
                                FanZhiKong_Str = Data_Recv[5].ToString("X2").Trim() + Data_Recv[6].ToString("X2").Trim() +
                                    Data_Recv[7].ToString("X2").Trim() + Data_Recv[8].ToString("X2").Trim();

                                ML_Str = DateTime.Now.Year.ToString("D4") + "-" + int.Parse(Data_Recv[4].ToString("X2").Substring(1, 1),
                                    NumberStyles.HexNumber).ToString("D2") + "-"
                                    + Data_Recv[3].ToString("X2").Trim() + " "
                                    + Data_Recv[2].ToString("X2").Trim() + ":"
                                    + Data_Recv[1].ToString("X2").Trim() + ":00";
                                DateTime ML_DateTime = DateTime.Now;
                                if (DateTime.TryParse(ML_Str, out ML_DateTime))
                                {
                                    if (ML_DateTime.Month > DateTime.Now.Month)//跨年问题
                                    {
                                        //若大于当前年份则为上一年，去年
                                        ML_DateTime = ML_DateTime.AddYears(-1);
                                        ML_Str = ML_DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                }
                                ShuWeiFu_Str = int.Parse(Data_Recv[4].ToString("X2").Substring(0, 1),
                                    NumberStyles.HexNumber).ToString();

                                Class_DeviceData_3000EF ML_CDD3000EF = new Class_DeviceData_3000EF();
                                ML_CDD3000EF.Patrol_CardNumber = FanZhiKong_Str;
                                ML_CDD3000EF.Patrol_DeviceNumber = str_PatrolDeviceNumber;
                                ML_CDD3000EF.Patrol_EventNumber = ShuWeiFu_Str;
                                ML_CDD3000EF.Patrol_Time = ML_Str;
                                List_DeviceData_Ls.Add(ML_CDD3000EF);
                                if (this._Frm != null)
                                {
                                    this._Frm.Set_Label_Text();
                                }
                            }
                        }
                    }
                }
                else
                {
                    //检查数据是否接收完:如果未接收完则继续发送控制码（0x55）继续接收数据
                    this._SerialPort1.DiscardInBuffer();
                    //继电器初始化指令:爷电器未初始化：控制码（0x55），继电器初始化：控制码（0x30）
                    Data_Send[0] = 0x55;
                    this._SerialPort1.Write(Data_Send, 0, 1);
                    // At 2400 baud, 90000 / 2400 is 37 in integer division, so the wait is 57 ms.
                    // At 9600 baud it is 9, so the wait is 29 ms.
                    Thread.Sleep(20 + 90000 / this._BaudRate);
                }
            }
            // This is reached only when _Disposing stops the loops: false with an empty ErrorMsg,
            // and the list holds the records gathered so far.
            Thread.Sleep(100);
            this._SerialPort1.Close();
            ErrorMsg = "";
            return false;
        }
        /// <summary>
        /// Uses the same header, record format, FF marker and clock write-back as Upload_3000EF,
        /// but starts the device with a burst of 0x00 bytes instead of 0x30. It sends 0x55 only
        /// once, waits at most 6 seconds for the header and 3 seconds for each record, and shows
        /// every record through Set_Rich_Text as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Boolean Upload_3000EF_Display(Int32 Time_out, DateTime CorrectionTime, out String ErrorMsg, out List<Class_DeviceData_3000EF> List_DeviceData_Ls)
        {
            List_DeviceData_Ls = new List<Class_DeviceData_3000EF>();
            string str_PatrolDeviceNumber = "";
            //打开串口
            try
            {
                this._SerialPort1.PortName = this._PortName;
                this._SerialPort1.DataBits = 8;
                this._SerialPort1.StopBits = StopBits.One;
                this._SerialPort1.Parity = Parity.None;
                this._SerialPort1.BaudRate = this._BaudRate;
                this._SerialPort1.ReadBufferSize = 1024;
                this._SerialPort1.WriteBufferSize = 512;
                this._SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            this._SerialPort1.DiscardInBuffer();
            this._SerialPort1.DiscardOutBuffer();

            //计时
            DateTime DateTimeStart = DateTime.Now;
            this._SerialPort1.DiscardInBuffer();
            this._SerialPort1.DiscardOutBuffer();
            //发送控制码（0x00）
            byte[] Data_Send = new byte[] { 0x00 };
            // Writes 0x00 a hundred times with 20 ms gaps, about two seconds in all. A dispose
            // request stops further writes, but the loop still counts through its 100 passes
            // without sleeping.
            for (Int32 ML = 0; ML < 100; ML++)
            {
                if (!this._Disposing)
                {
                    this._SerialPort1.Write(Data_Send, 0, 1);
                    if (ML != 99)
                        Thread.Sleep(20);
                }
            }
            // After the burst, 500 ms pass and the input buffer is cleared, so bytes received
            // during the burst are dropped before the header is awaited.
            Thread.Sleep(500);
            this._SerialPort1.DiscardInBuffer();
            //发送控制码（0x55）:巡更爷数据下载模式
            Data_Send[0] = 0x55;
            this._SerialPort1.Write(Data_Send, 0, 1);

            //等待数据
            DateTime DateTimeOld = DateTime.Now;
            // Unlike Upload_3000EF, a missing header is not requested again. The method gives up
            // with 通讯异常 after 6 seconds.
            while (this._SerialPort1.BytesToRead < 9 && !this._Disposing)
            {
                TimeSpan TS = DateTime.Now - DateTimeOld;
                if (TS.TotalSeconds > 6)//考虑超时的情况
                {
                    ErrorMsg = "通讯异常！";
                    this._SerialPort1.Close();
                    return false;
                }
            }
            // The wait loop also ends on a dispose request; this path closes the port and returns
            // false with an empty message and an empty list.
            if (this._Disposing)
            {
                this._SerialPort1.Close();
                ErrorMsg = "";
                return false;
            }
            byte[] Data_Recv = new byte[9];
            this._SerialPort1.Read(Data_Recv, 0, 9);

            // Same header layout as Upload_3000EF: the count is bytes 4 to 6 divided by 8, and the
            // device number is bytes 1 and 2.
            String ML_String = Data_Recv[4].ToString("X2").Trim() + Data_Recv[5].ToString("X2").Trim()
                + Data_Recv[6].ToString("X2").Trim();

            Int32 NumberOfData = Convert.ToInt32(ML_String, 16);
            NumberOfData = NumberOfData / 8;
            Int32 ReceiveDataNum = 0;
            if (NumberOfData == 0)//考虑巡更工未巡更的情况
            {
                ErrorMsg = "没有数据！";
                this._SerialPort1.Close();
                return false;
            }
            else
            {
                if (this._Frm != null)
                {
                    this._Frm.SetMaxValue(NumberOfData);
                }

                str_PatrolDeviceNumber = Data_Recv[1].ToString("X2").Trim() +
                    Data_Recv[2].ToString("X2").Trim();
                while (this._Disposing == false)
                {
                    if (ReceiveDataNum == 0)
                    {
                        //发送控制码（0x04）
                        Data_Send[0] = 0x04;
                        this._SerialPort1.Write(Data_Send, 0, 1);

                        //等待数据
                        DateTimeOld = DateTime.Now;
                        while (this._Disposing == false && this._SerialPort1.BytesToRead < 9)
                        {
                            TimeSpan TS = DateTime.Now - DateTimeOld;
                            // The first record here also waits at most 3 seconds.
                            if (TS.TotalSeconds > 3)//考虑超时的情况
                            {
                                ErrorMsg = "通讯超时！";
                                this._SerialPort1.Close();
                                return false;
                            }
                        }
                        if (this._Disposing) break;

                        Data_Recv = new byte[9];
                        this._SerialPort1.Read(Data_Recv, 0, 9);
                        ReceiveDataNum++;
                        String FanZhiKong_Str = "";
                        String ML_Str = "";
                        String ShuWeiFu_Str = "";
                        FanZhiKong_Str = Data_Recv[5].ToString("X2").Trim() + Data_Recv[6].ToString("X2").Trim() +
                            Data_Recv[7].ToString("X2").Trim() + Data_Recv[8].ToString("X2").Trim();
                        ML_Str = DateTime.Now.Year.ToString("D4") + "-" + int.Parse(Data_Recv[4].ToString("X2").Substring(1, 1),
                            NumberStyles.HexNumber).ToString("D2") + "-"
                            + Data_Recv[3].ToString("X2").Trim() + " "
                            + Data_Recv[2].ToString("X2").Trim() + ":"
                            + Data_Recv[1].ToString("X2").Trim() + ":00";

                        DateTime ML_DateTime = DateTime.Now;
                        if (DateTime.TryParse(ML_Str, out ML_DateTime))
                        {
                            if (ML_DateTime.Month > DateTime.Now.Month)//跨年问题
                            {
                                //若大于当前年份则为上一年，去年
                                ML_DateTime = ML_DateTime.AddYears(-1);
                                ML_Str = ML_DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }

                        ShuWeiFu_Str = int.Parse(Data_Recv[4].ToString("X2").Substring(0, 1),
                            NumberStyles.HexNumber).ToString();

                        Class_DeviceData_3000EF ML_CDD3000EF = new Class_DeviceData_3000EF();
                        ML_CDD3000EF.Patrol_CardNumber = FanZhiKong_Str;
                        ML_CDD3000EF.Patrol_DeviceNumber = str_PatrolDeviceNumber;
                        ML_CDD3000EF.Patrol_EventNumber = ShuWeiFu_Str;
                        ML_CDD3000EF.Patrol_Time = ML_Str;
                        List_DeviceData_Ls.Add(ML_CDD3000EF);
                        if (this._Frm != null)
                        {
                            this._Frm.Set_Label_Text();
                            // Each record is also added to the form as one line of text with its
                            // card number and timestamp.
                            this._Frm.Set_Rich_Text("钮号：" + FanZhiKong_Str + "，时间：" + ML_Str + "\n");
                        }
                    }
                    else
                    {
                        Data_Send[0] = 0x00;
                        this._SerialPort1.Write(Data_Send, 0, 1);

                        //等待数据
                        DateTimeOld = DateTime.Now;
                        while (this._Disposing == false && this._SerialPort1.BytesToRead < 9)
                        {
                            TimeSpan TS = DateTime.Now - DateTimeOld;
                            if (TS.TotalSeconds > 3)//考虑超时的情况
                            {
                                ErrorMsg = "通讯超时！";
                                this._SerialPort1.Close();
                                return false;
                            }
                        }
                        if (this._Disposing) break;

                        Data_Recv = new byte[9];
                        this._SerialPort1.Read(Data_Recv, 0, 9);

                        #region 接收到的控制码为ff时
                        // Same end marker and clock write-back as Upload_3000EF. DateTimeStart
                        // here is taken just after the port opens, so the two-second 0x00 burst is
                        // included in the added time.
                        if (Data_Recv[1].ToString("X2").Trim() == "FF")
                        {
                            //开始校准时间
                            TimeSpan TS = DateTime.Now - DateTimeStart;
                            DateTime ML_CorrectionDateTime = CorrectionTime.AddSeconds(TS.TotalSeconds);
                            Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Minute.ToString(), NumberStyles.HexNumber);
                            this._SerialPort1.Write(Data_Send, 0, 1);
                            Thread.Sleep(20);
                            Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Hour.ToString(), NumberStyles.HexNumber);
                            this._SerialPort1.Write(Data_Send, 0, 1);
                            Thread.Sleep(20);
                            Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Day.ToString(), NumberStyles.HexNumber);
                            this._SerialPort1.Write(Data_Send, 0, 1);
                            Thread.Sleep(20);
                            Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Month.ToString(), NumberStyles.HexNumber);
                            this._SerialPort1.Write(Data_Send, 0, 1);
                            Thread.Sleep(20);
                            Data_Send[0] = (byte)Int32.Parse(ML_CorrectionDateTime.Year.ToString(), NumberStyles.HexNumber);
                            this._SerialPort1.Write(Data_Send, 0, 1);

                            this._SerialPort1.Close();
                            ErrorMsg = "";
                            return true;
                        }
                        #endregion

                        ReceiveDataNum++;

                        if (ReceiveDataNum > NumberOfData)
                        {
                            ErrorMsg = "通讯异常！";
                            this._SerialPort1.Close();
                            return false;
                        }

                        String ML_Str = "";
                        String FanZhiKong_Str = "";
                        String ShuWeiFu_Str = "";
                        FanZhiKong_Str = Data_Recv[5].ToString("X2").Trim() + Data_Recv[6].ToString("X2").Trim() +
                            Data_Recv[7].ToString("X2").Trim() + Data_Recv[8].ToString("X2").Trim();

                        ML_Str = DateTime.Now.Year.ToString("D4") + "-" + int.Parse(Data_Recv[4].ToString("X2").Substring(1, 1),
                            NumberStyles.HexNumber).ToString("D2") + "-"
                            + Data_Recv[3].ToString("X2").Trim() + " "
                            + Data_Recv[2].ToString("X2").Trim() + ":"
                            + Data_Recv[1].ToString("X2").Trim() + ":00";
                        DateTime ML_DateTime = DateTime.Now;
                        if (DateTime.TryParse(ML_Str, out ML_DateTime))
                        {
                            if (ML_DateTime.Month > DateTime.Now.Month)//跨年问题
                            {
                                //若大于当前年份则为上一年，去年
                                ML_DateTime = ML_DateTime.AddYears(-1);
                                ML_Str = ML_DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        ShuWeiFu_Str = int.Parse(Data_Recv[4].ToString("X2").Substring(0, 1),
                            NumberStyles.HexNumber).ToString();

                        Class_DeviceData_3000EF ML_CDD3000EF = new Class_DeviceData_3000EF();
                        ML_CDD3000EF.Patrol_CardNumber = FanZhiKong_Str;
                        ML_CDD3000EF.Patrol_DeviceNumber = str_PatrolDeviceNumber;
                        ML_CDD3000EF.Patrol_EventNumber = ShuWeiFu_Str;
                        ML_CDD3000EF.Patrol_Time = ML_Str;
                        List_DeviceData_Ls.Add(ML_CDD3000EF);
                        if (this._Frm != null)
                        {
                            this._Frm.Set_Label_Text();
                            this._Frm.Set_Rich_Text("钮号：" + FanZhiKong_Str + "，时间：" + ML_Str + "\n");
                        }
                    }
                }
            }
            Thread.Sleep(100);
            this._SerialPort1.Close();
            ErrorMsg = "";

            // Reached only after a dispose request. It returns false with an empty message, and
            // the list keeps the records read so far.
            return false;
        }
        /// <summary>
        /// Reads a device with a different framing. An 8-byte header holds the device number in
        /// bytes 0 and 1 and the count in bytes 2 to 4. Records then arrive in 96-byte blocks of
        /// twelve 8-byte records without a per-record request, and the method finally writes five
        /// bytes taken from CalibrationTime. There is no FF-frame handshake, no progress reporting
        /// and no year adjustment.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Boolean Upload_3000R(Int32 Time_out, String CalibrationTime, out String ErrorMsg, out List<Class_DeviceData_3000EF> List_DeviceData_Ls)
        {
            List_DeviceData_Ls = new List<Class_DeviceData_3000EF>();
            string str_PatrolDeviceNumber = "";
            //打开串口
            try
            {
                this._SerialPort1.PortName = this._PortName;
                this._SerialPort1.DataBits = 8;
                this._SerialPort1.StopBits = StopBits.One;
                this._SerialPort1.Parity = Parity.None;
                this._SerialPort1.BaudRate = this._BaudRate;
                this._SerialPort1.ReadBufferSize = 1024;
                this._SerialPort1.WriteBufferSize = 512;
                this._SerialPort1.Open();
            }
            catch
            {
                ErrorMsg = "串口打开失败！";
                return false;
            }
            this._SerialPort1.DiscardInBuffer();
            this._SerialPort1.DiscardOutBuffer();

            //发送控制码（0x30）两次
            byte[] Data_Send = new byte[] { 0x30 };
            // 0x30 is written twice, then 0x55, then a one-second pause follows before the header
            // is awaited. Nothing received in between is discarded, so the header is taken from
            // the first 8 bytes in the buffer.
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(20);

            //发送控制码（0x55）:巡更爷数据下载模式
            Data_Send[0] = 0x55;
            this._SerialPort1.Write(Data_Send, 0, 1);
            Thread.Sleep(1000);//线程休眠，继电器每920ms返回一个数据

            DateTime DateTimeOld;
            //等待数据
            DateTimeOld = DateTime.Now;
            // Waits up to 3 seconds, after the one-second pause, for the 8-byte header.
            while (this._SerialPort1.BytesToRead < 8 && !this._Disposing)
            {
                TimeSpan TS = DateTime.Now - DateTimeOld;
                if (TS.TotalSeconds > 3)//考虑超时的情况
                {
                    ErrorMsg = "通讯异常！";
                    this._SerialPort1.Close();
                    return false;
                }
            }
            if (this._Disposing)
            {
                this._SerialPort1.Close();
                ErrorMsg = "";
                return false;
            }
            byte[] Data_Recv = new byte[8];
            this._SerialPort1.Read(Data_Recv, 0, 8);

            // For example, count bytes 00 00 F0 give 240, which divided by 8 is 30 records.
            String ML_String = Data_Recv[2].ToString("X2").Trim() + Data_Recv[3].ToString("X2").Trim()
                + Data_Recv[4].ToString("X2").Trim();

            Int32 NumberOfData = Convert.ToInt32(ML_String, 16);
            NumberOfData = NumberOfData / 8;
            Int32 ReceiveDataNum = 0;
            if (NumberOfData == 0)//考虑巡更工未巡更的情况
            {
                ErrorMsg = "没有数据！";
                this._SerialPort1.Close();
                return false;
            }
            else
            {
                // The number of blocks read is the count divided by 12, plus 2. With 30 records
                // that is 2 + 2 = 4 blocks, or 384 bytes, so if the device sends fewer, the
                // missing block times out after 3 seconds and the upload fails with 通讯异常.
                Int32 NumberTime = (NumberOfData / 12) + 2;//每次接收12条记录

                str_PatrolDeviceNumber = Data_Recv[0].ToString("X2").Trim() +
                    Data_Recv[1].ToString("X2").Trim();
                for (Int32 ForLoop_NumberTime = 1; ForLoop_NumberTime <= NumberTime; ForLoop_NumberTime++)
                {
                    DateTimeOld = DateTime.Now;
                    // Each block must be fully buffered, all 96 bytes, within 3 seconds of the
                    // previous block being read.
                    while (this._Disposing == false && this._SerialPort1.BytesToRead < 96)
                    {
                        TimeSpan TS = DateTime.Now - DateTimeOld;
                        if (TS.TotalSeconds > 3)//考虑超时的情况
                        {
                            ErrorMsg = "通讯异常！";
                            this._SerialPort1.Close();
                            return false;
                        }
                    }
                    if (this._Disposing)
                    {
                        this._SerialPort1.Close();
                        ErrorMsg = "";
                        return false;
                    }
                    Data_Recv = new byte[96];
                    this._SerialPort1.Read(Data_Recv, 0, 96);

                    byte[] byt_Temp;
                    for (Int32 ForLoop_Time = 1; ForLoop_Time <= 12; ForLoop_Time++)//1-》12
                    {
                        byt_Temp = new byte[8];
                        Int32 i = 0;//0-》7
                        // Copies the eight bytes of record ForLoop_Time, from offset (ForLoop_Time
                        // - 1) * 8 through that offset plus 7, into byt_Temp.
                        for (Int32 ForTime = (ForLoop_Time - 1) * 8; ForTime < ((ForLoop_Time - 1) * 8 + 8); ForTime++)//0-(96-1)
                        {
                            byt_Temp[i] = Data_Recv[ForTime];
                            i++;
                        }

                        ReceiveDataNum++;
                        // The break leaves only the 12-record loop, not the block loop.
                        // ReceiveDataNum keeps rising, so once the count is passed every later
                        // block is read and skipped: with 30 records, block 3 stops at its seventh
                        // slot and block 4 at its first. A record starting FF FF ends only the
                        // current block, and the following blocks are still parsed.
                        if (ReceiveDataNum > NumberOfData ||
                            byt_Temp[0].ToString("X2") + byt_Temp[1].ToString("X2") == "FFFF")
                        {
                            break;
                        }
                        String FanZhiKong_Str = "";
                        String ML_Str = "";
                        String ShuWeiFu_Str = "";
                        FanZhiKong_Str = byt_Temp[4].ToString("X2").Trim() + byt_Temp[5].ToString("X2").Trim() +
                            byt_Temp[6].ToString("X2").Trim() + byt_Temp[7].ToString("X2").Trim();
                        // Record layout: byte 0 is the minute, byte 1 the hour and byte 2 the day.
                        // Byte 3 holds the month in its low nibble and the event number in its
                        // high nibble, and bytes 4 to 7 hold the card number. Fields are printed
                        // as hex as in Upload_3000EF, and the current year is used without the
                        // month check.
                        ML_Str = DateTime.Now.Year.ToString("D4") + "-" + int.Parse(byt_Temp[3].ToString("X2").Substring(1, 1),
                            NumberStyles.HexNumber).ToString("D2") + "-"
                            + byt_Temp[2].ToString("X2").Trim() + " "
                            + byt_Temp[1].ToString("X2").Trim() + ":"
                            + byt_Temp[0].ToString("X2").Trim() + ":00";
                        ShuWeiFu_Str = int.Parse(byt_Temp[3].ToString("X2").Substring(0, 1),
                            NumberStyles.HexNumber).ToString();

                        Class_DeviceData_3000EF ML_CDD3000EF = new Class_DeviceData_3000EF();
                        ML_CDD3000EF.Patrol_CardNumber = FanZhiKong_Str;
                        ML_CDD3000EF.Patrol_DeviceNumber = str_PatrolDeviceNumber;
                        ML_CDD3000EF.Patrol_EventNumber = ShuWeiFu_Str;
                        ML_CDD3000EF.Patrol_Time = ML_Str;
                        List_DeviceData_Ls.Add(ML_CDD3000EF);
                    }
                }

                //开始校准时间
                Data_Send[0] = (byte)Int32.Parse(CalibrationTime.Substring(10, 2), NumberStyles.HexNumber);
                // Together with the assignment above, the two-character groups at offsets 10, 8,
                // 6, 4 and 2 of CalibrationTime are each parsed as hex and written in that order
                // with 20 ms gaps. A group "37" goes out as 0x37, and the string needs at least 12
                // characters.
                this._SerialPort1.Write(Data_Send, 0, 1);
                Thread.Sleep(20);
                Data_Send[0] = (byte)Int32.Parse(CalibrationTime.Substring(8, 2), NumberStyles.HexNumber);
                this._SerialPort1.Write(Data_Send, 0, 1);
                Thread.Sleep(20);
                Data_Send[0] = (byte)Int32.Parse(CalibrationTime.Substring(6, 2), NumberStyles.HexNumber);
                this._SerialPort1.Write(Data_Send, 0, 1);
                Thread.Sleep(20);
                Data_Send[0] = (byte)Int32.Parse(CalibrationTime.Substring(4, 2), NumberStyles.HexNumber);
                this._SerialPort1.Write(Data_Send, 0, 1);
                Thread.Sleep(20);
                Data_Send[0] = (byte)Int32.Parse(CalibrationTime.Substring(2, 2), NumberStyles.HexNumber);
                this._SerialPort1.Write(Data_Send, 0, 1);

                Thread.Sleep(100);
                // True is returned once all blocks are read and the five bytes are written; no
                // acknowledgement from the device is read.
                this._SerialPort1.Close();
                ErrorMsg = "";
                return true;
            }
        }
    }
}

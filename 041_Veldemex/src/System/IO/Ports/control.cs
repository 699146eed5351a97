/*
 * Wraps a SerialPort in a command and reply helper. send empties the buffers, writes the command,
 * then blocks in threadStart until a receiver has stored a reply ending in the delimiter, or the
 * timeout in seconds has passed. Replies come from the SerialPort DataReceived event, or, when
 * UseCPP is set, from a background scanPort loop that polls GaldaBex.SgSerialPort every sleepTime
 * milliseconds. Both paths share buffer, receivedBytes, logView and the run flag, raise portEvent
 * and add to the log. Settings round-trip through a comma string, and the natural-order comparer
 * compares digit runs by their numeric value.
 */
namespace System.IO.Ports
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.IO;
    using System.Text;
    using System.Threading;

    //*********************************************************************************************
    //	
    //	File:			RS232.cs			
    //			
    //	Description:	This class provides user-friendly, event-driven methods
    //                  for accessing serial ports in C#.
    //
    //*********************************************************************************************
    //	   
    /// <summary>
    /// Provides serial port class that is event driven.  
    /// </summary>
    ///		

    public class RS232 : IDisposable
    {
        /// <summary>
        /// Also used in UseCPP mode, where openScanPort reads the port name, baud, data bits,
        /// parity and stop bits from it.
        /// </summary>
        private readonly SerialPort sp;
        private Thread thread;
        private Thread scanThread;
        /// <summary>
        /// Marked volatile because a receiver thread clears it while threadStart polls it; in
        /// UseCPP mode it also keeps scanPort looping until close clears it.
        /// </summary>
        private volatile bool run;
        /// <summary>
        /// Holds the last complete reply, including its delimiter; send empties it so threadStart
        /// waits only for a new reply.
        /// </summary>
        private String buffer = "";
        /// <summary>
        /// In seconds; the wait loop multiplies it by 1000.
        /// </summary>
        private int timeout = 2; //delault.2 Seconds timeout value.
        private bool logging, locked, closing;
        /// <summary>
        /// Kept to at most Capacity entries (10), because both receivers drop the oldest entry
        /// before adding once Count equals Capacity.
        /// </summary>
        private readonly System.Collections.ArrayList logView = new System.Collections.ArrayList(10);  //Last 10 events.
        private string fName = "c:\\SerialPort.log";  //log file.

        private bool validPort = true;  //default.
        /// <summary>
        /// Text received after the last delimiter; it is put in front of the next reply.
        /// </summary>
        private string receivedBytes = "";
        /// <summary>
        /// A value of '\0' makes every non-empty chunk count as a complete reply.
        /// </summary>
        private char delim = '\r';  //Used to detect end of receive.

        /// <summary>
        /// Chooses how send waits: true sleeps on the calling thread in 50 ms steps; false runs the
        /// loop on another thread that spins on Environment.TickCount.
        /// </summary>
        private bool useThreadSleep = true;  //Use fast counter or use system Sleep?

        private const int sleepTime = 10; //For Win98, due to its ticket count problem.
        private bool useCPP;
        /// <summary>
        /// Bytes requested per scanPort pass; the UseCPP setter recomputes it.
        /// </summary>
        private int cacheSize = 800; //default. for OS (WIN9X), 800 bytes/10ms to avoid losing any data.
        /// <summary>
        /// Serializes appends to the log file when writes come from several threads.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// RS232 public constructor
        /// </summary>
        /// <example>E.g RS232("COM1", 9600, Parity.NONE, (byte) 8, StopBits.ONE,2);</example>
        /// <param name="com">Port Name E.g "COM1".</param>
        /// <param name="baud">BaudRate E.g 9600, 115200.</param>
        /// <param name="parity">Parity Enum.</param>
        /// <param name="dataBits">Datbits (ucsalbe 8).</param>
        /// <param name="stopBits">StopBits Enum.</param>
        /// <param name="timeout">Dfault. 2 second timeout.</param>

        public RS232(string com, int baud, Parity parity, byte dataBits, StopBits stopBits, int timeout)
        {
            this.sp = new SerialPort(com, baud, parity, dataBits, stopBits);
            this.sp.DiscardNull = true;
            this.timeout = timeout;
        }

        public bool UseCPP
        {
            get { return useCPP; }
            set
            {
                useCPP = value;
                if (value == true)
                {
                    // Bits per millisecond times the scan interval, for example 9600 * 8.0 / 1000
                    // * 10 = 768 bytes. It uses the baud rate at this moment, so setBaud
                    // afterwards leaves it unchanged; set UseCPP after the speed is configured.
                    cacheSize = (int)(sp.BaudRate * 8.0 / 1000 * sleepTime);
                }
            }
        }
        /// <summary>
        /// Timeout 0 means threadStart stops at its first check, so send returns at once unless a
        /// reply is already buffered.
        /// </summary>
        public RS232() : this("COM1", 9600, Parity.None, 8, StopBits.One, 0) { }
        

        /// <summary>
        /// RS232 public constructor
        /// </summary>
        /// <param name="portSettings">
        /// Example of port settings format: COM1, 57600, N, 8, 1, 2.
        /// COM1 - port 1
        /// 57600 - baud
        /// N - no parity
        /// 8 - data bits 
        /// 1 - stop bits
        /// 2 - receive timeout 2 second. 
        /// </param>

        public RS232(string portSettings)
        {
            
            // Fields are compared exactly against the letter codes, so any parity that is not
            // recognised becomes None and any stop bits value that is not recognised becomes One.
            string[] setting = portSettings.Split(',');
            // Extra fields after the sixth are ignored. Fewer than six fields throw
            // FormatException, and non-numeric baud, data bits or timeout values throw from
            // Convert.
            if (setting.Length >= 6)
            {
                this.sp = new SerialPort();
                this.sp.PortName = setting[0];
                this.sp.BaudRate = Convert.ToInt32(setting[1]);
                string parity = setting[2];
                if (parity.Equals("O")) //odd
                    this.sp.Parity = Parity.Odd;
                else if (parity.Equals("E")) //even
                    this.sp.Parity = Parity.Even;
                else if (parity.Equals("M")) //mark
                    this.sp.Parity = Parity.Mark;
                else if (parity.Equals("S")) //space
                    this.sp.Parity = Parity.Space;
                else
                    this.sp.Parity = Parity.None;  //Default
                this.sp.DataBits = Convert.ToByte(setting[3]);  //datna bits
                string stopBits = setting[4];
                if (stopBits.Equals("1.5")) //1.5 bits
                    this.sp.StopBits = StopBits.OnePointFive;
                else if (stopBits.Equals("2")) //2 bits
                    this.sp.StopBits = StopBits.Two;
                else
                    this.sp.StopBits = StopBits.One;  //default. 1 bit
                this.sp.DiscardNull = true;
                this.timeout = Convert.ToInt32(setting[5]); //Timeout in seconds.
            }
            else
                throw new FormatException("String could not be interpreted as port settings.");
        }

        /// <summary>
        /// Open up the receive process.
        /// </summary>
        

        public void open()
        {
            //Opens the serial port and register for the events.
            if (useCPP)
            {
                // In UseCPP mode open only starts the scan thread, and only once; scanPort itself
                // opens the port on its first pass. run is set before Start so the loop does not
                // exit at once.
                if (run == false)
                {
                    closing = false;
                    Thread t = new Thread(scanPort);
                    t.IsBackground = true;
                    scanThread = t;
                    run=true;
                    t.Start();
                }
                return;
            }
            // Calling open on a port that is already open does nothing.
            if (!sp.IsOpen) 
            {
                if (logging)
                    write(String.Format("Opening {0} ", sp.PortName));

                // Resets the flags left by close, so a reopened port accepts sends and events
                // again.
                locked = false;
                validPort = true; //Lets try.
                closing = false;

                try
                {
                    sp.Open();
                    // The handler is attached only after Open succeeds, so a failed open attaches
                    // nothing.
                    sp.DataReceived += OnReceivedEvent;
                    buffer = "";
                    if (logging)
                        write("OPENED -OK ");
                }
                catch (UnauthorizedAccessException)
                {
                    // These failures do not throw; callers check isPortValid. Other exception
                    // types, such as IOException, are not caught here and reach the caller.
                    validPort = false;
                }
                catch (ArgumentException)
                {
                    validPort = false;
                }
                catch (System.Runtime.InteropServices.COMException)  //For port disabled.
                {
                    validPort = false;
                }
            }
        }

        private void openScanPort()
        {
                    // For example "COM3" gives 3. A name without digits throws, and scanPort's
                    // catch absorbs that.
                    int portNo = Convert.ToInt32(sp.PortName.Replace("COM", ""));
                    // Maps stop bits to 0, 1 or 2 for One, OnePointFive and Two. Parity is passed
                    // as the enum's GetHashCode, which is its underlying integer value.
                    int stopbits = 0;
                    if (sp.StopBits == System.IO.Ports.StopBits.OnePointFive)
                        stopbits = 1;
                    else if (sp.StopBits == System.IO.Ports.StopBits.Two)
                        stopbits = 2;
                    if (!GaldaBex.SgSerialPort.IsOpen())
                    {
                        // A nonzero result marks the port invalid. isOpened stays false, so
                        // scanPort tries again on its next pass.
                        if (GaldaBex.SgSerialPort.Open(portNo, sp.BaudRate, sp.DataBits, sp.Parity.GetHashCode(), stopbits) != 0)
                            validPort = false; //invalid port. open fail!
                    }
        }

        /// <summary>
        /// Send a string to serial port.
        /// </summary>
        /// <param name="cmd">cmd to be sent</param>


        public void send(string cmd)
        {
            if (useCPP)
            {
                // The UseCPP path writes the ASCII bytes and returns without clearing buffers,
                // locking, logging or waiting; any reply arrives through scanPort and portEvent.
                byte[] datas = StringToByteArray(cmd);
                GaldaBex.SgSerialPort.Write(datas, datas.Length);
                return;
            }
            // After close sets closing, send does nothing until open clears it.
            if (!closing)
            {
                // Emptying first ensures the wait ends only on a reply to this command. flush also
                // drops pending input and clears logView, so the log view holds only replies since
                // the last send.
                buffer = "";
                flush();
                // Used only for the log line: CR, LF and TAB are shown as bracketed names.
                string cmdStr = cmd.Replace("\r", "[CR]").Replace("\n", "[LF]").Replace("\t", "[TAB]");
                // On the useThreadSleep path nothing in send clears this again. It stays true
                // until flush, close, open or Dispose.
                locked = true;  //Locked unitl receive delimiter or time out.

                sp.Write(cmd);

                if (logging)
                    write("Send: " + cmdStr);
                // threadStart loops while this is true, and a receiver clears it when a delimited
                // reply arrives.
                run = true; //start thread.

                // Both branches block the caller, because the new thread is joined at once. send
                // returns only after a reply or the timeout.
                if(!useThreadSleep)
                {
                    thread = new Thread(threadStart);
                    thread.Name = "PortTimeout";
                    thread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    thread.IsBackground = true;
                    thread.Start();
                    thread.Join();
                    locked = false;
                }
                else
                    threadStart();
            }
        }

        private void threadStart()
        {
            // tick1 is used only by the TickCount branch. tick2 adds up the nominal sleep time.
            int tick1 = Environment.TickCount;
            int tick2 = 0;
            while (run)
            {
                // A non-empty buffer means a receiver stored a reply, since send emptied it before
                // writing.
                if (this.buffer.Length != 0) //Did we rcv the desired returns yet?
                    run = false;
                else
                {
                    if (useThreadSleep) //use system's counter by default.
                    {
                        // With timeout 2 this allows 40 sleeps of 50 ms. Time spent outside Sleep
                        // is not counted, so the real wait can run somewhat longer.
                        if (tick2 >= timeout * 1000)
                            run = false;
                        else
                        {
                            tick2 += 50;
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        // This branch spins without sleeping. The int subtraction still gives the
                        // elapsed time when TickCount wraps, because C# arithmetic is unchecked by
                        // default.
                        if ((Environment.TickCount - tick1) >= timeout * 1000)
                            run = false;
                    }
                }
            }
        }


        /// <summary>
        /// Clear out RS232 buffers.
        /// </summary>

        public void flush()
        {
            // Flushes all of the data from the SerialPort's
            // InTray and OutTray.
            if (useCPP)
            {
                // In UseCPP mode only SgSerialPort.Flush is called; buffer, receivedBytes, locked
                // and logView are left as they are.
                GaldaBex.SgSerialPort.Flush();
                return;
            }
            // Pending input is read and dropped, so it cannot be taken for the next reply.
            // SerialPort throws here if the port is not open, which makes send on a closed port
            // fail.
            this.sp.ReadExisting();
            this.receivedBytes = "";  //Empty receive buffer
            this.buffer = ""; //clear buffer for next receive.
            this.locked = false;  //Unlock system.
            this.logView.Clear();  //clear log list

        }

        public bool Dtr
        {
            get
            {
                return sp.DtrEnable;
            }
            set
            {
                sp.DtrEnable = value;
            }
        }

        public bool Rts
        {
            get
            {
                return this.sp.RtsEnable;
            }

            set
            {
                this.sp.RtsEnable = value;
            }
        }


        /// <summary>
        /// Send break to RS232
        /// </summary>
        /// <param name="length">Length of break signal in milliseconds</param>


        public void sendBreak(int length)
        {
            // Set the BreakState property to true to suspend
            // all data transmission.
            this.sp.BreakState = true;
            // The calling thread is blocked for length milliseconds while the break is held.
            Thread.Sleep(length);
            // After the break length, resume data transmission.
            this.sp.BreakState = false;
        }

        /// <summary>
        /// Returns an array with the names of the available serial ports.
        /// </summary>
        /// <returns>Array containing the names of ports.</returns>


        public static string[] GetPortNames()
        {

            return SerialPort.GetPortNames();

        }
        
        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, so portEvent handlers run off the
        /// UI thread.
        /// </summary>
        private void OnReceivedEvent(object sender, SerialDataReceivedEventArgs e)
        {          
            // Read to end to flush all data present at notification.

            string chunk = this.sp.ReadExisting();
            int position;

            // With '\0' the whole chunk is taken as the reply; an empty chunk gives -1 and is only
            // appended.
            if (this.delim == '\0') 
                position = chunk.Length - 1;
            else
                position = chunk.LastIndexOf(this.delim);

            // Example with delim '\r': receivedBytes "AB" and chunk "C\rDE" give position 2,
            // buffer "ABC\r" and receivedBytes "DE". If one chunk holds two delimiters, both
            // replies land in a single buffer, because the last delimiter is used.
            if (position >= 0)
            {
                position += 1;
                buffer = receivedBytes + chunk.Substring(0, position);
                // While closing, buffer, receivedBytes and run are still updated, but no event is
                // raised and nothing is logged.
                if (!closing) 
                {
                    if (this.portEvent != null)
                        this.portEvent(this.buffer);

                    string cmdStr = buffer.Replace("\r", "[CR]").Replace("\n", "[LF]").Replace("\t", "[TAB]");

                    if (this.logging)
                        this.write("Recv: " + cmdStr);
                    if (this.logView.Count == this.logView.Capacity)
                        this.logView.RemoveAt(0);
                    logView.Add(buffer);  //Save to View log
                }
                this.receivedBytes = chunk.Substring(position);  //save extra bytes.
                // Ends the wait in threadStart for the pending send.
                this.run = false;
            }
            else
                this.receivedBytes += chunk;
        }

        /// <summary>
        /// Each pass sleeps sleepTime ms and then either reads up to cacheSize bytes or tries
        /// openScanPort again. Any exception in a pass is swallowed and the loop goes on until
        /// close clears run or a later open has started another scan thread.
        /// </summary>
        private void scanPort()
        {
            while (run)
            {
                try
                {
                    Thread.Sleep(sleepTime); // call scan in every 10ms.
                    if (scanThread != Thread.CurrentThread)
                        break;
                    if (isOpened())
                    {
                        byte[] cache = new byte[cacheSize];

                        // n is used as the number of bytes filled.
                        int n = GaldaBex.SgSerialPort.Read(cache, cache.Length);

                        // ASCII decoding turns bytes above 127 into '?'. An out-of-range n makes
                        // ByteArrayToString return an empty chunk.
                        string chunk = ByteArrayToString(cache, n);
                        int position;

                        if (delim == '\0')
                        {
                            position = chunk.Length - 1;
                        }
                        else
                            position = chunk.LastIndexOf(delim);

                        if (position >= 0)
                        {
                            position += 1;
                            buffer = receivedBytes + chunk.Substring(0, position);
                            if (!closing)
                            {
                                if (portEvent != null)
                                    portEvent.Invoke(this.buffer);

                                // Unlike the event path, the reply is logged without CR, LF and
                                // TAB being replaced.
                                if (logging)
                                    write("Recv: " + this.buffer);

                                if (logView.Count == logView.Capacity)
                                    logView.RemoveAt(0);
                                logView.Add(buffer);  //Save to View log

                            }
                            // run is not cleared here because it also keeps this loop alive; in
                            // UseCPP mode send does not wait, so nothing depends on it.
                            receivedBytes = chunk.Substring(position);  //save extra bytes.

                        }
                        else
                            receivedBytes += chunk;
                    }
                    else
                        openScanPort();
                }
                catch
                { }  // avoid cross thread access crash. 10.09.2014
            }
        }


        /// <summary>
        /// Close the serial port.
        /// </summary>

        public void close()
        {
            // Closes the serial port.
            if (useCPP)
            {
                // scanPort stops after its current pass once run is false.
                run = false;
                GaldaBex.SgSerialPort.Close();

            }
            else if (this.sp != null && this.sp.IsOpen) // non CPP implementation.
            {
                if (this.logging)
                    this.write(String.Format("closing {0}", this.sp.PortName));

                // Set before Close so that data events arriving during the close are neither
                // raised nor logged, and later sends are ignored.
                closing = true;
                this.sp.Close();

                if (this.logging)
                    this.write("CLOSED -OK ");
            }
            // Done on both paths, even when the port was not open.
            this.locked = false;  //extra.
            this.buffer = "";     //extra.

        }
        /// <summary>
        /// Compares port settings and timeout only, not the delimiter, the mode or the open state.
        /// A null argument throws NullReferenceException.
        /// </summary>
        public bool equals(RS232 rs232)
        {
            if
            (
                this.getPort().Equals(rs232.getPort()) &&
                this.getBaud() == rs232.getBaud() &&
                this.getParity() == rs232.getParity() &&
                this.getDataBits() == rs232.getDataBits() &&
                this.getStopBits() == rs232.getStopBits() &&
                this.timeout == rs232.Timeout
            )
            {
                return true;
            }
            else
                return false;
        }

        public void Dispose()
        {
            if (useCPP)
                close();
            this.locked = false;
            // After this sp cannot be used; logging still works because write opens the file for
            // each entry.
            this.sp.Dispose();
            if (this.logging)
                write("Disposed ");
        }


        public int Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// These setters change sp directly. SerialPort refuses to change PortName while the port
        /// is open.
        /// </summary>
        public void setPort(String newPort)
        {
            this.sp.PortName = newPort;
        }
        public void setBaud(int newBaud)
        {
            this.sp.BaudRate = newBaud;
        }
        public void setDataBits(byte newBits)
        {
            this.sp.DataBits = newBits;
        }
        public void setParity(Parity newParity)
        {
            this.sp.Parity = newParity;
        }
        public void setStopBits(StopBits newStopBits)
        {
            this.sp.StopBits = newStopBits;
        }
        public void setDelimiter(char delim)
        {
            this.delim = delim;
        }
        /// <summary>
        /// In UseCPP mode the answer comes from SgSerialPort, not from sp.
        /// </summary>
        public bool isOpened()
        {
            if (useCPP)
                return GaldaBex.SgSerialPort.IsOpen();
            else
                return this.sp.IsOpen;
        }
        public bool isPortValid()
        {
            return validPort;
        }

        /// <summary>
        /// Return last log entry and remove it from the log list.
        /// </summary>
        /// <returns>Last log entry</returns>
        /// 

        public string getLastLogEntry()
        {
            // Removes the newest entry, so repeated calls return entries from newest to oldest and
            // give "" once the list is empty.
            int i = this.logView.Count - 1;
            if (i >= 0)
            {
                String s = this.logView[i].ToString();
                this.logView.RemoveAt(i);
                return s;
            }
            else
                return "";
        }
        
        /// <summary>
        /// Clear out log list.
        /// </summary>
        public void clearLogList()
        {
            logView.Clear();
        }

        /// <summary>
        /// Get log list entry count non destructive. Same as getLogList().Count
        /// </summary>
        public int LogCount
        {
            get
            {
                return this.logView.Count;
            }
        }
        public System.Text.StringBuilder getBuffer()
        {
            // Returns a copy, so edits to the StringBuilder leave buffer unchanged.
            return new System.Text.StringBuilder(this.buffer); //return the received buffer content.
        }
        public System.Collections.ArrayList getLogList()
        {
            // Returns the live list; changes made by the caller alter the log view and how it is
            // trimmed.
            return this.logView;
        }
        public String getPort()
        {
            return this.sp.PortName;
        }
        public int getBaud()
        {
            return this.sp.BaudRate;
        }
        public Parity getParity()
        {
            return this.sp.Parity;
        }

        public int getDataBits()
        {
            return this.sp.DataBits;
        }
        public StopBits getStopBits()
        {
            return this.sp.StopBits;
        }
        public String getDelimiter()
        {
            return this.delim.ToString();
        }
        public bool isRunning()
        {
            // True during a send wait, and in UseCPP mode for as long as scanning runs.
            return this.run;
        }

        public bool Locked
        {
            get
            {
                return this.locked;
            }
        }
        public bool UseThreadSleep
        {
            get { return this.useThreadSleep; }
            set { this.useThreadSleep = value; }
        }
        public string Buffer
        {
            get { return this.buffer; }
            // Assigning a non-empty value ends a running wait at its next check.
            set { this.buffer = value; }
        }
        /// <summary>
        /// Start logging in a log file specified.
        /// </summary>
        /// <param name="fName">File Name including full path. Defalut. c:\SerialPort.log</param>


        public void startLogging(String fName)  //file including full path.
        {
            // Only records the path and turns logging on; write opens the file in append mode for
            // each entry, which creates it if it is missing.
            this.fName = fName;
            this.logging = true;
        }
        private void write(String s)
        {
            try
            {
                lock (this._lockObject) 
                {
                    DateTime time = DateTime.Now;
                    string dateStr = time.Year.ToString() +
                                Format.lockRight(time.Month, 2).Replace(" ", "0") +
                                Format.lockRight(time.Day, 2).Replace(" ", "0");

                    // The file is opened and closed for every entry.
                    using (StreamWriter sw = new StreamWriter(new FileStream(this.fName, FileMode.Append, FileAccess.Write)))
                    {
                        char[] chars = s.ToCharArray();
                        // Adds CRLF unless the entry already ends with a line feed (code 10). An empty
                        // entry, or a last character above 255, throws, and the catch below drops that
                        // entry.
                        if (Convert.ToByte(chars[chars.Length - 1]) != 10)
                            s += "\r\n";
                        // Each line starts with DateTime.ToString in the current culture, then the
                        // milliseconds padded to three digits with spaces replaced by zeros.
                        s = "[" + time.ToString() +
                            "." + Format.lockRight(time.Millisecond, 3).Replace(" ", "0") +
                            "]  -  " + s;
                        sw.Write(s);
                        sw.Close();
                    }
                }
            }
            catch (Exception) //while building cs in no server machine, get FileStream access error. disable for now!
            {
            }
        }

        /// <summary>
        /// Produces the same layout the string constructor parses, for example "COM1,9600,N,8,1,2".
        /// The delimiter and the UseCPP mode are not included.
        /// </summary>
        public override String ToString()
        {
            string str = getPort() + "," + getBaud().ToString() + ",";
            if (getParity().Equals(Parity.None))
                str += "N,";
            else if (getParity().Equals(Parity.Odd))
                str += "O,";
            else if (getParity().Equals(Parity.Even))
                str += "E,";
            else if (getParity().Equals(Parity.Mark))
                str += "M,";
            else if (getParity().Equals(Parity.Space))
                str += "S,";
            str += getDataBits().ToString() + ",";
            if (getStopBits().Equals(StopBits.One))
                str += "1,";
            else if (getStopBits().Equals(StopBits.OnePointFive))
                str += "1.5,";
            else if (getStopBits().Equals(StopBits.Two))
                str += "2,";
            str += Timeout.ToString();  //timeout value.
            return str;
        }

        /// <summary>
        /// Port event handler. Called after a delimiter received.
        /// </summary>
        /// <param name="buffer">Received data as string.</param>

        public event PortEventHandler portEvent;

        private string ByteArrayToString(byte[] bytes, int length)
        {
            try
            {
                // Any exception, such as a negative length or one longer than the array, returns
                // "".
                return new ASCIIEncoding().GetString(bytes,0,length);
            }
            catch
            {
                return "";
            }
        }
        private byte[] StringToByteArray(string str)
        {
            // Characters outside ASCII are encoded as '?'.
            return new ASCIIEncoding().GetBytes(str);
        }
    }

}
namespace System.Collections
{
	//*********************************************************************************************
	//	
	//	File:			NumericComparer.cs
	//			
	//	Description:	This class provides a way to compare two strings.
	//
	//*********************************************************************************************
	//	   
	/// <summary>
	/// Compares two strings
	/// 
	/// This class can be passed to any method that requires a comparer for strings.
	/// e.g. Queue, Stack etc., where you want to access strings using a given order.
	/// 
	/// </summary>
	public class NumericComparer : IComparer
	{		

		/// <summary>
		/// Initializes an instance of the NumericComparer class.
		/// </summary>
		public NumericComparer()
		{
		}
	
		
		/// <summary>
		/// Performs case insensitive comparison of two strings 
		/// </summary>
		/// <param name="x">Object to compare</param>
		/// <param name="y">Object to compare</param>
		/// <returns></returns>
		public int Compare(object x, object y)
		{	
			// Any pair that is not two strings returns -1, whatever the order of the arguments.
			if(x is string && y is string)
				return StringLogicalComparer.Compare((string) x,(string) y);
			else
				return -1;
		}
		
	}

	 /// <summary>
	 /// Walks both strings in step, one position at a time. Digit runs are compared as whole
	 /// numbers, letters are compared without regard to case, and other characters by char code.
	 /// For example "a6" sorts before "a31".
	 /// </summary>
	 public static class StringLogicalComparer
	{
			/// <summary>
			/// Compare two strings in a "logical" way (Eg "a6" will be s
			/// maller than "a31"
			/// </summary>
			/// <param name="s1">The first string to compare</param>
			/// <param name="s2">The second string to compare</param>
			/// <returns>
			/// >0 : String 1 is greater than String 2
			///  0 : String 1 is equal to String 2
			/// <0 : String 1 is less than String 2
			/// </returns>
			public static int Compare(String s1,String s2) 
			{
				//Handle null comparisons first
				if((s1 == null) && (s2==null))
					return 0;
				// A null sorts before any string, and an empty string before any non-empty one.
				if(s1 == null)
					return -1;
				if(s2 == null)
					return 1;

				//Handle empty string comparison
				if(s1.Equals(string.Empty) && s2.Equals(string.Empty))
					return 0;
				if(s1.Equals(string.Empty))
					return -1;
				if(s2.Equals(string.Empty))
					return 1;
			
				// A string starting with a symbol sorts before one starting with a letter or
				// digit, for example "_x" before "a".
				bool isLetter1 = Char.IsLetterOrDigit(s1,0);
				bool isLetter2 = Char.IsLetterOrDigit(s2,0);   

				//If one is letter and the other is symbol, give priority to symbol
				if((isLetter1)&&(!isLetter2))
					return 1;
				if((!isLetter1)&&(isLetter2))
					return -1;
           

			
				int s1Pos=0;  //Initial position in s1 string
				int s2Pos=0;  //Initial position in s2 string

				while(true) 
				{
					bool isDigit1 = Char.IsDigit(s1,s1Pos);
					bool isDigit2 = Char.IsDigit(s2,s2Pos);
					int returnValue;

					// Two letters compare without regard to case, two non-letters compare by char
					// code, and a letter sorts after a non-letter; a result of 0 moves on to the
					// next position.
					if(!isDigit1 && !isDigit2) 
					{

						bool isChar1 = char.IsLetter(s1,s1Pos);
						bool isChar2 = char.IsLetter(s2,s2Pos);

						if((isChar1 && isChar2) || !isChar1 && !isChar2)
						{
							if(isChar1 && isChar2)
								returnValue = char.ToLower(s1[s1Pos]).CompareTo(char.ToLower(s2[s2Pos]));
							else
								returnValue = s1[s1Pos].CompareTo(s2[s2Pos]);

							if(returnValue != 0) return returnValue;
						}
						else if(isChar1 && !isChar2)
							return 1;
						else if(!isChar1 && isChar2)
							return -1;

					}
					else if(isDigit1 && isDigit2) 
					{

						returnValue = CompareNum(s1,ref s1Pos,s2,ref s2Pos);
						if(returnValue != 0) return returnValue;

					}
					else if(isDigit1)
					{
						// A digit sorts before a non-digit at the same position, for example "a1"
						// before "ab".
						return -1;
					}
					else if(isDigit2)
					{
						return 1;
					}

					// After CompareNum both positions rest on the last digit of their runs, so
					// this step moves past the numbers.
					s1Pos++;
					s2Pos++;

					// When one string runs out first it sorts first, for example "ab" before
					// "abc".
					if((s1Pos >= s1.Length) && (s2Pos >= s2.Length))
						return 0;
					if(s1Pos >= s1.Length)
						return -1;
					if(s2Pos >= s2.Length)
						return 1;
				}


			}//Compare
	
			/// <summary>
			/// Compares the digit runs starting at i1 and i2 and leaves each index on the last
			/// digit of its run. Example "a007b" against "a7b": both significant lengths are 1 and
			/// the digits match, but "007" has two more leading zeros, so the result is -1.
			/// </summary>
			private static int CompareNum(String s1,ref int i1,String s2,ref int i2) {
		
				int nzStart1=i1, nzStart2=i2; //nz=non zero
				int end1=i1, end2=i2;
        
				ScanNumEnd(s1,i1, ref end1, ref nzStart1);
				ScanNumEnd(s2,i2, ref end2, ref nzStart2);        
        
				//Begin Comparison
				int start1 = i1;  //Temporary start position of the number segment
				int start2 = i2;
				int returnValue;
		
				//Record the current start numbers
		
				i1=end1-1;
				i2=end2-1;
		
				// For "0031" this is 2. For an all-zero run such as "000" it is 0, and the digit
				// loop below does not run.
				int nonZeroLen1 = end1-nzStart1;  //Length without leading zeros
				int nonZeroLen2 = end2-nzStart2;  //Length without leading zeros
        
				// A longer significant part is the larger number, for example 31 beats 6, whatever
				// its digits are.
				if(nonZeroLen1 < nonZeroLen2) return -1;  //if the length of string is small, it is smaller
				if(nonZeroLen1 > nonZeroLen2) return 1;  //if the length of string is large, it is larger
		
				//Place the offsets at the continue positions
				int index1,index2,cmpEnd;

				index1=nzStart1;
				index2=nzStart2;
				cmpEnd = i1;
    
				// The lengths are equal here, so comparing char by char orders the values, because
				// '0' to '9' are consecutive.
				while(index1<=cmpEnd) 
				{

					returnValue = s1[index1].CompareTo(s2[index2]);
					if(returnValue != 0) return returnValue;

					index1++;
					index2++;
				}

				//Comparison of leading zeroes
				int len1 = end1-start1;
				int len2 = end2-start2;
				int leadZero1 = len1-len2;
				int leadZero2 = len2-len1;

				// Values are equal here; the run with more leading zeros sorts first.
				if(leadZero1 == leadZero2) return 0;
				if(leadZero1 > leadZero2) return -1;
				return 1;


			}//CompareNum
	
			/// <summary>
			/// end stops at the first non-digit or at the end of the string, and nzStart moves past
			/// leading zeros. For "x0050y" starting at 1, nzStart becomes 3 and end becomes 5.
			/// </summary>
			private static void ScanNumEnd(String s,int start,ref int end,ref int nzStart) {
		
				nzStart = start;
				end = start;
				bool countZeros=true;

				while(Char.IsDigit(s,end))
				{

					// For 0005 case
					if((countZeros) && (s[end].Equals('0')))
					{
						nzStart++;
					}
					else countZeros = false;  //discontinue zero counting
	
					end++;

					// Stopping at the end keeps Char.IsDigit from reading past the string.
					if(end >= s.Length) break;
				}


			}


	}
}

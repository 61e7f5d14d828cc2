using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Timers;

using System.Security.Principal;
using System.IO.Pipes;
using System.Windows;
using HiProMonitor.SharedUtilities;
using System.Xml.Serialization;
using System.Windows.Interop;

namespace  HiProMonitor.HiProTrayApp
{
   
    /// <summary>
    /// Event payload wrapping a single value. DeviceConfigChanged passes the deserialized device
    /// list in it.
    /// </summary>
    public class TypedEventArg<T> : EventArgs
    {
        private T _Value;

        public TypedEventArg(T value)
        {
            _Value = value;
        }

        public T Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }

    /// <summary>
    /// Client side of the named pipe to the monitor service. Each numeric command string is
    /// followed by its payload as a separate string.
    /// </summary>
    public class PipeClient
    {
        public delegate void ErrorHandler(PipeErrorCodes error);

        NamedPipeClientStream pipeClient;
        private bool stopclient;
        private bool stoppedReading;
        /// <summary>
        /// Created only after a connection succeeds, so writes before that fail.
        /// </summary>
        StreamString ss;
   
        /// <summary>
        /// Retries every 5 seconds once the initial attempts give up. It is static, so all
        /// instances share it.
        /// </summary>
        static System.Timers.Timer pipeUpdateConnectionTimer;
        /// <summary>
        /// Set by the timer once it has connected, so the next StartPipeConnetion skips the retry
        /// loop.
        /// </summary>
        private bool delayedConnection;

        public event EventHandler<TypedEventArg<List<DeviceStatus>>> DeviceConfigChanged;
        public event ErrorHandler ErrorOccured;

        public PipeClient()
        {
            try
            {
                // "." is the local machine.
                pipeClient = new NamedPipeClientStream(".", "HiProMonitorPipe",
                         PipeDirection.InOut, PipeOptions.Asynchronous);

            }
            catch (Exception)
            {
            }
        }

        public bool PipeConnected
        {
            get { return pipeClient.IsConnected; }
        }

        /// <summary>
        /// Ask for the current configuration
        /// </summary>
        public void GetDevice()
        {
            // Needs ss, which exists only after a connection.
            ss.WriteString(StreamString.SendCmd(PipeCommands.GET_CONFIG));
        }

        //enables or disables the device at the given path
        public void ChangeDeviceState(bool enable, string devicePath)
        {
            // Any failure, including no connection yet, is swallowed. The caller gets no signal
            // and the request is dropped.
            try
            {
                if (enable)
                {
                    ss.WriteString(StreamString.SendCmd(PipeCommands.ENABLE_DEVICE));
                    // The device path is sent as a separate string after the command.
                    ss.WriteString(devicePath);
                }
                else
                {
                    ss.WriteString(StreamString.SendCmd(PipeCommands.DISABLE_DEVICE));
                    ss.WriteString(devicePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a connection to the pipe server and starts reading from it
        /// </summary>
        public void StartPipeConnetion()
        {            
            try
            {
                if (!delayedConnection)
                {
                    // Up to 150 attempts, each a 50 ms connect plus a 2 s sleep on timeout. That
                    // is about 150 × 2.05 s ≈ 5 minutes before falling back to the timer. Stop
                    // ends the attempts, as it closes the pipe.
                    for (int i = 0; i < 150 && !stopclient; ++i)
                    {
                        try
                        {
                            pipeClient.Connect(50);
                        }
                        catch (TimeoutException)
                        {
                            // Set while not connected so that Stop does not wait forever.
                            stoppedReading = true;
                            //Thread.Sleep if connection failed. this is not called if the connect succeded!
                            Thread.Sleep(2000);
                        }

                        if (pipeClient.IsConnected) { break; }
                    }
                }
                    
                //if the client is connected
                if (pipeClient.IsConnected)
                {
                   
                    stoppedReading = false;
                    //pass the client process a stram to read/write
                    ss = new StreamString(pipeClient);


                    //prevent to connect to a not authorized server
                    if (ss.ReadString() == "HiPro monitor ready")
                    {
                        //get the current devices
                        ss.WriteString(StreamString.SendCmd(PipeCommands.GET_CONFIG));
                        string msgReceived = "";
                        // The greeting matched and GET_CONFIG was sent. The loop runs until the
                        // server sends exit or Stop sets stopclient.
                        while (msgReceived != "exit" && stopclient == false)
                        {
                            try
                            {
                                //read the response from the pipe server
                                msgReceived = ss.ReadString();

                                int resp;
                                // Non-numeric messages, including exit, are skipped here.
                                if (int.TryParse(msgReceived, out resp))
                                {
                                    //if a new configuration has been received
                                    if (resp == (int)PipeCommands.GET_CONFIG)
                                    {
                                        // A GET_CONFIG reply is followed by the device list as
                                        // XML.
                                        msgReceived = ss.ReadString();

                                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<DeviceStatus>));
                                        StringReader reader = new StringReader(msgReceived);
                                        if (DeviceConfigChanged != null)
                                            DeviceConfigChanged(this, new TypedEventArg<List<DeviceStatus>>((List<DeviceStatus>)xmlSerializer.Deserialize(reader)));
                                    }
                                    //if an error occured on the server machine or the pipe client cannot connect to the server.
                                    if (resp == (int)PipeCommands.ERROR)
                                    {
                                        int error;
                                        string errorMsg = ss.ReadString();
                                        // Only NO_DEVICE_PRESENT and ONLY_ONE_CLIENT are acted on.
                                        // Other codes are read and ignored.
                                        if (int.TryParse(errorMsg, out error))
                                        {
                                            if (error == (int)PipeErrorCodes.NO_DEVICE_PRESENT)
                                                if (ErrorOccured != null)
                                                    ErrorOccured((PipeErrorCodes)error);
                                            if (error == (int)PipeErrorCodes.ONLY_ONE_CLIENT)
                                            {
                                                //first deliver the error to the upper layers
                                                if (ErrorOccured != null)
                                                    ErrorOccured((PipeErrorCodes)error);
                                                //then stop the pipe
                                                stoppedReading = true;
                                                // stoppedReading is set first because Stop waits on
                                                // it and is called here from the reader thread
                                                // itself. Stop also sets stopclient, so the loop
                                                // ends without another read.
                                                Stop();                                            
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any read or XML failure is treated as the server having stopped,
                                // and ends the loop.
                                stoppedReading = true;
                                stopclient = true;
                                //update UI
                                if (ErrorOccured != null)
                                    ErrorOccured(PipeErrorCodes.PIPE_SERVER_STOPPED);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("Server could not be verified.");
                    }

                    // Lets a waiting Stop go on to close the pipe.
                    stoppedReading = true;
                }
                else if (!stopclient)
                {
                    // Routes the failure to the timer retry below.
                    throw new TimeoutException();
                }
               
            }
            catch (TimeoutException)
            {
                if (ErrorOccured != null)
                    ErrorOccured(PipeErrorCodes.PIPE_SERVER_NOT_STARTED);

                stoppedReading = true;
                
                //set the timer to 5 seconds to retry connecting
                pipeUpdateConnectionTimer = new System.Timers.Timer(5000);
                // Elapsed fires on a thread-pool thread and repeats every 5 s until the timer is
                // stopped.
                pipeUpdateConnectionTimer.Elapsed += new ElapsedEventHandler(pipeUpdateConnectionTimer_Elapsed);

                // start the timer
                pipeUpdateConnectionTimer.Enabled = true;

            }
            catch (IOException)
            {
                // The server closed the pipe before the loop, which is handled as in the loop.
                stoppedReading = true;
                if (ErrorOccured != null)
                    ErrorOccured(PipeErrorCodes.PIPE_SERVER_STOPPED);
            }
        }

        /// <summary>
        /// Stops the connection with the server
        /// </summary>
        public void Stop()
        {
            try
            {
                // Tells the server to end. A failure, for example when never connected, is
                // ignored.
                ss.WriteString("exit");
            }
            catch (Exception)
            {
            }

            stopclient = true;
            // Otherwise the retry timer goes on connecting on the closed pipe.
            if (pipeUpdateConnectionTimer != null)
                pipeUpdateConnectionTimer.Dispose();

            //wait till the pipe client has finished its job
            while (!stoppedReading)
            {
                // Blocks the caller, polling every 30 ms, until the reader thread has finished.
                Thread.Sleep(30);
            }
            pipeClient.Close();
            pipeClient.Dispose();
        }

        /// <summary>
        /// When the timer elapses, this routine tries to connect to the server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void pipeUpdateConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // A timeout just waits for the next tick.
                pipeClient.Connect(50);
                
                // Already connected, so the new thread must not run the 150-attempt loop.
                delayedConnection = true;

                // Stopped before the new thread starts, so no further tick calls Connect on the
                // connected pipe.
                pipeUpdateConnectionTimer.Stop();
                Thread client = new Thread(this.StartPipeConnetion);
                client.Start();
            }
            catch (TimeoutException)
            {
            }
        }
    }

}

// Stand-in for the HiPro monitor service, which is not part of this project. It serves the pipe
// HiProMonitorPipe to one client at a time with the boxes listed in the XML file named on its
// command line (a serialized List<DeviceStatus>); a further client meanwhile gets ONLY_ONE_CLIENT.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Xml.Serialization;
using HiProMonitor.SharedUtilities;

namespace HiProMonitorService
{
    public static class Program
    {
        private static int serving;
        private static XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceStatus>));

        public static void Main(string[] args)
        {
            List<DeviceStatus> devices;
            using (StreamReader reader = new StreamReader(args[0]))
                devices = (List<DeviceStatus>)serializer.Deserialize(reader);

            Console.WriteLine("HiPro monitor stand-in serving {0} device(s) on HiProMonitorPipe", devices.Count);
            while (true)
            {
                NamedPipeServerStream server = new NamedPipeServerStream("HiProMonitorPipe", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                server.WaitForConnection();
                new Thread(() => Serve(server, devices)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(NamedPipeServerStream server, List<DeviceStatus> devices)
        {
            using (server)
            {
                try
                {
                    StreamString ss = new StreamString(server);
                    ss.WriteString("HiPro monitor ready");
                    if (Interlocked.CompareExchange(ref serving, 1, 0) != 0)
                    {
                        // Another client is being served: this one is told so after its first command and let go.
                        ss.ReadString();
                        ss.WriteString(StreamString.SendCmd(PipeCommands.ERROR));
                        ss.WriteString(((int)PipeErrorCodes.ONLY_ONE_CLIENT).ToString());
                        return;
                    }
                    try
                    {
                        Answer(ss, devices);
                    }
                    finally
                    {
                        // Freed before the client is answered exit, so that it can come straight back.
                        serving = 0;
                    }
                    ss.WriteString("exit");
                }
                catch (IOException)
                {
                    // The client went away without saying exit.
                }
            }
        }

        private static void Answer(StreamString ss, List<DeviceStatus> devices)
        {
            string msg;
            while ((msg = ss.ReadString()) != "exit")
            {
                int cmd;
                if (!int.TryParse(msg, out cmd))
                    continue;
                if (cmd == (int)PipeCommands.ENABLE_DEVICE || cmd == (int)PipeCommands.DISABLE_DEVICE)
                {
                    string path = ss.ReadString();
                    DeviceStatus device = devices.Find(d => d.DevicePath == path);
                    if (device == null)
                    {
                        ss.WriteString(StreamString.SendCmd(PipeCommands.ERROR));
                        ss.WriteString(((int)PipeErrorCodes.NO_DEVICE_PRESENT).ToString());
                        continue;
                    }
                    device.DeviceEnabled = cmd == (int)PipeCommands.ENABLE_DEVICE;
                }
                StringWriter writer = new StringWriter();
                serializer.Serialize(writer, devices);
                ss.WriteString(StreamString.SendCmd(PipeCommands.GET_CONFIG));
                ss.WriteString(writer.ToString());
            }
        }
    }
}

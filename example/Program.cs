/*
 * Reads one module's name, firmware and analog inputs through HTIO_SDK at the address given as the
 * first argument, then sends a HART command frame and prints the reply. Every call shares one port
 * handle and timeout and fills caller-supplied arrays. Each result is printed only when its call
 * returns NOERR.
 */
using System;
using WELNERIO;

namespace WELNERIO.Example
{
    class Program
    {
        // A real setup takes the port handle from the serial port it opened; the stand-in needs none.
        static readonly IntPtr Port = IntPtr.Zero;
        const ushort Timeout = 100;
        const int MaxChannels = 8;

        /// <summary>
        /// Prints the failing call and its code, and returns a bool so calls chain with &amp;&amp;
        /// and the rest are skipped after the first failure.
        /// </summary>
        static bool Ok(string call, int rc)
        {
            if (rc != HTIO_SDK.NOERR)
                Console.WriteLine(call + " returned " + rc);
            return rc == HTIO_SDK.NOERR;
        }

        /// <summary>
        /// Keeps the text before the first NUL, or the whole buffer when there is none.
        /// </summary>
        static string Text(char[] buf) => new string(buf).Split('\0')[0];

        static void Main(string[] args)
        {
            short addr = short.Parse(args[0]);
            Console.WriteLine("Library version: " + HTIO_SDK.hart_GetLibVer());

            char[] name = new char[64], fw = new char[64];
            if (Ok("hart_GetModuleName", HTIO_SDK.hart_GetModuleName(Port, addr, name, 0, Timeout)))
                Console.WriteLine("Module: " + Text(name));
            if (Ok("hart_GetFwVersion", HTIO_SDK.hart_GetFwVersion(Port, addr, fw, 0, Timeout)))
                Console.WriteLine("Firmware: " + Text(fw));

            // The module's channel count is where reading a single channel stops answering NOERR.
            float[] value = new float[MaxChannels], high = new float[MaxChannels], low = new float[MaxChannels];
            ushort[] hex = new ushort[MaxChannels];
            int channels = 0;
            // The probe uses value as scratch, and ReadAllfVal overwrites it below. With three
            // readings, channels 0 to 2 answer NOERR, channel 3 does not, and the count stops at
            // 3.
            while (channels < MaxChannels && HTIO_SDK.hart_ReadChfVal(Port, addr, (byte)channels, value, 0, Timeout) == HTIO_SDK.NOERR)
                channels++;
            if (Ok("hart_ReadAllfVal", HTIO_SDK.hart_ReadAllfVal(Port, addr, value, 0, Timeout))
                && Ok("hart_ReadAllhVal", HTIO_SDK.hart_ReadAllhVal(Port, addr, hex, 0, Timeout))
                && Ok("hart_ReadAllChHLfVal", HTIO_SDK.hart_ReadAllChHLfVal(Port, addr, 1, high, 0, Timeout))
                && Ok("hart_ReadAllChHLfVal", HTIO_SDK.hart_ReadAllChHLfVal(Port, addr, 0, low, 0, Timeout)))
            {
                // The arrays hold MaxChannels entries, but only the probed channels are printed.
                for (int ch = 0; ch < channels; ch++)
                    Console.WriteLine("CH{0}: {1:F3} mA  0x{2:X4}  high {3:F3}  low {4:F3}", ch, value[ch], hex[ch], high[ch], low[ch]);
            }

            var frame = new HTFrame();
            frame.objHTSendFrame.preamble = 5;
            frame.objHTSendFrame.delimeter = 0x02;
            frame.objHTSendFrame.addr[0] = 0x80;
            frame.objHTSendFrame.cmd = 0;
            // hart_Recv writes its reply into this one-element array, and recv[0] is put back into
            // the frame once the call succeeds.
            var recv = new[] { frame.objHTRecvFrame };
            if (Ok("hart_Send", HTIO_SDK.hart_Send(Port, addr, new[] { frame.objHTSendFrame }, 0, 0, Timeout))
                && Ok("hart_Recv", HTIO_SDK.hart_Recv(Port, addr, recv, 0, 0, Timeout)))
            {
                frame.objHTRecvFrame = recv[0];
                Console.WriteLine("HART reply: delimiter 0x{0:X2}, cmd {1}, {2} data bytes, response code {3}",
                    frame.objHTRecvFrame.delimeter, frame.objHTRecvFrame.cmd, frame.objHTRecvFrame.Rdatalen,
                    frame.objHTRecvFrame.response_code);
            }
        }
    }
}

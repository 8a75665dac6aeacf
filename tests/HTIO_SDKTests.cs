/*
 * Exercises HTIO_SDK against module lines written to winpachart.txt, each holding an address, a
 * name, a firmware version and then one milliamp reading per channel. Tests rewrite the file
 * before the calls that depend on it, and the asserts expect readings to follow the file's current
 * contents. Hex readings are expected to map 4 to 20 mA linearly onto 0 to 0xFFFF. High/low
 * records, calibration and watchdog state are expected to persist between calls to the same
 * address.
 */
using System;
using System.IO;
using System.Threading;
using WELNERIO;
using Xunit;

// The tests share the module file and the stand-in's state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELNERIO.Tests
{
    public class HTIO_SDKTests
    {
        static readonly IntPtr Port = IntPtr.Zero;
        const ushort Timeout = 100;

        /// <summary>
        /// WriteAllText replaces the whole file, so each call drops every module written before it.
        /// </summary>
        static void WriteModules(string lines) => File.WriteAllText("winpachart.txt", lines + "\n");

        static string Text(char[] buf) => new string(buf, 0, Array.IndexOf(buf, '\0'));

        [Fact]
        public void IdentifiesModule()
        {
            WriteModules("259 AI-8 B2.03 4.0 12.0");
            char[] name = new char[64], fw = new char[64];

            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetModuleName(Port, 259, name, 0, Timeout));
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetFwVersion(Port, 259, fw, 0, Timeout));
            Assert.Equal("AI-8", Text(name));
            Assert.Equal("B2.03", Text(fw));
            Assert.Equal(100, HTIO_SDK.hart_GetLibVer());
            // Address 260 is not in the file, and an unlisted address is expected to answer
            // timeout_er.
            Assert.Equal(HTIO_SDK.timeout_er, HTIO_SDK.hart_GetModuleName(Port, 260, name, 0, Timeout));
        }

        [Fact]
        public void ReadsInputs()
        {
            WriteModules("256 AI-4 A1.10 4.0 12.0 20.0");
            float[] f = new float[8];
            ushort[] h = new ushort[8];

            // Channel 1 holds 12 mA, the middle of the 4–20 span, so the hex read expects (12 − 4)
            // / 16 × 0xFFFF = 32767.5, rounded to 0x8000.
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChfVal(Port, 256, 1, f, 0, Timeout));
            Assert.Equal(12f, f[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChhVal(Port, 256, 1, h, 0, Timeout));
            Assert.Equal(0x8000, h[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllfVal(Port, 256, f, 0, Timeout));
            Assert.Equal(new[] { 4f, 12f, 20f }, f[..3]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllhVal(Port, 256, h, 0, Timeout));
            Assert.Equal(new ushort[] { 0, 0x8000, 0xFFFF }, h[..3]);
            // Channels count from 0, so channel 3 is past the three readings. The example counts
            // channels by this error.
            Assert.Equal(HTIO_SDK._CmdError, HTIO_SDK.hart_ReadChfVal(Port, 256, 3, f, 0, Timeout));
        }

        [Fact]
        public void RecordsHighAndLow()
        {
            const byte High = 1, Low = 0;
            float[] f = new float[8];
            ushort[] h = new ushort[8];
            // Only channel 0 is read on each pass, yet channel 1's extremes (12 high, 4 low) are
            // expected too, so every read must record all channels on the line.
            foreach (string ma in new[] { "10.0 8.0", "15.0 12.0", "7.0 4.0" })
            {
                WriteModules("257 AI-2 A1.00 " + ma);
                Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChfVal(Port, 257, 0, f, 0, Timeout));
            }

            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChHLfVal(Port, 257, High, 0, f, 0, Timeout));
            Assert.Equal(15f, f[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChHLhVal(Port, 257, Low, 0, h, 0, Timeout));
            // A 7 mA low gives 12287.8, rounded to 0x3000, and the 15 mA high gives 45055.3, which
            // is 0xAFFF.
            Assert.Equal(0x3000, h[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllChHLfVal(Port, 257, Low, f, 0, Timeout));
            Assert.Equal(new[] { 7f, 4f }, f[..2]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllChHLhVal(Port, 257, High, h, 0, Timeout));
            Assert.Equal(new ushort[] { 0xAFFF, 0x8000 }, h[..2]);

            WriteModules("257 AI-2 A1.00 8.0 5.0");
            // The lows are reseeded from the file at clearing time. Below they read 8 and 5,
            // because the later 9 and 6 are higher.
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ClrChHLVal(Port, 257, High, 0, 0, Timeout));
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ClrAllChHLVal(Port, 257, Low, 0, Timeout));
            WriteModules("257 AI-2 A1.00 9.0 6.0");
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllChHLfVal(Port, 257, High, f, 0, Timeout));
            // Channel 0's high follows the new 9 mA, while channel 1 keeps 12 because only channel
            // 0's high was cleared.
            Assert.Equal(new[] { 9f, 12f }, f[..2]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadAllChHLfVal(Port, 257, Low, f, 0, Timeout));
            Assert.Equal(new[] { 8f, 5f }, f[..2]);
        }

        [Fact]
        public void CalibratesZeroAndFull()
        {
            float[] f = new float[1];
            ushort[] h = new ushort[1];
            WriteModules("258 AI-1 A1.00 5.0");
            // Zero is taken at 5.0 mA and full scale at 21.0 mA, so the channel now spans 5 to 21.
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_SetZeroCal(Port, 258, 0, 0, Timeout));
            WriteModules("258 AI-1 A1.00 21.0");
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_SetFullCal(Port, 258, 0, 0, Timeout));

            WriteModules("258 AI-1 A1.00 13.0");
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChfVal(Port, 258, 0, f, 0, Timeout));
            // 13 mA lies halfway between 5 and 21, so it reads as 12 mA, the middle of 4 to 20,
            // and as 0x8000.
            Assert.Equal(12f, f[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_ReadChhVal(Port, 258, 0, h, 0, Timeout));
            Assert.Equal(0x8000, h[0]);
        }

        [Fact]
        public void WatchdogTripsAfterSilenceAndResets()
        {
            WriteModules("260 AI-1 A1.00 4.0");
            byte[] enable = new byte[1], times = new byte[1];
            ushort[] status = new ushort[1];

            // The read-back must return the enable flag and the 5 unchanged, with the status
            // starting at 0.
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_SetWDTConfig(Port, 260, 1, 5, 0, Timeout));
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetWDTConfig(Port, 260, enable, times, 0, Timeout));
            Assert.Equal(((byte)1, (byte)5), (enable[0], times[0]));
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetWDTStatus(Port, 260, status, 0, Timeout));
            Assert.Equal(0, status[0]);

            // After a one-second pause the status is expected to trip to 1, and hart_RstWDTStatus
            // returns it to 0.
            Thread.Sleep(1000);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetWDTStatus(Port, 260, status, 0, Timeout));
            Assert.Equal(1, status[0]);
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_RstWDTStatus(Port, 260, 0, Timeout));
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_GetWDTStatus(Port, 260, status, 0, Timeout));
            Assert.Equal(0, status[0]);
        }

        [Fact]
        public void PassesHartFrameThrough()
        {
            WriteModules("261 AI-1 A1.00 4.0");
            var frame = new HTFrame();
            frame.objHTSendFrame.preamble = 5;
            frame.objHTSendFrame.delimeter = 0x02;
            frame.objHTSendFrame.addr[0] = 0x80;
            frame.objHTSendFrame.cmd = 3;
            frame.objHTSendFrame.data[1] = 0x2A;
            // Two data bytes are sent, so data[1] is the last one and must come back in the reply.
            frame.objHTSendFrame.SdataLen = 2;

            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_Send(Port, 261, new[] { frame.objHTSendFrame }, 0, 0, Timeout));
            var recv = new[] { frame.objHTRecvFrame };
            Assert.Equal(HTIO_SDK.NOERR, HTIO_SDK.hart_Recv(Port, 261, recv, 0, 0, Timeout));
            frame.objHTRecvFrame = recv[0];

            // The reply keeps the preamble, command and address, carries delimiter 0x06 and two
            // data bytes, and reports response code 0.
            Assert.Equal(((byte)5, (byte)0x06, (byte)3, (ushort)2, (ushort)0), (frame.objHTRecvFrame.preamble, frame.objHTRecvFrame.delimeter,
                frame.objHTRecvFrame.cmd, frame.objHTRecvFrame.Rdatalen, frame.objHTRecvFrame.response_code));
            Assert.Equal(frame.objHTSendFrame.addr, frame.objHTRecvFrame.addr);
            Assert.Equal(0x2A, frame.objHTRecvFrame.data[1]);
            // Each sent frame yields one reply, so a second hart_Recv finds nothing and is
            // expected to return timeout_er.
            Assert.Equal(HTIO_SDK.timeout_er, HTIO_SDK.hart_Recv(Port, 261, recv, 0, 0, Timeout));
        }
    }
}

/*
 * Bundles one send frame and one receive frame, and its constructor gives each frame the 5-byte
 * addr and 255-byte data arrays that the structs' marshalling expects.
 */
namespace WELNERIO
{
    public class HTFrame
    {
        public HTSendFrame objHTSendFrame;
        public HTRecvFrame objHTRecvFrame;

        public static readonly ushort HTADDR_SIZE = 5;
        public static readonly ushort HTDATA_SIZE = 255;

        public HTFrame()
        {
            objHTSendFrame.addr = new byte[HTADDR_SIZE];
            objHTSendFrame.data = new byte[HTDATA_SIZE];

            objHTRecvFrame.addr = new byte[HTADDR_SIZE];
            objHTRecvFrame.data = new byte[HTDATA_SIZE];
        }
    }
}

/*
 * Exercises the Modbus RTU layer over a pseudo-terminal pair. ReadRegister opens the core on the
 * program end. Answer serves the device end from a background task with a fixed reply and records
 * every request frame. The tests check the frame that was sent and how the reply's CRC is judged.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ModbusCoreNS;
using Xunit;

namespace Talvania.Tests
{
    public class ModbusLinkTests
    {
        /// <summary>Answers every 8-byte request on the device end with the same reply, and keeps the requests.</summary>
        private static List<byte[]> Answer(FileStream device, byte[] reply)
        {
            List<byte[]> requests = new List<byte[]>();
            Task.Run(() =>
            {
                while (true)
                {
                    byte[] request = new byte[8];
                    // Reads loop until all eight bytes of one request are in, since a read may
                    // return fewer; a read of zero or less ends the task.
                    for (int got = 0, n; got < 8; got += n)
                        if ((n = device.Read(request, got, 8 - got)) <= 0) return;
                    // The list is shared with the test thread, which reads it after the register
                    // read returns.
                    lock (requests) requests.Add(request);
                    device.Write(reply, 0, reply.Length);
                    device.Flush();
                }
            });
            return requests;
        }

        /// <summary>Reads register 0 through ModbusCore over a pty pair whose device end answers with the reply.</summary>
        private static byte[] ReadRegister(byte[] reply, out List<byte[]> requests)
        {
            using (SerialLink link = new SerialLink())
            using (FileStream device = new FileStream(link.DevicePort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                ModbusCore core = new ModbusCore(new PortTransfer.PortTransfer(link.AppPort));
                Assert.True(core.PortOpen());
                // The responder starts after the port opens and before the read, so the first
                // request already has an answer waiting.
                requests = Answer(device, reply);
                byte[] registers = core.ReadHoldingRegisters(1, 0, 1);
                core.PortClose();
                return registers;
            }
        }

        [Fact]
        public void ReadHoldingRegistersSendsStandardRtuFrameAndChecksTheReplyCrc()
        {
            List<byte[]> requests;
            Assert.Equal(new byte[] { 0x12, 0x34 }, ReadRegister(new byte[] { 0x01, 0x03, 0x02, 0x12, 0x34, 0xB5, 0x33 }, out requests));
            // The request is the standard read-holding-registers frame for unit 1, register 0,
            // count 1, with its CRC 0x0A84 sent low byte first.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, requests[0]);
        }

        [Fact]
        public void ReplyWithWrongCrcIsRefusedAfterRetries()
        {
            List<byte[]> requests;
            // Swapping the two CRC bytes makes the reply invalid, so the read yields null after
            // the same request was sent ten times.
            Assert.Null(ReadRegister(new byte[] { 0x01, 0x03, 0x02, 0x12, 0x34, 0x33, 0xB5 }, out requests));
            Assert.Equal(10, requests.Count);
        }
    }
}

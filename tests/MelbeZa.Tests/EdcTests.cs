using System.IO;
using System.Linq;
using System.Text;
using MelbeZa.Data;
using Xunit;

namespace MelbeZa.Tests
{
    public class EdcTests
    {
        [Fact]
        public void SaleRequestIsFramedAndTheTerminalsAnswerIsRead()
        {
            var frame = EDCManager.Frame(EDCManager.Request(EDCManager.TRANS_TYPE_SALE, 153255));
            Assert.Equal(new byte[] { 0x02, 0x02, 0x00, 0x02 }, frame.Take(4));
            Assert.Equal("01000015325500", Encoding.ASCII.GetString(frame, 4, 14));
            Assert.Equal(EDCManager.ETX, frame[frame.Length - 2]);
            Assert.Equal(frame.Skip(1).Take(frame.Length - 2).Aggregate((a, b) => (byte)(a ^ b)), frame[frame.Length - 1]);

            // The terminal answers with the request's layout: response code at 50, invoice at 150.
            var answer = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(EDCManager.Request("01", 153255))
                .Remove(50, 2).Insert(50, "00").Remove(150, 6).Insert(150, "000123"));
            var stream = new MemoryStream(new byte[] { EDCManager.ACK }.Concat(EDCManager.Frame(answer)).ToArray());
            var message = EDCManager.Parse(EDCManager.ReadFrame(stream));
            Assert.Equal("01", message.TransType);
            Assert.Equal("00", message.RespCode);
            Assert.Equal("000123", message.InvoiceNumber);

            var garbled = EDCManager.Frame(answer);
            garbled[40] ^= 1;
            Assert.Null(EDCManager.ReadFrame(new MemoryStream(garbled)));
            Assert.Equal("Insufficient funds", new EDCManager().GetErrorMesssage("51"));
        }
    }
}

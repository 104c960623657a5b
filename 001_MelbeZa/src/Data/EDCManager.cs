using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace MelbeZa.Data
{
    /// <summary>
    /// Talks to the BCA EDC card terminal over its serial (ECR) link. Every message goes in one
    /// frame: STX, the message length as two BCD bytes, the message, ETX and the LRC (the XOR of
    /// every byte after STX up to and including ETX). The receiver answers a frame with ACK, or
    /// NAK when the LRC does not match, and the sender then sends it again. The terminal's answer
    /// comes back as a frame of the same layout and is handed to EDCDelegate; a failure is handed
    /// to EDCDelegate.OnEDCError. The callers run each request on a background thread, so the
    /// exchange here is synchronous; the answer is handed over on the thread that made the manager.
    /// </summary>
    public class EDCManager
    {
        public const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;
        public const string TRANS_TYPE_SALE = "01", TRANS_TYPE_SETTLEMENT = "10";

        /// <summary>
        /// The message fields in order, with their widths; 200 bytes in all. Numbers are
        /// right-aligned with zeros, text left-aligned with spaces.
        /// </summary>
        private static readonly KeyValuePair<string, int>[] Fields =
        {
            Field("Version", 1), Field("TransType", 2), Field("TransAmount", 12), Field("OtherAmount", 12),
            Field("PAN", 19), Field("ExpiryDate", 4), Field("RespCode", 2), Field("RRN", 12),
            Field("ApprovalCode", 6), Field("Date", 8), Field("Time", 6), Field("MerchantId", 15),
            Field("TerminalId", 8), Field("OfflineFlag", 1), Field("CardholderName", 26),
            Field("PANCashierCard", 16), Field("InvoiceNumber", 6), Field("BatchNumber", 6),
            Field("IssuerId", 2), Field("InstallmentFlag", 1), Field("DCCFlag", 1), Field("RewardFlag", 1),
            Field("InfoAmount", 12), Field("DCCDecimalPlace", 1), Field("DCCCurrencyName", 3),
            Field("DCCExRate", 8), Field("CouponFlag", 1), Field("Filler", 8)
        };

        private const int Tries = 3;
        private const int AckTimeout = 3000;
        /// <summary>
        /// The card holder has this long to present the card and type the PIN.
        /// </summary>
        private const int ResponseTimeout = 180000;

        private static KeyValuePair<string, int> Field(string name, int width) => new KeyValuePair<string, int>(name, width);

        private static readonly Dictionary<string, string> ErrorMessages = new Dictionary<string, string>
        {
            {"01", "Refer to card issuer"}, {"03", "Invalid merchant"}, {"05", "Do not honour"},
            {"12", "Invalid transaction"}, {"13", "Invalid amount"}, {"14", "Invalid card number"},
            {"30", "Format error"}, {"41", "Lost card"}, {"43", "Stolen card"}, {"51", "Insufficient funds"},
            {"54", "Expired card"}, {"55", "Incorrect PIN"}, {"57", "Transaction not permitted to card holder"},
            {"58", "Transaction not permitted to terminal"}, {"61", "Exceeds amount limit"},
            {"75", "PIN tries exceeded"}, {"91", "Issuer or switch inoperative"}, {"96", "System malfunction"}
        };

        private SerialPort serialPort;
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public string PortName { get; set; }

        public EDCDelegate EDCDelegate { get; set; }

        public void OpenPort()
        {
            try
            {
                ClosePort();
                serialPort = new SerialPort(PortName, 115200, Parity.None, 8, StopBits.One);
                serialPort.Open();
            }
            catch (Exception ex)
            {
                serialPort = null;
                Report(d => d.OnEDCError(ex.Message));
            }
        }

        public void ClosePort()
        {
            if (serialPort != null && serialPort.IsOpen)
                serialPort.Close();
        }

        /// <summary>
        /// Asks the terminal to charge the card the amount, in whole currency units.
        /// </summary>
        public void SendSaleRequestToEDCBCA(decimal amount)
        {
            Exchange(Request(TRANS_TYPE_SALE, amount));
        }

        public void SendSettlementRequestToEDCBCA()
        {
            Exchange(Request(TRANS_TYPE_SETTLEMENT, 0));
        }

        public string GetErrorMesssage(string respCode)
        {
            string message;
            return ErrorMessages.TryGetValue(respCode, out message) ? message : "Response code " + respCode;
        }

        /// <summary>
        /// Sends the request and hands the terminal's answer on. Without an open port it does
        /// nothing: OpenPort has already reported why.
        /// </summary>
        private void Exchange(byte[] message)
        {
            if (serialPort == null || !serialPort.IsOpen)
                return;
            try
            {
                Stream stream = serialPort.BaseStream;
                byte[] frame = Frame(message);
                int reply = -1;
                serialPort.ReadTimeout = AckTimeout;
                for (int i = 0; i < Tries && reply != ACK; i++)
                {
                    stream.Write(frame, 0, frame.Length);
                    reply = ReadByte(stream);
                }
                if (reply != ACK)
                    throw new IOException("The EDC terminal does not answer on " + PortName);

                serialPort.ReadTimeout = ResponseTimeout;
                byte[] response = null;
                for (int i = 0; i < Tries && response == null; i++)
                {
                    response = ReadFrame(stream);
                    stream.WriteByte(response == null ? NAK : ACK);
                }
                if (response == null)
                    throw new IOException("The EDC terminal's answer on " + PortName + " is garbled");
                var answer = Parse(response);
                Report(d => d.OnEDCBCAReceivedResult(answer));
            }
            catch (Exception ex)
            {
                ClosePort();
                var error = ex is TimeoutException ? "The EDC terminal does not answer on " + PortName : ex.Message;
                Report(d => d.OnEDCError(error));
            }
        }

        private void Report(Action<EDCDelegate> callback)
        {
            var edcDelegate = EDCDelegate;
            if (context != null)
                context.Post(state => callback(edcDelegate), null);
            else
                callback(edcDelegate);
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        /// <summary>
        /// The request message: version 2, the transaction type and the amount with two decimal
        /// places, the rest blank.
        /// </summary>
        public static byte[] Request(string transType, decimal amount)
        {
            var message = new StringBuilder();
            foreach (var field in Fields)
            {
                string value = field.Key == "Version" ? "\x02" : field.Key == "TransType" ? transType
                    : field.Key == "TransAmount" ? ((long) Math.Round(amount * 100)).ToString() : "";
                message.Append(field.Key.EndsWith("Amount") ? value.PadLeft(field.Value, '0') : value.PadRight(field.Value));
            }
            return Encoding.ASCII.GetBytes(message.ToString());
        }

        public static byte[] Frame(byte[] message)
        {
            var frame = new byte[message.Length + 5];
            frame[0] = STX;
            frame[1] = (byte) (message.Length / 1000 % 10 << 4 | message.Length / 100 % 10);
            frame[2] = (byte) (message.Length / 10 % 10 << 4 | message.Length % 10);
            message.CopyTo(frame, 3);
            frame[frame.Length - 2] = ETX;
            frame[frame.Length - 1] = Lrc(frame, 1, frame.Length - 1);
            return frame;
        }

        /// <summary>
        /// Reads one frame, skipping anything before its STX, and returns its message; null when
        /// the frame is broken or its LRC does not match.
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            while (ReadByte(stream) != STX) { }
            var head = new[] { STX, (byte) ReadByte(stream), (byte) ReadByte(stream) };
            int length = (head[1] >> 4) * 1000 + (head[1] & 0x0F) * 100 + (head[2] >> 4) * 10 + (head[2] & 0x0F);
            var frame = new byte[length + 5];
            head.CopyTo(frame, 0);
            for (int i = 3; i < frame.Length; i++)
                frame[i] = (byte) ReadByte(stream);
            if (frame[frame.Length - 2] != ETX || frame[frame.Length - 1] != Lrc(frame, 1, frame.Length - 1))
                return null;
            var message = new byte[length];
            Array.Copy(frame, 3, message, 0, length);
            return message;
        }

        private static byte Lrc(byte[] data, int from, int to)
        {
            byte lrc = 0;
            for (int i = from; i < to; i++)
                lrc ^= data[i];
            return lrc;
        }

        /// <summary>
        /// The fields of the terminal's answer that the till reads.
        /// </summary>
        public static EDCBCAResponseMessage Parse(byte[] message)
        {
            string text = Encoding.ASCII.GetString(message);
            var values = new Dictionary<string, string>();
            int offset = 0;
            foreach (var field in Fields)
            {
                values[field.Key] = offset + field.Value <= text.Length ? text.Substring(offset, field.Value).Trim() : "";
                offset += field.Value;
            }
            return new EDCBCAResponseMessage
            {
                TransType = values["TransType"],
                RespCode = values["RespCode"],
                InvoiceNumber = values["InvoiceNumber"]
            };
        }
    }
}

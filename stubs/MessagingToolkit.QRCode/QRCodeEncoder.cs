// Stand-in for MessagingToolkit.QRCode's encoder (MessagingToolkit.QRCode.Codec.QRCodeEncoder), which no registry
// serves. It hands on to the served QRCoder, so the bitmap is a real QR code of QRCodeScale pixels a module.
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec {
    public class QRCodeEncoder {
        public int QRCodeScale { get; set; } = 4;

        public Bitmap Encode(string content) {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (QRCoder.QRCode code = new QRCoder.QRCode(data)) {
                return code.GetGraphic(QRCodeScale);
            }
        }
    }
}

namespace MessagingToolkit.QRCode.Codec.Data {
    // The code imports this namespace and uses nothing from it.
    internal static class NamespaceMarker {
    }
}

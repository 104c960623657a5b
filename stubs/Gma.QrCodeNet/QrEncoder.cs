// Stand-in for Gma.QrCodeNet's encoder (Gma.QrCodeNet.Encoding: QrEncoder, QrCode, BitMatrix), which no registry
// serves. It hands on to the served QRCoder, so the matrix is a real QR code, without its quiet zone.
using System;
using QRCoder;

namespace Gma.QrCodeNet.Encoding {
    public enum ErrorCorrectionLevel { L }

    public class QrEncoder {
        // QRCoder's matrix carries a quiet zone of this many modules on each side.
        private const int QRCoderQuietZone = 4;

        private readonly ErrorCorrectionLevel level;

        public QrEncoder(ErrorCorrectionLevel level) {
            this.level = level;
        }

        public bool TryEncode(string content, out QrCode qrCode) {
            qrCode = new QrCode();
            try {
                var eccLevel = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), level.ToString());
                using (QRCodeGenerator generator = new QRCodeGenerator())
                using (QRCodeData data = generator.CreateQrCode(content, eccLevel)) {
                    int width = data.ModuleMatrix.Count - 2 * QRCoderQuietZone;
                    var matrix = new BitMatrix(width);
                    for (int y = 0; y < width; y++)
                        for (int x = 0; x < width; x++)
                            matrix[x, y] = data.ModuleMatrix[y + QRCoderQuietZone][x + QRCoderQuietZone];
                    qrCode.Matrix = matrix;
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }

    public class QrCode {
        public BitMatrix Matrix { get; internal set; } = new BitMatrix(0);
    }

    public class BitMatrix {
        private readonly bool[,] modules;

        public BitMatrix(int width) {
            modules = new bool[width, width];
        }

        public int Width => modules.GetLength(0);

        public bool this[int x, int y] {
            get => modules[x, y];
            set => modules[x, y] = value;
        }
    }
}

namespace Gma.QrCodeNet.Encoding.DataBits {
    // The code imports this namespace and uses nothing from it.
    internal static class NamespaceMarker {
    }
}

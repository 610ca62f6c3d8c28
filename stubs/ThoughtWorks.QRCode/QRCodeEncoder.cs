// Stand-in for the ThoughtWorks.QRCode library, which no registry here serves: only the members
// that QRGenerator calls, handing the real encoding on to QRCoder.
using System;
using System.Drawing;
using System.Text;

using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }

        public enum ERROR_CORRECTION { M }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }
        public int QRCodeScale { get; set; }
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }
        public int QRCodeVersion { get; set; }
        public Color QRCodeBackgroundColor { get; set; }
        public Color QRCodeForegroundColor { get; set; }

        /// <summary>
        /// Encodes the content in byte mode at the chosen level and version, with no quiet zone;
        /// QRCoder throws when the data does not fit that version.
        /// </summary>
        public Bitmap Encode(string content, Encoding encoding)
        {
            var eccLevel = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            bool forceUtf8 = encoding.CodePage == Encoding.UTF8.CodePage;
            QRCodeData data = new QRCodeGenerator().CreateQrCode(content, eccLevel, forceUtf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion);
            return new QRCoder.QRCode(data).GetGraphic(QRCodeScale, QRCodeForegroundColor, QRCodeBackgroundColor, false);
        }
    }
}

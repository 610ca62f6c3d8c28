using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using ThoughtWorks.QRCode.Codec;

namespace QRGenerator
{
    class QRGenerator
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Console.WriteLine("Archivo: " + args[0]);

                //Defaults
                String expectedMime = "image/jpeg";
                String extensionType = ".jpg";
                long bitImageDepth = 24L;
                int scaleSize = 5;
                if (verificarSiExisteArchivo(args[0]))
                {
                    // Optional second argument: 1 BMP, 2 PNG, 3 TIFF; anything else keeps JPEG.
                    if (args.Length > 1)
                        switch (args[1])
                        {
                            case "1": expectedMime = "image/bmp"; extensionType = ".bmp"; break;
                            case "2": expectedMime = "image/png"; extensionType = ".png"; break;
                            case "3": expectedMime = "image/tiff"; extensionType = ".tiff"; break;
                            default: expectedMime = "image/jpeg"; extensionType = ".jpg"; break;
                        }

                    // Optional third argument for colour depth; values other than 8, 16 or 32 fall
                    // back to 24.
                    if (args.Length > 2)
                        switch (args[2])
                        {
                            case "8": bitImageDepth = 8L; break;
                            case "16": bitImageDepth = 16L; break;
                            case "32": bitImageDepth = 32L; break;
                            default: bitImageDepth = 24L; break;
                        }

                    if (args.Length > 3)
                    {
                        // Parsed as a float and then truncated, so "2.7" gives scale 2. Text that
                        // is not a number keeps the default scale.
                        float tmp;
                        if (float.TryParse(args[3], out tmp))
                            scaleSize = (int)tmp;
                    }

                    QRCode(args[0], expectedMime, extensionType, bitImageDepth, scaleSize);
                }
                else
                    Console.WriteLine("Error. No se pudo encontrar el archivo indicado.");

            }
            else
                Console.WriteLine("Error. No ingresó el parametro con la ruta del archivo.");
        }

        private static void QRCode(string ruta, String expectedMime, String extensionType, long bitImageDepth, int scaleSize)
        {
            Bitmap imgQRCode = null;
            Bitmap imgQRConMargin = null;

            //Codificamos la imagen QR con el formato https://www.afip.gob.ar/fe/qr/?p=(JSON en BASE64)
            QRCodeEncoder encoder = new QRCodeEncoder();

            try
            {
                //Subcadena de busqueda en la pág de afip
                String urlQR = "https://www.afip.gob.ar/fe/qr/?p=";

                string jsonText = File.ReadAllText(ruta);
                var jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonText);

                // Base64 turns every 3 bytes into 4 characters, so a 300-byte JSON adds 400
                // characters to the address.
                string base64Encoded = Convert.ToBase64String(jsonBytes);

                //Url con los datos codificados en base64
                string encodedUrlQR = urlQR + base64Encoded;

                //Create the QR code with the given scale size and moderate error correction.
                encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                encoder.QRCodeScale = scaleSize;
                encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                // The version is fixed, so the symbol size does not grow with longer JSON; longer
                // data has to fit this version at level M.
                encoder.QRCodeVersion = 15;
                encoder.QRCodeBackgroundColor = System.Drawing.Color.White;
                encoder.QRCodeForegroundColor = System.Drawing.Color.Black;

                Console.WriteLine("Generando QR");
                imgQRCode = encoder.Encode(encodedUrlQR, Encoding.UTF8);

                //Crear un espacio en blanco y copiar el QR dentro en el centro
                int imgMargin = imgQRCode.Width / 20;  //Calculo de la cant de margin en pixeles para reservar un espacio de 1/20 (5%) del tamaño de la imagen

                int imgTempWidth = imgQRCode.Width + (imgMargin * 2);   //Se agrega un margin de 1/20 para cada lado.
                int imgTempHeight = imgQRCode.Height + (imgMargin * 2); //Se agrega un margin de 1/20 para cada lado.

                imgQRConMargin = new Bitmap(imgTempWidth, imgTempHeight);

                //Pintar un rectángulo blanco en la imagen
                Graphics marginGraphics = Graphics.FromImage(imgQRConMargin);
                Color marginColor = System.Drawing.Color.White;
                // The new bitmap starts transparent, so it is filled white before the QR is drawn
                // at the margin offset.
                using (SolidBrush marginBrush = new SolidBrush(marginColor))
                    marginGraphics.FillRectangle(marginBrush, 0, 0, imgTempWidth, imgTempHeight);

                marginGraphics.DrawImage(imgQRCode, imgMargin, imgMargin);
                marginGraphics.Dispose();

                string filename = System.IO.Path.GetFileNameWithoutExtension(ruta);

                string directory2save = System.IO.Path.GetDirectoryName(ruta);
                // A bare file name has an empty directory part, so the working directory is used
                // instead.
                if (directory2save.Trim() == "")
                    directory2save = Directory.GetCurrentDirectory();

                // The output keeps the input's base name with the new extension, so "factura.json"
                // becomes "factura.jpg" in the same folder.
                string filePath2Save = Path.Combine(directory2save, filename + extensionType);

                // Any existing file with the output name is deleted first, so each run replaces
                // the previous image.
                verificarSiExisteArchivo(filePath2Save, true); //Eliminar archivo de salida existente

                //Encode de la imagen
                Console.WriteLine("Almacenando archivo.");
                var colorDepthEncoder = System.Drawing.Imaging.Encoder.ColorDepth;
                var encoderParams = new EncoderParameters(1);

                var colorDepthParam = new EncoderParameter(colorDepthEncoder, bitImageDepth);
                encoderParams.Param[0] = colorDepthParam;
                // Returns null when no installed encoder has this MIME type.
                ImageCodecInfo imageEncoder = GetEncoderInfo(expectedMime);

                imgQRConMargin.Save(filePath2Save, imageEncoder, encoderParams);

                Console.WriteLine("El proceso finalizó correctamente.");
            }
            catch (Exception exp)
            {
                // Every failure while reading, encoding or saving ends up here, printed as the
                // message; the exit code tells the caller, and the bitmaps are still disposed below.
                Console.Error.WriteLine(exp.Message);
                Environment.ExitCode = 1;
            }

            if (imgQRCode != null)
                imgQRCode.Dispose();
            if (imgQRConMargin != null)
                imgQRConMargin.Dispose();
            encoder = null;
        } //QRCode

        /// <summary>
        /// Returns whether the file exists. With bElimina set, an existing file is also deleted and
        /// true is still returned.
        /// </summary>
        private static Boolean verificarSiExisteArchivo(String ruta, Boolean bElimina = false)
        {
            Console.WriteLine("Verificando existencia de archivo: " + ruta);
            if (File.Exists(ruta))
            {
                if (bElimina)
                {
                    File.Delete(ruta);
                    Console.WriteLine("Se elimina el archivo " + ruta + " existente.");
                }
                return true;
            }
            else
                return false;

        } //verificarSiExisteArchivo

        /// <summary>
        /// Linear search over the installed GDI+ encoders; the first exact MIME match wins.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            var encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        } //GetEncoderInfo
    }
}

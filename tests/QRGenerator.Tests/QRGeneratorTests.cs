/*
 * Runs the built program in-process against JSON files written to a temporary folder, captures its
 * console output, and decodes the image it writes with ZXing. Each test compares the decoded text
 * with the expected address: a fixed prefix plus the Base64 of the file's UTF-8 bytes. xUnit
 * builds a new instance per test, so each test gets its own folder, which Dispose removes. The
 * tests cover replacing an existing image, choosing the format, the width set by the scale, and
 * failures that print a message and write nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

using Xunit;
using ZXing;

namespace QRGenerator.Tests
{
    public class QRGeneratorTests : IDisposable
    {
        const string UrlQR = "https://www.afip.gob.ar/fe/qr/?p=";
        /// <summary>
        /// A random name under the temp path, created in the constructor, keeps each test's files
        /// apart.
        /// </summary>
        readonly string carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public QRGeneratorTests()
        {
            Directory.CreateDirectory(carpeta);
        }

        public void Dispose()
        {
            // The recursive flag is needed because the folder still holds the JSON and any images.
            Directory.Delete(carpeta, true);
        }

        // Runs the built QRGenerator.exe's own Main, as a user does, and returns what it printed.
        static string Ejecutar(params string[] args)
        {
            var salida = new StringWriter();
            // Both streams go to one writer so error messages are captured too; the finally block
            // restores them even when the run throws.
            TextWriter outOriginal = Console.Out, errOriginal = Console.Error;
            Console.SetOut(salida);
            Console.SetError(salida);
            try
            {
                // The entry point runs in this AppDomain with the given arguments, so it writes to
                // the redirected Console.
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QRGenerator.exe"), args);
            }
            finally
            {
                Console.SetOut(outOriginal);
                Console.SetError(errOriginal);
            }
            return salida.ToString();
        }

        string EscribirJson(string contenido)
        {
            string ruta = Path.Combine(carpeta, "factura.json");
            File.WriteAllText(ruta, contenido);
            return ruta;
        }

        static string Leer(string rutaImagen)
        {
            using (var imagen = new Bitmap(rutaImagen))
            {
                Result resultado = new BarcodeReader().Decode(imagen);
                // Decode returns null when no code is found, so this assertion gives a clear
                // failure.
                Assert.NotNull(resultado);
                return resultado.Text;
            }
        }

        static string UrlEsperada(string contenido)
        {
            return UrlQR + Convert.ToBase64String(Encoding.UTF8.GetBytes(contenido));
        }

        [Fact]
        public void EscribeJunto_AlJsonElQrDeLaDireccion_YLoReemplaza()
        {
            string json = "{\"ver\":1,\"fecha\":\"2026-12-13\",\"cuit\":30000000007,\"importe\":12100,\"moneda\":\"PES\"}";
            string ruta = EscribirJson(json);
            string imagen = Path.Combine(carpeta, "factura.jpg");

            // With no format argument, the image takes the JSON file's name with a .jpg extension.
            Assert.Contains("El proceso finalizó correctamente.", Ejecutar(ruta));
            Assert.Equal(UrlEsperada(json), Leer(imagen));

            // The ñ checks that non-ASCII text is encoded as UTF-8 before the Base64 step.
            string nuevo = "{\"ver\":1,\"importe\":99,\"moneda\":\"DOL\",\"señal\":\"ñ\"}";
            File.WriteAllText(ruta, nuevo);
            Assert.Contains("Se elimina el archivo " + imagen + " existente.", Ejecutar(ruta));
            Assert.Equal(UrlEsperada(nuevo), Leer(imagen));
        }

        [Fact]
        public void ElFormatoEligeExtensionYTipoDeImagen()
        {
            string ruta = EscribirJson("{\"ver\":1}");
            var casos = new[]
            {
                Tuple.Create("1", ".bmp", ImageFormat.Bmp),
                Tuple.Create("2", ".png", ImageFormat.Png),
                Tuple.Create("3", ".tiff", ImageFormat.Tiff),
                Tuple.Create("9", ".jpg", ImageFormat.Jpeg),
            };
            foreach (var caso in casos)
            {
                // The second argument picks the format; "9" yields a JPEG, the same as the
                // default.
                Ejecutar(ruta, caso.Item1);
                string imagen = Path.Combine(carpeta, "factura" + caso.Item2);
                using (var leida = Image.FromFile(imagen))
                    Assert.Equal(caso.Item3.Guid, leida.RawFormat.Guid);
                Assert.Equal(UrlEsperada("{\"ver\":1}"), Leer(imagen));
            }
        }

        static int Ancho(string rutaImagen)
        {
            using (var imagen = Image.FromFile(rutaImagen))
                return imagen.Width;
        }

        [Fact]
        public void LaEscalaFijaElAncho_Truncada()
        {
            string ruta = EscribirJson("{\"ver\":1}");
            string imagen = Path.Combine(carpeta, "factura.png");

            // Version 15 has 77 modules a side, plus a margin of 1/20 on each side.
            Ejecutar(ruta, "2", "24", "4");
            // At scale 4 the code is 77 * 4 = 308 pixels; 308 / 20 = 15.4 gives a 15-pixel margin
            // on each side.
            Assert.Equal(308 + 2 * 15, Ancho(imagen));
            Ejecutar(ruta, "2", "24", "2");
            Assert.Equal(154 + 2 * 7, Ancho(imagen));
            Ejecutar(ruta, "2", "24", "2.7");
            // A scale of 2.7 gives the same width as 2, so the fraction is dropped.
            Assert.Equal(154 + 2 * 7, Ancho(imagen));
        }

        [Fact]
        public void LosFallosImprimenSuMensajeYNoEscribenImagen()
        {
            Assert.Contains("Error. No ingresó el parametro con la ruta del archivo.", Ejecutar());

            Assert.Contains("Error. No se pudo encontrar el archivo indicado.", Ejecutar(Path.Combine(carpeta, "no-existe.json")));

            // 33 characters of address plus the Base64 of 300 bytes exceed the 412 bytes of version 15 at level M.
            string ruta = EscribirJson("{\"d\":\"" + new string('x', 292) + "\"}");
            string salida = Ejecutar(ruta);
            Assert.DoesNotContain("El proceso finalizó correctamente.", salida);
            // This text comes from the encoder's exception, which the program prints.
            Assert.Contains("exceeds the maximum size", salida);

            // Only the JSON remains, so no image was written under any extension.
            Assert.Equal(new[] { ruta }, Directory.GetFiles(carpeta));
        }
    }
}

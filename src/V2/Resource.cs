/*
 * Loads embedded resources from a given assembly by turning a relative path into a manifest
 * resource name. It can also wrap an image resource in a BitmapImage.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace ZallaVo.Installer.V2
{
    internal class Resource
    {
        public static BitmapImage BitmapLesen(Assembly assembly, string dateiname)
        {
            System.IO.Stream inputStream = DateiLesen(assembly, dateiname);

            BitmapImage imageBitmap = new BitmapImage();

            try
            {
                // A name that matches no resource gives a null stream, which is reported as
                // FileNotFoundException.
                if (inputStream == null)
                {
                    throw new FileNotFoundException("Kann die Datei nicht finden: " + dateiname);
                }

                imageBitmap.BeginInit();
                imageBitmap.StreamSource = inputStream;
                imageBitmap.EndInit();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return imageBitmap;
        }

        public static System.IO.Stream DateiLesen(System.Reflection.Assembly assembly, string resourceName)
        {
            resourceName = FormatResourceName(assembly, resourceName);

            return assembly.GetManifestResourceStream(resourceName);
        }

        private static string FormatResourceName(Assembly assembly, string resourceName)
        {
            // Prefixes the assembly name, turns spaces into underscores and turns both slash kinds
            // into dots. For example, Bilder/mein logo.png in assembly ZallaVo.Installer gives
            // ZallaVo.Installer.Bilder.mein_logo.png.
            return assembly.GetName().Name + "." + resourceName.Replace(" ", "_").Replace("\\", ".").Replace("/", ".");

        }
    }
}

/*
 * Builds a BitmapImage from a resource embedded in the executing assembly. resourcePath must be
 * the full manifest resource name, such as the namespace-qualified path MainViewModel passes.
 */
using System.Reflection;
using System.Windows.Media.Imaging;

namespace CalraDex.Services.Implementations
{
    public class ImageService
    {
        public static BitmapImage LoadEmbeddedImage(string resourcePath)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
            bitmap.EndInit();
            return bitmap;
        }
    }
}

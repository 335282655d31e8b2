/*
 * Loads a bitmap stored as a manifest resource in the assembly, matching the resource by the end
 * of its name so that a short file name finds the full namespaced resource. A blank name, no match
 * or any exception yields null.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal static class AssemblyImages
    {
        public static BitmapSource GetEmbeddedImageShortName(this Assembly assembly, string imageName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(imageName))
                {
                    // The comparison ignores case, and the first name in manifest order that ends
                    // with imageName wins when several share that suffix.
                    var actualFile = assembly.GetManifestResourceNames().FirstOrDefault(z => z.EndsWith(imageName, System.StringComparison.OrdinalIgnoreCase));
                    if (actualFile == null)
                    {
                        return null;
                    }

                    var images = assembly.GetManifestResourceStream(actualFile);
                    if (images != null)
                    {
                        return BitmapFrame.Create(images);
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}

using System.Drawing.Imaging;
using System.Web;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// Content types of served files and thumbnails.
    /// </summary>
    public static class HttpMimeType
    {
        /// <summary>
        /// The MIME type of a file name by its extension; unknown ones give
        /// "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }

        public static string GetMimeType(ImageFormat format)
        {
            foreach (var codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec.MimeType;
                }
            }

            return "application/octet-stream";
        }
    }
}

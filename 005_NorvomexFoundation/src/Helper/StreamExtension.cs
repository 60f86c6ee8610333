/*
 * Copies the rest of one stream into another in 8 KB chunks, starting at each stream's current
 * position, until Read returns 0. Neither stream is flushed, rewound or closed.
 */
using System.IO;

namespace Norvomex.Foundation.Helper
{
    internal static class StreamExtension
    {
        private const int BUFFER_SIZE = 8192;

        internal static void CopyTo(this Stream input, Stream output)
        {
            var buffer = new byte[BUFFER_SIZE];
            
            int length;
            while ((length = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, length);
            }
        }
    }
}

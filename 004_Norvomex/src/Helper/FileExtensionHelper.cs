/*
 * Classifies a file extension into a CoreFileType by checking fixed lists in a set order. The
 * first list that contains the extension wins, and anything unlisted is reported as Other.
 */
using System;
using System.Linq;
using Norvomex.Foundation.Core;

namespace Norvomex.Helper
{
    public class FileExtensionHelper
    {
        /// <summary>
        /// Contact card extensions are checked first, but they are still reported as Other.
        /// </summary>
        private static string[] contactArr = new string[]{
            "vcf"
        };

        private static string[] musictArr = new string[] {  "aac", "aiff", "aif", "aifc", "ac3", "amr", "aob", "ape",  
            "axa", "caf", "flac", "it", "m2a", "m4a", "m4b", "mka", "mlp", "mod", "mp1", "mp2", "mp3", "mpa", "mpc", 
            "mpga", "oga", "ogg", "oma", "opus", "rmi", "s3m", "spx", "tta", "voc", "vqf", "wav", "w64", "wma", "wv", 
            "xa", "xm","m4p","au","ulw","snd","ra","mid"};

        /// <summary>
        /// Video extensions; the entries that also appear in the music list never reach this check.
        /// </summary>
        private static string[] videoArr = new string[] {
            "mp4","3gp", "3gp", "3gp2", "3g2", "3gpp", "amv", "asf", "axv", "divx", "dv", "flv", "f4v", "gvi", "gxf",
            "m1v","m2p", "m2t", "m2ts", "m2v", "m4v", "mks", "mkv", "moov", "mov", "mp2v", "mp4", "mpeg", "mpeg1",
            "mpeg2", "mpeg4", "mpg","mpv", "mt2s", "mts", "mxf", "mxg", "nsv", "nuv", "oga", "ogg", "ogm", "ogv",
            "ogx","spx", "ps", "qt", "rec", "rm", "rmvb", "tod", "ts", "tts", "vob", "vro", "webm", "wm", "wmv",
            "wtv","xesc","avi","vfw", "m75","m15"
        };

        /// <summary>
        /// Image extensions, reported as Picture.
        /// </summary>
        private static string[] photoArr = new string[] {
            "bmp", "png", "jpg", "jpeg", "tiff", "tif", "ico", "pic", "pct", "pict", "pntg", "gif"
        };

        private static string[] pptArr = new string[] {
            "pptx", "pptm", "ppsx", "ppsx", "potx", "potm", "ppam"
        };

        private static string[] appArr = new string[] {
            "apk"
        };

        /// <summary>
        /// Order matters: 'ogg', 'oga' and 'spx' are in both the music and video lists, and music
        /// is checked first, so they yield Music. Matching is exact and case-sensitive against
        /// lowercase entries without a dot, so 'MP3' or '.mp3' falls through to Other, as does
        /// null.
        /// </summary>
        public static CoreFileType GetFileType(string extension)
        {
            if (contactArr.Contains(extension))
            {
                return CoreFileType.Other;
            }
            else if (musictArr.Contains(extension))
            {
                return CoreFileType.Music;
            }
            else if (videoArr.Contains(extension))
            {
                return CoreFileType.Video;
            }
            else if (photoArr.Contains(extension))
            {
                return CoreFileType.Picture;
            }
            else if (appArr.Contains(extension))
            {
                return CoreFileType.Apk;
            }
            else
            {
                return CoreFileType.Other;
            }
        }
    }
}

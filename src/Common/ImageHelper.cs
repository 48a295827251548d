/*
 * Re-encodes an image file to a new path at a given quality, using the system JPEG encoder when
 * one is registered and otherwise saving in the source's own format. Save errors are reported as
 * false rather than thrown, and the loaded image and encoder parameters are disposed on every path
 * through the try.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace Common
{
    public class ImageHelper
    {
        /// <summary >
        /// 压缩图片
        /// </summary >
        /// <param name="sFile" >待压缩图片路径,绝对路径< /param >
        /// <param name="outPath" >输出文件路径,绝对路径< /param >
        /// <param name="quality" >压缩质量< /param >
        /// <returns ></returns >
        public static bool GetPicThumbnail(string sFile, string outPath, int quality)

        {
            // Loading sits outside the try, so a missing or unreadable source file throws to the
            // caller instead of returning false.
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            System.Drawing.Imaging.ImageFormat tFormat = iSource.RawFormat;
            System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters();
            // Encoder.Quality takes a single long value, for JPEG normally in the range 0 to 100.
            long[] qy = new long[1];
            qy[0] = quality;
            System.Drawing.Imaging.EncoderParameter eParam = new System.Drawing.Imaging.EncoderParameter
            (System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICIinfo = null;
                // Whenever this encoder is found the output is JPEG, whatever format the source
                // file had.
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    iSource.Save(outPath, jpegICIinfo, ep);
                }
                else
                {
                    // Without a JPEG encoder the quality parameter is not applied at all.
                    iSource.Save(outPath, tFormat);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                iSource.Dispose();
                ep.Dispose();
            }
        }
    }
}

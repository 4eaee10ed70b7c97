/*
 * Encodes a frame to JPEG bytes with the BitMiracle libjpeg port. The pixels are converted to
 * Rgb24, split into one byte array per row and fed to the compressor row by row. The size-limited
 * variant re-encodes at falling quality until the output is under a byte limit.
 */
using BitMiracle.LibJpeg.Classic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class LibJpegUtil
{
    public static byte[] CreateBitmapFrameToJpegData(BitmapFrame bitmapFrame, int quality)
    {
        byte[] dataJpg = null;

        using (MemoryStream jpgMemoryStruct = new MemoryStream())
        {
            FormatConvertedBitmap formatConvertedBitmap = new FormatConvertedBitmap(bitmapFrame, PixelFormats.Rgb24, null, 0.0);

            int width = formatConvertedBitmap.PixelWidth;
            int height = formatConvertedBitmap.PixelHeight;
            byte[] bits = new byte[width * height * 3];
            // The Rgb24 stride (width*24+7)/8 is exactly width*3 with no padding, so each row is a
            // plain width*3 slice of the flat buffer; width 5 gives 15.
            int stride = (width * formatConvertedBitmap.Format.BitsPerPixel + 7) / 8;

            formatConvertedBitmap.CopyPixels(bits, stride, 0);

            byte[][] bits2d = new byte[height][];

            long offset = 0;
            for (int y = 0; y < height; y++)
            {
                bits2d[y] = new byte[width * 3];
                for (int x = 0; x < width * 3; x++)
                {
                    bits2d[y][x] = bits[offset];
                    offset++;
                }
            }

            jpeg_compress_struct jpegStruct = new jpeg_compress_struct(new jpeg_error_mgr());
            jpegStruct.jpeg_stdio_dest(jpgMemoryStruct);

            jpegStruct.Image_width = width;
            jpegStruct.Image_height = height;
            // Size, component count and colour space are set before jpeg_set_defaults, which reads
            // the colour space. Quality must come after it, because the defaults reset the
            // quality.
            jpegStruct.Input_components = 3;
            jpegStruct.In_color_space = J_COLOR_SPACE.JCS_RGB;

            jpegStruct.jpeg_set_defaults();
            jpegStruct.jpeg_set_quality(quality, true);
            jpegStruct.Dct_method = J_DCT_METHOD.JDCT_FLOAT;
            jpegStruct.Density_unit = DensityUnit.Unknown;
            jpegStruct.X_density = 96;
            jpegStruct.Y_density = 96;

            jpegStruct.jpeg_start_compress(true);

            byte[][] scanline = new byte[1][];

            while (jpegStruct.Next_scanline < jpegStruct.Image_height)
            {
                scanline[0] = bits2d[jpegStruct.Next_scanline];
                jpegStruct.jpeg_write_scanlines(scanline, 1);
            }

            jpegStruct.jpeg_finish_compress();

            dataJpg = jpgMemoryStruct.ToArray();
        }

        return dataJpg;
    }

    /// <summary>
    /// Tries initQuality, then lower quality in steps of qualityInterval down to the last step not
    /// below 0, and keeps the first result under maxFileSize. For example, starting at 90 with a
    /// step of 10 and a limit of 100000: quality 90 gives 150000 bytes and 80 gives 95000, so the
    /// quality-80 bytes are returned. If even the last try is too large, the result is null.
    /// </summary>
    public static byte[] CreateBitmapFrameToJpegDataAndSizeLimit(BitmapFrame bitmapFrame, int initQuality, int maxFileSize, int qualityInterval)
    {
        byte[] dataJpg;
        int quality = initQuality;
        do
        {
            dataJpg = CreateBitmapFrameToJpegData(bitmapFrame, quality);
            if (dataJpg.Length < maxFileSize)
                break;
            else
                quality -= qualityInterval;
        } while (0 <= quality);
        if (dataJpg.Length >= maxFileSize)
            dataJpg = null;

        return dataJpg;
    }
}

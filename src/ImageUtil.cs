/*
 * Loads, transforms, composes and saves WPF bitmaps. Loading reads the whole file into memory,
 * converts it to Pbgra32 and rebuilds the bitmap at a dpi the caller chooses, optionally rotating
 * or flipping it by the EXIF orientation tag. The composing methods share one pattern: build a
 * DrawingGroup with high-quality scaling, draw it into a DrawingVisual, then rasterise that visual
 * into a RenderTargetBitmap of the wanted pixel size and dpi. Encoders write one frame to a file
 * or, for JPEG, to a byte array. Colours travel through settings as strings via ColorToString and
 * StringToColor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class ImageUtil
{
    /// <summary>
    /// Wraps the source in a single BitmapFrame because the encoders take frames; the PNG and JPEG
    /// wrappers below do the same.
    /// </summary>
    public static void SaveBitmapSourceToBitmapFile(BitmapSource bitmapSource, string filePath) => SaveBitmapFrameToBitmapFile(BitmapFrame.Create(bitmapSource), filePath);

    public static void SaveBitmapFrameToBitmapFile(BitmapFrame bitmapFrame, string filePath)
    {
        // FileMode.Create overwrites an existing file, and the using block closes the stream even
        // if Save throws.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            new BmpBitmapEncoder() { Frames = { bitmapFrame } }.Save(fileStream);
    }

    public static void SaveBitmapSourceToPngFile(BitmapSource bitmapSource, string filePath) => SaveBitmapFrameToPngFile(BitmapFrame.Create(bitmapSource), filePath);

    public static void SaveBitmapFrameToPngFile(BitmapFrame bitmapFrame, string filePath)
    {
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            new PngBitmapEncoder() { Frames = { bitmapFrame } }.Save(fileStream);
    }

    public static void SaveBitmapSourceToJpegFile(BitmapSource bitmapSource, string filePath, int quality) => SaveBitmapFrameToJpegFile(BitmapFrame.Create(bitmapSource), filePath, quality);

    public static void SaveBitmapFrameToJpegFile(BitmapFrame bitmapFrame, string filePath, int quality)
    {
        // JpegBitmapEncoder.QualityLevel takes 1 to 100; a value outside that range makes the
        // encoder throw.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            new JpegBitmapEncoder() { QualityLevel = quality, Frames = { bitmapFrame } }.Save(fileStream);
    }

    /// <summary>
    /// Same encoding as the JPEG file writer, but kept in memory; ToArray returns only the written
    /// bytes, not the stream's spare capacity.
    /// </summary>
    public static byte[] CreateBitmapFrameToJpegData(BitmapFrame bitmapFrame, int quality)
    {
        byte[] dataJpg = null;
        using (MemoryStream jpgMemoryStream = new MemoryStream())
        {
            new JpegBitmapEncoder() { QualityLevel = quality, Frames = { bitmapFrame } }.Save(jpgMemoryStream);
            dataJpg = jpgMemoryStream.ToArray();
        }

        return dataJpg;
    }

    /// <summary>
    /// Stretches the source, ignoring its aspect ratio, into the area left after a margin on all
    /// four sides, then rasterises a width by height canvas. For example, 200x100 with margin 10
    /// draws the image into 180x80 at (10,10) and leaves the border unpainted. A margin of more
    /// than half the width or height gives the rectangle a negative size, and Rect throws.
    /// </summary>
    public static BitmapFrame CreateResizedImage(ImageSource source, int width, int height, int margin, int dpi)
    {
        Rect rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

        DrawingGroup drawingGroup = new DrawingGroup();
        RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
        drawingGroup.Children.Add(new ImageDrawing(source, rect));

        DrawingVisual drawingVisual = new DrawingVisual();
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            drawingContext.DrawDrawing(drawingGroup);

        // Width and height here are pixel counts, while the drawing rectangle is in DIPs, so at a
        // dpi other than 96 the drawing is scaled by dpi/96 when rasterised.
        RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Default);
        resizedImage.Render(drawingVisual);

        return BitmapFrame.Create(resizedImage);
    }

    /// <summary>
    /// Pads the source with black so that it matches the horizontalAspect:verticalAspect ratio,
    /// keeping the source at its own size and centring it. An exact ratio match returns the source
    /// object itself. Sizes use Width and Height, which are DIPs and equal pixel counts only at 96
    /// dpi.
    /// </summary>
    public static BitmapSource CreateBlackBackgroundImage(BitmapSource source, int horizontalAspect, int verticalAspect, int dpi)//壁紙アスペクト比を計算
    {
        BitmapSource blackBackgroundImage;
        Size size;//壁紙解像度
        double inputAspectRatio = source.Width / source.Height;
        double wallpaperAspectRatio = (double)horizontalAspect / verticalAspect;

        //入力アスペクト比と壁紙アスペクト比が異なる場合は黒背景
        if (inputAspectRatio == wallpaperAspectRatio)
            blackBackgroundImage = source;
        else
        {
            // A wider input keeps its width and grows the height. For example, 1600x900 against
            // 4:3 gives 400 units per step, so the canvas is 1600x1200. A taller input keeps its
            // height and grows the width instead.
            if (inputAspectRatio > wallpaperAspectRatio)
                size = MathUtil.CorrectAspectRatio(source.Width, source.Height, horizontalAspect, verticalAspect, true, false);
            else
                size = MathUtil.CorrectAspectRatio(source.Width, source.Height, horizontalAspect, verticalAspect, false, true);

            DrawingGroup drawingGroup = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
            // The black rectangle is added first so that the image added after it draws on top.
            drawingGroup.Children.Add(new GeometryDrawing(Brushes.Black, null, new RectangleGeometry(new Rect(new System.Windows.Point(0, 0), size))));

            // Centring offsets: on the 1600x1200 canvas the source sits at (0,150), leaving black
            // bands 150 high above and below.
            double sourceOffsetX = size.Width / 2 - source.Width / 2;
            double sourceOffsetY = size.Height / 2 - source.Height / 2;

            drawingGroup.Children.Add(new ImageDrawing(source, new Rect(new System.Windows.Point(sourceOffsetX, sourceOffsetY), new Size(source.Width, source.Height))));

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(drawingGroup);

            RenderTargetBitmap imageWithForeColor;
            // The casts truncate, so a fractional computed size loses the partial pixel at the
            // right or bottom edge.
            imageWithForeColor = new RenderTargetBitmap((int)size.Width, (int)size.Height, dpi, dpi, PixelFormats.Default);
            imageWithForeColor.Render(drawingVisual);

            blackBackgroundImage = imageWithForeColor;
        }
        return blackBackgroundImage;
    }

    /// <summary>
    /// Places the source at offset on a black canvas of baseSize, rasterises it, then cuts out
    /// cropArea, which is in pixels of the rasterised canvas. Any canvas area the source does not
    /// cover stays black, so a positive offset pads the crop with black.
    /// </summary>
    public static BitmapFrame CreateCropImage(ImageSource source, Size baseSize, System.Windows.Point offset, Int32Rect cropArea, int dpi)
    {
        DrawingGroup drawingGroup = new DrawingGroup();
        RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
        drawingGroup.Children.Add(new GeometryDrawing(Brushes.Black, null, new RectangleGeometry(new Rect(new System.Windows.Point(0, 0), baseSize))));

        drawingGroup.Children.Add(new ImageDrawing(source, new Rect(offset, new Size(source.Width, source.Height))));

        DrawingVisual drawingVisual = new DrawingVisual();
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            drawingContext.DrawDrawing(drawingGroup);

        RenderTargetBitmap imageWithForeColor;
        imageWithForeColor = new RenderTargetBitmap((int)baseSize.Width, (int)baseSize.Height, dpi, dpi, PixelFormats.Default);
        imageWithForeColor.Render(drawingVisual);

        var cropImage = new CroppedBitmap(imageWithForeColor, cropArea);

        return BitmapFrame.Create(cropImage);
    }

    ///<summary>画像に文字を描き込む</summary>
    public static BitmapSource DrawText(BitmapSource src, Size baseSize, int dpi, ImageTransAppForWindows.MySettings mySettings, int mWidth, int mHeight)
    {
        // Draws src at its own size, then mySettings.Text as an outlined glyph geometry, and
        // rasterises the result to baseSize. mWidth and mHeight are the gaps from the chosen
        // edges.
        DrawingGroup drawingGroup = new DrawingGroup();
        RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
        drawingGroup.Children.Add(new ImageDrawing(src, new Rect(0, 0, src.Width, src.Height)));

        DrawingVisual drawingVisual = new DrawingVisual();
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            drawingContext.DrawDrawing(drawingGroup);
            System.Windows.FlowDirection flowDirection = System.Windows.FlowDirection.LeftToRight;

            // Only the family of mySettings.Font is kept; the style and weight come from the
            // italic and bold flags.
            Typeface typeface = new Typeface(mySettings.Font);
            System.Windows.FontStyle fontStyle = System.Windows.FontStyles.Normal;
            System.Windows.FontWeight fontWeight = System.Windows.FontWeights.Normal;
            if (mySettings.FontItalic)
                fontStyle = System.Windows.FontStyles.Italic;
            if (mySettings.FontBold)
                fontWeight = System.Windows.FontWeights.Bold;
            Typeface fontWeightAndTypeface = new Typeface(typeface.FontFamily, fontStyle, fontWeight, FontStretches.Normal);
            FormattedText ft = new FormattedText(mySettings.Text + ":",
                                                    System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),//必要時,日本語可の文字表記に
                                                    flowDirection,
                                                    fontWeightAndTypeface,
                                                    mySettings.FontSize,
                                                    new SolidColorBrush(StringToColor(mySettings.FontColor)),
                                                    dpi);
            FormattedText ftcolon = new FormattedText(":",
                                                    System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),//必要時,日本語可の文字表記に
                                                    flowDirection,
                                                    fontWeightAndTypeface,
                                                    mySettings.FontSize,
                                                    new SolidColorBrush(StringToColor(mySettings.FontColor)),
                                                    dpi);
            FormattedText ftText = new FormattedText(mySettings.Text,
                                                    System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),//必要時,日本語可の文字表記に
                                                    flowDirection,
                                                    fontWeightAndTypeface,
                                                    mySettings.FontSize,
                                                    new SolidColorBrush(StringToColor(mySettings.FontColor)), //文字フォントの塗りつぶし色設定
                                                    dpi);
            // FormattedText.Width leaves out trailing whitespace, so the text is measured with a
            // colon appended and the colon's width is then subtracted. A label that ends in spaces
            // therefore keeps those spaces in ftTextWidth.
            double ftTextWidth = ft.Width - ftcolon.Width;
            double ftTextHeight = ft.Height;

            System.Windows.Point textPosition;
            // Chooses one of six anchors. For example, with src width 1000, text width 200 and
            // mWidth 20, position 2 gives x = 1000 - 200 - 20 = 780 and position 1 gives x = 400.
            // The bottom positions subtract the text height and mHeight from the src height, and
            // any other value falls back to top-left.
            switch (mySettings.Position)
            {
                case 0://0→左上
                    textPosition = new System.Windows.Point(mWidth, mHeight);
                    break;
                case 1://1→上
                    textPosition = new System.Windows.Point(src.Width / 2 - ftTextWidth / 2, mHeight);
                    break;
                case 2://2→右上
                    textPosition = new System.Windows.Point(src.Width - ftTextWidth - mWidth, mHeight);
                    break;
                case 3://3→左下
                    textPosition = new System.Windows.Point(mWidth, (src.Height - ftTextHeight - mHeight));
                    break;
                case 4://4→下
                    textPosition = new System.Windows.Point(src.Width / 2 - ftTextWidth / 2, (src.Height - ftTextHeight - mHeight));
                    break;
                case 5://5→右下
                    textPosition = new System.Windows.Point(src.Width - ftTextWidth - mWidth, (src.Height - ftTextHeight - mHeight));
                    break;
                default:
                    textPosition = new System.Windows.Point(mWidth, mHeight);
                    break;
            }

            // The text is built as a geometry rather than drawn with DrawText so that its outline
            // can be stroked.
            Geometry ftGeometry = ftText.BuildGeometry(textPosition);

            // Round joins keep a thick border from forming spikes at sharp glyph corners.
            Pen pen = new Pen(
                new SolidColorBrush(StringToColor(mySettings.BorderColor)), //枠のラインの色設定
                mySettings.BorderSize)
            {
                LineJoin = PenLineJoin.Round
            };

            // The outline is stroked first and the fill drawn over it, so the fill hides the inner
            // half of the stroke and the border shows only outside the glyphs, at half of
            // BorderSize.
            drawingContext.DrawGeometry(null, pen, ftGeometry);//geometryを使って枠を描く
            drawingContext.DrawGeometry(new SolidColorBrush(StringToColor(mySettings.FontColor)), null, ftGeometry);//geometryを使って中身を塗りつぶし文字を描く
        }

        // baseSize may differ from the size of src: a larger canvas leaves the extra area
        // unpainted and a smaller one clips src.
        RenderTargetBitmap imageWithText = new RenderTargetBitmap((int)baseSize.Width, (int)baseSize.Height, dpi, dpi, PixelFormats.Default);
        imageWithText.Render(drawingVisual);

        return imageWithText;
    }

    ///<summary>画像に文字を描き込む</summary>
    public static BitmapSource DrawText(BitmapSource src, Size baseSize, int dpi, string text)
    {
        // Simpler variant: draws the text in black at size 72 at (10,0) over src, without an
        // outline, and rasterises the result to baseSize.
        DrawingGroup drawingGroup = new DrawingGroup();
        RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
        drawingGroup.Children.Add(new ImageDrawing(src, new Rect(0, 0, src.Width, src.Height)));

        DrawingVisual drawingVisual = new DrawingVisual();
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            drawingContext.DrawDrawing(drawingGroup);
            drawingContext.DrawText(new FormattedText(text,
                                                    System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),//必要時,日本語可の文字表記に
                                                    System.Windows.FlowDirection.LeftToRight,
                                                    new Typeface("Segoe UI"), //フォントには標準のUIに使われるSegoe UI(SFUI)を指定
                                                    72,
                                                    Brushes.Black,
                                                    dpi),
                                                    new System.Windows.Point(10, 0));
        }

        RenderTargetBitmap imageWithText = new RenderTargetBitmap((int)baseSize.Width, (int)baseSize.Height, dpi, dpi, PixelFormats.Default);
        imageWithText.Render(drawingVisual);

        return imageWithText;
    }

    /// <summary>
    /// Returns the image as Pbgra32 with its dpi replaced by the given value, or null after a
    /// message box if reading or decoding fails. Replacing the dpi sets the DIP size: a
    /// 1920-pixel-wide file loaded at 96 dpi has Width 1920, and at 192 dpi it has Width 960.
    /// </summary>
    public static BitmapSource LoadImageToDpi(string filePath, int dpi)
    {
        BitmapSource bitmapSource = null;

        try
        {
            //画像ファイルをメモリにロードし、WriteableBitmapにしてからさらにFormatConvertedBitmap でPBGR32に変換する
            //その後BitmapSourceを作って戻り値で返す
            byte[] file = File.ReadAllBytes(filePath);
            MemoryStream memoryStream = new MemoryStream(file);

            WriteableBitmap writableBitmap = new WriteableBitmap(BitmapFrame.Create(memoryStream));

            memoryStream.Close();

            FormatConvertedBitmap formatConvertedBitmap = new FormatConvertedBitmap(
                                                                    writableBitmap,
                                                                    PixelFormats.Pbgra32,
                                                                    null,
                                                                    0.0
                                                                    );
            int width = formatConvertedBitmap.PixelWidth;
            int height = formatConvertedBitmap.PixelHeight;
            // Pbgra32 uses 4 bytes per pixel, so the stride (width*32+7)/8 is exactly width*4 and
            // the buffer holds stride*height bytes. For example, width 100 gives a stride of 400.
            byte[] bits = new byte[width * height * 4];
            int stride = (width * formatConvertedBitmap.Format.BitsPerPixel + 7) / 8;

            formatConvertedBitmap.CopyPixels(bits, stride, 0);

            bitmapSource = BitmapSource.Create(width,
                                                height,
                                                dpi,
                                                dpi,
                                                PixelFormats.Pbgra32,
                                                null,
                                                bits, stride);
        }
        catch (Exception e)
        {
            // The error is shown to the user here and not rethrown, so callers see only the null
            // result.
            System.Windows.MessageBox.Show(e.Message);
        }
        return bitmapSource;
    }

    /// <summary>
    /// Source and Transform are set between BeginInit and EndInit because a TransformedBitmap takes
    /// its settings only during initialisation.
    /// </summary>
    public static BitmapSource TransformBitmap(BitmapSource source, Transform transform)
    {
        TransformedBitmap tempBitmap = new TransformedBitmap();
        tempBitmap.BeginInit();
        tempBitmap.Source = source;
        tempBitmap.Transform = transform;
        tempBitmap.EndInit();
        return tempBitmap;
    }

    /// <summary>
    /// The numbers match the values of the orientation tag, so the value read from the tag is cast
    /// straight to this enum.
    /// </summary>
    enum ExifOrientation
    {
        TopLeft = 1,        // 通常
        TopRight = 2,       // 左右反転
        BottomRight = 3,    // 180度回転
        BottomLeft = 4,     // 上下反転
        LeftTop = 5,
        RightTop = 6,       // 90度回転
        RightBottom = 7,
        LeftBottom = 8      // 270度回転
    }

    /// <summary>
    /// Loads the image the same way as LoadImageToDpi, then corrects its orientation using the EXIF
    /// tag read from the same decoded frame. An image with no metadata or no orientation tag comes
    /// back as stored.
    /// </summary>
    public static BitmapSource LoadImageToDpiAndAutoExifOrientate(string filePath, int dpi)
    {
        const string exifOrientationQueryString = "/app1/ifd/exif:{uint=274}";

        BitmapSource bitmapSource = null;

        try
        {
            //画像ファイルをメモリにロードし、
            //WriteableBitmap要素のSystem.Windows.Media.Imaging.BitmapMetadataからExif情報を取得
            //WriteableBitmapにしてからさらにFormatConvertedBitmap でPBGR32に変換する
            //その後BitmapSourceを作って戻り値で返す
            byte[] file = File.ReadAllBytes(filePath);
            MemoryStream memoryStream = new MemoryStream(file);

            BitmapFrame clsBitmapFrame = BitmapFrame.Create(memoryStream);
            // The as cast yields null when the frame has no BitmapMetadata, and that skips the
            // orientation step.
            BitmapMetadata clsBmpMetaData = clsBitmapFrame?.Metadata as BitmapMetadata;

            WriteableBitmap writableBitmap = new WriteableBitmap(clsBitmapFrame);
            memoryStream.Close();

            FormatConvertedBitmap formatConvertedBitmap = new FormatConvertedBitmap(
                                                                    writableBitmap,
                                                                    PixelFormats.Pbgra32,
                                                                    null,
                                                                    0.0
                                                                    );
            int pixelWidth = formatConvertedBitmap.PixelWidth;
            int pixelHeight = formatConvertedBitmap.PixelHeight;
            byte[] bits = new byte[pixelWidth * pixelHeight * 4];
            int stride = (pixelWidth * formatConvertedBitmap.Format.BitsPerPixel + 7) / 8;

            formatConvertedBitmap.CopyPixels(bits, stride, 0);

            bitmapSource = BitmapSource.Create(
                                pixelWidth,
                                pixelHeight,
                                dpi,
                                dpi,
                                PixelFormats.Pbgra32,
                                null,
                                bits,
                                stride
                                );

            // Exif情報があった場合
            if (clsBmpMetaData != null)
            {
                // OrientationタグがあったらOrientationの値に合わせて回転する
                if (clsBmpMetaData.ContainsQuery(exifOrientationQueryString))
                {
                    // If the tag value cannot be converted, the exception reaches the catch below
                    // after bitmapSource has already been set, so the unrotated image is still
                    // returned along with the message. Values outside 1 to 8 fall to default and
                    // leave the image unchanged.
                    ExifOrientation eExifOrientation = (ExifOrientation)Convert.ToUInt32(clsBmpMetaData.GetQuery(exifOrientationQueryString));
                    switch (eExifOrientation)
                    {
                        case ExifOrientation.TopLeft:
                            break;
                        case ExifOrientation.TopRight:
                            bitmapSource = TransformBitmap(bitmapSource, new ScaleTransform(-1.0, 1.0, 0, 0));//左右反転20200520
                            break;
                        case ExifOrientation.BottomRight:
                            bitmapSource = TransformBitmap(bitmapSource, new RotateTransform(180));
                            break;
                        case ExifOrientation.BottomLeft:
                            bitmapSource = TransformBitmap(bitmapSource, new ScaleTransform(1.0, -1.0, 0, 0));//上下反転20200520
                            break;
                        case ExifOrientation.LeftTop:
                            // Orientations 5 and 7 combine a rotation with a horizontal flip,
                            // applied in that order through two nested TransformedBitmaps.
                            bitmapSource = TransformBitmap(TransformBitmap(bitmapSource, new RotateTransform(90)), new ScaleTransform(-1.0, 1.0, 0, 0));
                            break;
                        case ExifOrientation.RightTop:
                            bitmapSource = TransformBitmap(bitmapSource, new RotateTransform(90));
                            break;
                        case ExifOrientation.RightBottom:
                            bitmapSource = TransformBitmap(TransformBitmap(bitmapSource, new RotateTransform(270)), new ScaleTransform(-1.0, 1.0, 0, 0));
                            break;
                        case ExifOrientation.LeftBottom:
                            bitmapSource = TransformBitmap(bitmapSource, new RotateTransform(270));
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            System.Windows.MessageBox.Show(e.Message);
        }
        return bitmapSource;
    }

    /// <summary>
    /// WindowsFormから使用可能な画像を判定する。
    /// </summary>
    /// <returns>使用可能であるかどうか。</returns>
    public static bool IsValidImage(string imagePath)
    {
        // True only when the file exists and decodes as an image; any exception, such as an
        // unreadable file, yields false.
        bool bStatus = false;

        try
        {
            if (File.Exists(imagePath))
            {
                if (GetImageFormat(imagePath).HasValue == true)   // 使用できる形式
                {
                    bStatus = true;
                }
            }
        }
        catch (Exception)
        {
            // 何も実行しない
        }

        return (bStatus);
    }

    /// <summary>
    /// Decodes the file's first frame just to read its pixel format, loading the whole file into
    /// memory. A missing or undecodable file gives null.
    /// </summary>
    public static PixelFormat? GetImageFormat(string imagePath)
    {
        PixelFormat? ePixelFormat = null;

        try
        {
            if (File.Exists(imagePath))
            {
                using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(imagePath)))
                {
                    BitmapFrame clsBitmapFrame = BitmapFrame.Create(ms);
                    ePixelFormat = clsBitmapFrame.Format;
                }
            }
        }
        catch (Exception)
        {
            // 何も実行しない
        }

        return (ePixelFormat);
    }

    /// <summary>
    /// Color.ToString gives the #AARRGGBB form, which StringToColor parses back.
    /// </summary>
    public static string ColorToString(Color color)
    {
        return color.ToString();
    }

    /// <summary>
    /// Accepts colour names and hex forms; a string the converter cannot parse throws instead of
    /// falling back to a default.
    /// </summary>
    public static Color StringToColor(string color)
    {
        return (Color)ColorConverter.ConvertFromString(color);
    }
}

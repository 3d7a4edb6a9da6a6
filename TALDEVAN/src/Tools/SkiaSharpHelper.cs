/*
 * Draws watermark text onto images with SkiaSharp. GetRepeatedWatermarkBackground tiles faint text
 * across a transparent surface and returns it as an encoded stream. AddWatermarkBackground decodes
 * that stream onto a white canvas and draws the caller's image over it, stretched to the given
 * size. AddBottomRightWatermark draws the image first and then writes right-aligned watermark
 * lines near its bottom edge.
 */
using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;

namespace TALDEVAN.Tools
{
    public class SkiaSharpHelper
    {
        public static Stream GetRepeatedWatermarkBackground(string watermark, int height, int width)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul)))
            {
                var canvas = surface.Canvas;
                // Both calls leave every pixel fully transparent, so only the text shows in the
                // result.
                canvas.Clear(new SKColor(0, 0, 0, 0));
                canvas.DrawColor(new SKColor(0, 0, 0, 0), SKBlendMode.Src);

                double MULTIPLIER = 1;

                // Uses integer division. A height of 360 gives a font size of 20 and an
                // extraMargin of 10, so rows sit 30 pixels apart at y = 20, 50, … 350, and
                // rowCount is 12.
                var fontSize = height / 18;
                fontSize = (int)(fontSize * MULTIPLIER);

                if (watermark == null)
                    watermark = "";

                float textWidth = 0;
                float x = 0;
                float y = 0;
                var margin = 0.0f;
                float extraMargin = fontSize / 2;
                var rowCount = height / (fontSize + (int)(extraMargin * MULTIPLIER));
                var offsetX = 0.0f;
                for (y = fontSize; y < height; y += fontSize + (int)(extraMargin * MULTIPLIER))
                {
                    // Copies are placed edge to edge: after each draw the text is measured, and x
                    // advances by that width.
                    for (x = offsetX; x < width; x += textWidth + margin)
                    {

                        using (var paint = new SKPaint())
                        {
                            paint.TextSize = fontSize;
                            paint.IsAntialias = true;
                            // Black at alpha 32 out of 255 keeps the tiled text faint.
                            paint.Color = new SKColor(0, 0, 0, 32);
                            paint.IsStroke = false;
                            paint.TextEncoding = SKTextEncoding.Utf16;
                            canvas.DrawText(watermark, x, y, paint);

                            textWidth = paint.MeasureText(watermark);

                        }

                        // An empty watermark measures 0 and would otherwise never advance x.
                        if (textWidth <= 0)
                            break;
                    }

                    // Each row starts further left by textWidth/(rowCount/2). With rowCount 12
                    // that is a sixth of the text width, which gives a diagonal stagger that
                    // resets to 0 once a full text width has been shifted.
                    offsetX -= textWidth / (rowCount / 2);
                    if (offsetX + textWidth <= 0)
                    {
                        offsetX = 0;
                    }
                }


                canvas.Save();
                // Return a snapshot of the canvas.
                return surface.Snapshot().Encode().AsStream();
            }
        }


        public static SKImage AddWatermarkBackground(byte[] image, Size imageSize, string watermark)
        {
            var width = (int)imageSize.Width;
            var height = (int)imageSize.Height;

            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType,
                SKAlphaType.Opaque)))
            {
                var canvas = surface.Canvas;
                // The surface is opaque, so a white base is laid down first.
                canvas.Clear(SKColors.White);

                if (!string.IsNullOrEmpty(watermark))
                {
                    // Draw repeated texts.
                    using (var skipStream = new SKManagedStream(GetRepeatedWatermarkBackground(watermark, height, width)))
                    using (var backgroundBitmap = SKBitmap.Decode(skipStream))
                    using (var paint = new SKPaint())
                    {
                        paint.Color = SKColors.White;
                        canvas.DrawBitmap(backgroundBitmap, SKRect.Create(width, height), paint);
                    }
                }

                // Draw main image over this image.
                using (var mStream = new MemoryStream(image))
                using (var skipStream = new SKManagedStream(mStream))
                using (var mBitmap = SKBitmap.Decode(skipStream))
                using (var paint = new SKPaint())
                {
                    canvas.DrawBitmap(mBitmap, SKRect.Create(width, height), paint);
                }

                canvas.Save();
                return surface.Snapshot();
            }
        }

        public static SKImage AddBottomRightWatermark(byte[] image, Size imageSize, string watermark)
        {
            var width = (int)imageSize.Width;
            var height = (int)imageSize.Height;

            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType,
                SKAlphaType.Premul)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);

                // Draw main image over this image.
                using (var mStream = new MemoryStream(image))
                using (var skipStream = new SKManagedStream(mStream))
                using (var mBitmap = SKBitmap.Decode(skipStream))
                using (var paint = new SKPaint())
                {
                    canvas.DrawBitmap(mBitmap, SKRect.Create(width, height), paint);

                    if (!string.IsNullOrEmpty(watermark))
                    {
                        // The font scales with the shorter side, so a 1000x750 image gets a
                        // 30-pixel font.
                        var size = Math.Min(imageSize.Height, imageSize.Width);
                        var fontSize = (int)(size / (25.0));
                        var offsetX = (float)imageSize.Width;

                        paint.TextSize = fontSize;
                        paint.IsAntialias = true;
                        paint.Color = new SKColor(0xFD, 0x4F, 0x08);
                        paint.IsStroke = false;
                        paint.TextEncoding = SKTextEncoding.Utf16;
                        // Right alignment at x = width makes each line end at the image's right
                        // edge.
                        paint.TextAlign = SKTextAlign.Right;

                        var wmList = watermark.Split('\n');
                        for (int i = 0; i < wmList.Length; i++)
                        {
                            // Line i sits (n - i) text sizes above the bottom. With two lines and
                            // a height of 750, the baselines are at 690 and 720.
                            canvas.DrawText(wmList[i], offsetX, (float)(imageSize.Height - paint.TextSize * (wmList.Length - i)), paint);
                        }
                    }
                }

                canvas.Save();
                return surface.Snapshot();
            }
        }
    }
}

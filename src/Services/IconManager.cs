using Svg;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SyncGantt.Services;

/// <summary>
/// Helper class for managing icons used throughout the application.
/// </summary>
public static class IconManager
{
    private const string IconFolder = "icon";
    private const int DefaultIconSize = 16;

    /// <summary>
    /// Icon file names - matches the actual files in the icon folder.
    /// </summary>
    public const string SortAscendingIcon = "sort-alphabetical-ascending-icon.svg";
    public const string SortDescendingIcon = "sort-alphabetical-descending-icon.svg";
    public const string AscendingIcon = "ascending-icon.svg";
    public const string DescendingIcon = "descending-icon.svg";
    public const string FilterIcon = "filter-line-icon.svg";
    public const string CompressionIcon = "compression-icon.svg";

    /// <summary>
    /// Creates an icon from an SVG file.
    /// </summary>
    /// <param name="svgFileName">Name of the SVG file in the icon folder.</param>
    /// <param name="size">Size of the icon in pixels.</param>
    /// <param name="fallbackIcon">Fallback icon if SVG file not found.</param>
    /// <returns>An Icon object or fallback icon.</returns>
    public static Image CreateIconFromSvg(string svgFileName, int size = DefaultIconSize, Image fallbackIcon = null)
    {
        try
        {
            // Icons are resolved relative to the executable folder, not the current directory.
            var iconPath = Path.Combine(Application.StartupPath, IconFolder, svgFileName);

            if (!File.Exists(iconPath))
            {
                // The fallback is handed back directly rather than copied. Callers that dispose
                // the result dispose the fallback.
                return fallbackIcon ?? CreateDefaultIcon(size);
            }

            var svgDocument = SvgDocument.Open(iconPath);
            var bitmap = svgDocument.Draw(size, size);

            // If Draw does not return exactly size x size, the image is redrawn onto a bitmap of
            // that size and the original is disposed.
            if (bitmap.Width != size || bitmap.Height != size)
            {
                var resizedBitmap = new Bitmap(size, size);
                using (var g = Graphics.FromImage(resizedBitmap))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bitmap, 0, 0, size, size);
                }
                bitmap.Dispose();
                return resizedBitmap;
            }

            return bitmap;
        }
        catch (Exception)
        {
            // Any parse or draw failure falls back to the same path as a missing file. The
            // exception is discarded.
            return fallbackIcon ?? CreateDefaultIcon(size);
        }
    }

    /// <summary>
    /// Creates a sorting icon.
    /// </summary>
    /// <param name="ascending">True for ascending, false for descending.</param>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Icon image.</returns>
    public static Image CreateSortIcon(bool ascending, int size = DefaultIconSize)
    {
        var svgFile = ascending ? SortAscendingIcon : SortDescendingIcon;
        // The fallback is drawn on every call, even when the SVG loads, and in that case it is not
        // disposed here.
        var fallback = CreateSortFallbackIcon(ascending, size);
        return CreateIconFromSvg(svgFile, size, fallback);
    }

    /// <summary>
    /// Creates an ascending icon.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Ascending icon image.</returns>
    public static Image CreateAscendingIcon(int size = DefaultIconSize)
    {
        // The ascending and descending icons reuse the funnel fallback, not the arrow fallback.
        var fallback = CreateFilterFallbackIcon(size);
        return CreateIconFromSvg(AscendingIcon, size, fallback);
    }

    /// <summary>
    /// Creates a descending icon.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Descending icon image.</returns>
    public static Image CreateDescendingIcon(int size = DefaultIconSize)
    {
        var fallback = CreateFilterFallbackIcon(size);
        return CreateIconFromSvg(DescendingIcon, size, fallback);
    }

    /// <summary>
    /// Creates a filter icon.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Filter icon image.</returns>
    public static Image CreateFilterIcon(int size = DefaultIconSize)
    {
        var fallback = CreateFilterFallbackIcon(size);
        return CreateIconFromSvg(FilterIcon, size, fallback);
    }

    /// <summary>
    /// Creates a compression icon.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Compression icon image.</returns>
    public static Image CreateCompressionIcon(int size = DefaultIconSize)
    {
        var fallback = CreateCompressionFallbackIcon(size);
        return CreateIconFromSvg(CompressionIcon, size, fallback);
    }

    /// <summary>
    /// Creates a fallback icon for sort operations.
    /// </summary>
    /// <param name="ascending">True for ascending arrow, false for descending.</param>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Fallback sort icon.</returns>
    public static Image CreateSortFallbackIcon(bool ascending, int size)
    {
        var bitmap = new Bitmap(size, size);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);

            using (var brush = new SolidBrush(Color.FromArgb(70, 70, 70)))
            {
                var center = size / 2f;
                // The triangle spans 60% of the size. At 16px, the half-width is 4.8 and the
                // vertical offset is 3.2 around center 8.
                var arrowSize = size * 0.6f;

                var points = new PointF[3];

                if (ascending)
                {
                    points[0] = new PointF(center, center - arrowSize / 3);
                    points[1] = new PointF(center - arrowSize / 2, center + arrowSize / 3);
                    points[2] = new PointF(center + arrowSize / 2, center + arrowSize / 3);
                }
                else
                {
                    points[0] = new PointF(center, center + arrowSize / 3);
                    points[1] = new PointF(center - arrowSize / 2, center - arrowSize / 3);
                    points[2] = new PointF(center + arrowSize / 2, center - arrowSize / 3);
                }

                g.FillPolygon(brush, points);
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Creates a fallback icon for filter operations.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Fallback filter icon.</returns>
    public static Image CreateFilterFallbackIcon(int size)
    {
        var bitmap = new Bitmap(size, size);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);

            using (var brush = new SolidBrush(Color.FromArgb(70, 70, 70)))
            using (var pen = new Pen(brush, 1.5f))
            {
                // A 15% margin on each side. At 16px, the funnel box starts at 2.4 and is 11.2
                // wide and tall.
                var funnelTop = size * 0.15f;
                var funnelLeft = size * 0.15f;
                var funnelWidth = size - funnelLeft * 2;
                var funnelHeight = size - funnelTop * 2;

                var funnelPoints = new PointF[]
                {
                    new PointF(funnelLeft, funnelTop),
                    new PointF(funnelLeft + funnelWidth, funnelTop),
                    new PointF(funnelLeft + funnelWidth * 0.7f, funnelTop + funnelHeight * 0.4f),
                    new PointF(funnelLeft + funnelWidth * 0.7f, funnelTop + funnelHeight),
                    new PointF(funnelLeft + funnelWidth * 0.3f, funnelTop + funnelHeight),
                    new PointF(funnelLeft + funnelWidth * 0.3f, funnelTop + funnelHeight * 0.4f)
                };

                g.DrawPolygon(pen, funnelPoints);
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Creates a fallback icon for compression operations.
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Fallback compression icon.</returns>
    public static Image CreateCompressionFallbackIcon(int size)
    {
        var bitmap = new Bitmap(size, size);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);

            using (var brush = new SolidBrush(Color.FromArgb(70, 70, 70)))
            {
                var center = size / 2f;
                // At 16px, each arrow is 4.8 wide. The tips sit 1.2px from center and the bases
                // 4.8px from center, so the tips point inward.
                var arrowSize = size * 0.3f;

                var upArrow = new PointF[]
                {
                    new PointF(center, center - arrowSize / 4),
                    new PointF(center - arrowSize / 2, center - arrowSize),
                    new PointF(center + arrowSize / 2, center - arrowSize)
                };

                var downArrow = new PointF[]
                {
                    new PointF(center, center + arrowSize / 4),
                    new PointF(center - arrowSize / 2, center + arrowSize),
                    new PointF(center + arrowSize / 2, center + arrowSize)
                };

                g.FillPolygon(brush, upArrow);
                g.FillPolygon(brush, downArrow);
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Creates a default fallback icon (colored square).
    /// </summary>
    /// <param name="size">Icon size in pixels.</param>
    /// <returns>Default fallback icon.</returns>
    public static Image CreateDefaultIcon(int size)
    {
        var bitmap = new Bitmap(size, size);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);

            using (var brush = new SolidBrush(Color.FromArgb(100, 100, 100)))
            {
                // A square half the icon size, centered. At 16px, it is 8x8 at offset 4.
                var iconSize = size * 0.5f;
                var x = (size - iconSize) / 2;
                var y = (size - iconSize) / 2;
                g.FillRectangle(brush, x, y, iconSize, iconSize);
            }
        }
        return bitmap;
    }
}

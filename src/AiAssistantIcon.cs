/*
 * Draws an icon of the letters AI inside a rounded frame, with a sparkle and a plus sign, in one
 * color on a transparent background. Create scales a 32-unit design to the requested pixel size
 * and rounds grid coordinates to whole pixels so edges stay crisp. It then draws the frame,
 * letters, sparkle and plus in that order. CreateBesideText sizes the icon from a font's pixel
 * height and pads it for placement beside menu text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace EldeLio
{
    public static class AiAssistantIcon
    {
        private const int GridSize = 32;
        private const float MarkToTextRatio = 26f / 21f;
        private const float GapToTextRatio = 8f / 21f;
        private const float LiftToMarkRatio = 2f / 13f;
        private const int ToolStripImageTextGap = 3;
        private const int MenuNudgeDown = 1;

        /// <summary>
        /// Worked example: a 9-point font at 96 DPI is 12 pixels, so the mark is
        /// round(12*26/21)=15, the desired gap round(4.57)=5, the padding 5-3=2 and the lift
        /// round(15*2/13)=2, giving a 17x19 bitmap.
        /// </summary>
        public static Bitmap CreateBesideText(Font textFont, int screenDpi, Color color)
        {
            float fontPixels = textFont.SizeInPoints * screenDpi / 72f;
            int markSize = (int)Math.Round(fontPixels * MarkToTextRatio);
            int desiredGap = (int)Math.Round(fontPixels * GapToTextRatio);
            // The padding is reduced by the fixed gap constant so that both together add up to the
            // desired gap; Math.Max keeps it from going negative at small sizes.
            int horizontalPadding = Math.Max(0, desiredGap - ToolStripImageTextGap);
            int verticalLift = (int)Math.Round(markSize * LiftToMarkRatio);
            Bitmap bitmap = new Bitmap(markSize + horizontalPadding, markSize + verticalLift * 2);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Bitmap mark = Create(markSize, color))
            {
                graphics.Clear(Color.Transparent);
                // The mark is copied at full size, left-aligned and one pixel down, leaving the
                // padding on the right and the rest of the added height below.
                graphics.DrawImageUnscaled(mark, 0, MenuNudgeDown);
            }
            return bitmap;
        }

        public static Bitmap Create(int pixelSize, Color color)
        {
            Bitmap bitmap = new Bitmap(pixelSize, pixelSize);
            float scale = pixelSize / (float)GridSize;
            // The snapped grid is shared by the frame, letters and plus so their edges land on the
            // same whole pixels; the sparkle uses the raw scale instead.
            float[] grid = SnappedGrid(scale);

            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (SolidBrush brush = new SolidBrush(color))
            {
                graphics.Clear(Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Order matters: DrawFrame clears its notch before anything else is drawn, so the
                // clearing removes only frame pixels and not the sparkle placed over it.
                DrawFrame(graphics, brush, grid);
                DrawLetters(graphics, brush, grid, scale);
                DrawSparkle(graphics, brush, scale);
                DrawPlus(graphics, brush, grid);
            }
            return bitmap;
        }

        private static float[] SnappedGrid(float scale)
        {
            float[] grid = new float[GridSize + 1];
            for (int i = 0; i <= GridSize; i++)
            {
                grid[i] = (float)Math.Round(i * scale);
            }
            return grid;
        }

        private static void DrawFrame(Graphics graphics, Brush brush, float[] grid)
        {
            // Stroke width is two grid units floored to whole pixels, at least 1; at 32 pixels it
            // is 2, and the 24x24 frame from (1,7) to (25,31) gets an outer radius of 5 and an
            // inner radius of 3.
            float thickness = Math.Max(1f, (float)Math.Floor(2f * grid[GridSize] / GridSize));
            RectangleF outer = RectangleF.FromLTRB(grid[1], grid[7], grid[25], grid[31]);
            RectangleF inner = RectangleF.FromLTRB(
                outer.Left + thickness,
                outer.Top + thickness,
                outer.Right - thickness,
                outer.Bottom - thickness);
            float outerRadius = grid[5];
            float innerRadius = Math.Max(0f, outerRadius - thickness);

            // Alternate fill mode makes the inner rounded rectangle a hole, so only the ring
            // between the two outlines is filled.
            using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
            {
                AddRoundedRectangle(path, outer, outerRadius);
                AddRoundedRectangle(path, inner, innerRadius);
                graphics.FillPath(brush, path);
            }

            CompositingMode previousMode = graphics.CompositingMode;
            // SourceCopy makes the transparent brush overwrite pixels with transparency, because
            // with normal blending a transparent fill would leave the frame unchanged. The
            // previous mode is restored afterward so later drawing blends as usual.
            graphics.CompositingMode = CompositingMode.SourceCopy;
            using (SolidBrush clear = new SolidBrush(Color.Transparent))
            {
                // The notch cuts away the frame's top-right corner, from grid column 16 to the
                // right edge and down to grid row 18, making room for the sparkle.
                RectangleF notch = RectangleF.FromLTRB(grid[16], outer.Top, outer.Right, grid[18]);
                graphics.FillRectangle(clear, notch);
            }
            graphics.CompositingMode = previousMode;
        }

        private static void DrawLetters(Graphics graphics, Brush brush, float[] grid, float scale)
        {
            float emSize = 9.5f * scale / 0.7f;
            // This is the same rectangle as the outer frame in DrawFrame; the two must be changed
            // together for the letters to stay centered.
            RectangleF frame = RectangleF.FromLTRB(grid[1], grid[7], grid[25], grid[31]);

            using (FontFamily family = new FontFamily("Segoe UI Semibold"))
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(
                    "AI",
                    family,
                    (int)FontStyle.Regular,
                    emSize,
                    PointF.Empty,
                    StringFormat.GenericTypographic);

                // Centering uses the actual glyph outline bounds rather than font metrics, so the
                // ink itself sits in the middle of the frame.
                RectangleF glyphBounds = path.GetBounds();
                float targetLeft = frame.Left + (frame.Width - glyphBounds.Width) / 2f;
                float targetTop = frame.Top + (frame.Height - glyphBounds.Height) / 2f;
                // Keep the glyph path on a whole-pixel origin.
                float deltaX = (float)Math.Round(targetLeft - glyphBounds.Left);
                float deltaY = (float)Math.Round(targetTop - glyphBounds.Top);

                using (Matrix transform = new Matrix())
                {
                    transform.Translate(deltaX, deltaY);
                    path.Transform(transform);
                    graphics.FillPath(brush, path);
                }
            }
        }

        private static void DrawSparkle(Graphics graphics, Brush brush, float scale)
        {
            // A small four-pointed sparkle.
            float cx = 25.5f * scale;
            // At 32 pixels the sparkle is centered at (25.5, 6.5) with tips 7 pixels out, reaching
            // into the notch cut from the frame.
            float cy = 6.5f * scale;
            float outer = 7f * scale;
            // The inner vertices stay at least half a pixel from the center so the shape keeps
            // some body at tiny sizes.
            float inner = Math.Max(0.5f, 1.3f * scale);
            // Points alternate between the four tips and the four inner corners, running clockwise
            // from the top.
            PointF[] points =
            {
                new PointF(cx, cy - outer),
                new PointF(cx + inner, cy - inner),
                new PointF(cx + outer, cy),
                new PointF(cx + inner, cy + inner),
                new PointF(cx, cy + outer),
                new PointF(cx - inner, cy + inner),
                new PointF(cx - outer, cy),
                new PointF(cx - inner, cy - inner)
            };
            graphics.FillPolygon(brush, points);
        }

        private static void DrawPlus(Graphics graphics, Brush brush, float[] grid)
        {
            // Bar thickness is one grid unit but at least one pixel, since at small sizes grid[1]
            // can round to 0.
            float unit = Math.Max(1f, grid[1]);
            // At 32 pixels the horizontal bar spans x 26..31 at row 20 and the vertical bar spans
            // y 18..23 at column 28, so they cross just right of the frame.
            RectangleF horizontal = RectangleF.FromLTRB(grid[26], grid[20], grid[31], grid[20] + unit);
            RectangleF vertical = RectangleF.FromLTRB(grid[28], grid[18], grid[28] + unit, grid[23]);

            graphics.FillRectangle(brush, horizontal);
            graphics.FillRectangle(brush, vertical);
        }

        private static void AddRoundedRectangle(GraphicsPath path, RectangleF bounds, float radius)
        {
            // A zero or negative radius falls back to a square-cornered rectangle.
            if (radius <= 0f)
            {
                path.AddRectangle(bounds);
                return;
            }

            // Each corner is a quarter arc inside a square of side 2*radius. The arcs are added
            // clockwise from the top-left and closed into one figure, so the radius should not
            // exceed half the rectangle's width or height.
            float arc = radius * 2f;
            float right = bounds.Right - arc;
            float bottom = bounds.Bottom - arc;
            path.StartFigure();
            path.AddArc(bounds.Left, bounds.Top, arc, arc, 180, 90);
            path.AddArc(right, bounds.Top, arc, arc, 270, 90);
            path.AddArc(right, bottom, arc, arc, 0, 90);
            path.AddArc(bounds.Left, bottom, arc, arc, 90, 90);
            path.CloseFigure();
        }
    }
}

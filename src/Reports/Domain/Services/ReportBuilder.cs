/*
 * Renders a model into PDF: Stubble fills the mustache template, then each text line is drawn in
 * 10-point DejaVu Sans, wrapped at spaces to the page width, with tab-separated cells aligned to
 * four stops, and a new page starts whenever lines run past the bottom.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Reports.Domain.Contracts.Services;
using Stubble.Core.Builders;
using Stubble.Core.Settings;

namespace Reports.Domain.Services;

public class ReportBuilder : IReportBuilder
{
    private const double Margin = 40;
    private const double LineHeight = 14;
    /// <summary>
    /// The first page ends at 655 points; later pages end Margin points above the page height.
    /// </summary>
    private const double FirstPageBottom = 655;

    public Task<byte[]> BuildAsync<TModel, TSource>(TModel model, TSource source) where TSource : IReportSource
    {
        // HTML encoding is off, so characters such as < and & reach the PDF unchanged.
        var text = new StubbleBuilder().Build().Render(source.Template, model, new RenderSettings { SkipHtmlEncoding = true });
        var font = new XFont("DejaVu Sans", 10);
        var document = new PdfDocument();
        XGraphics gfx = null;
        // gfx stays null until the first line, which is what opens the first page.
        double y = 0, bottom = FirstPageBottom, width = 0;
        var lines = text.Replace("\r", "").Split('\n').ToList();
        for (var i = 0; i < lines.Count; i++)
        {
            // A page starts before the first line and whenever the next line would pass bottom.
            if (gfx == null || y + LineHeight > bottom)
            {
                gfx?.Dispose();
                // Read before gfx is replaced: null means the first page, which keeps the shorter
                // FirstPageBottom.
                bottom = gfx == null ? FirstPageBottom : document.Pages[0].Height.Point - Margin;
                var page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                width = page.Width.Point - 2 * Margin;
                y = Margin;
            }

            var line = lines[i];
            var cut = line.Length;
            // Moves cut back to the last space before it until the prefix fits, or by one
            // character when no earlier space exists; e.g. "aaa bbb ccc" tries "aaa bbb" then
            // "aaa". Lines with tabs are never wrapped, and cut never drops below one.
            while (!line.Contains('\t') && cut > 1 && gfx.MeasureString(line[..cut], font).Width > width)
            {
                cut = line.LastIndexOf(' ', cut - 1) is > 0 and var space ? space : cut - 1;
            }

            if (cut < line.Length)
            {
                // The remainder, with leading spaces trimmed, becomes the next line and goes
                // through the same checks, so a long line spreads over as many lines and pages as
                // it needs.
                lines.Insert(i + 1, line[cut..].TrimStart());
                line = line[..cut];
            }

            var x = Margin;
            foreach (var cell in line.Split('\t'))
            {
                gfx.DrawString(cell, font, XBrushes.Black, x, y, XStringFormats.TopLeft);
                // Stops fall every quarter of the usable width, and x jumps to the first stop past
                // the cell's end, e.g. with width 400 a cell ending 130 points in moves to 200,
                // and one ending exactly at 100 also moves to 200.
                var stop = width / 4;
                x = Margin + (Math.Floor((x - Margin + gfx.MeasureString(cell, font).Width) / stop) + 1) * stop;
            }

            y += LineHeight;
        }

        // Releases the last page's graphics before the document is written out.
        gfx?.Dispose();
        using var stream = new MemoryStream();
        document.Save(stream);
        return Task.FromResult(stream.ToArray());
    }
}

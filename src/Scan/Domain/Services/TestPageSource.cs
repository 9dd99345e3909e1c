/*
 * Produces a one-page PDF with a heading, an EAN-13 barcode and a QR code made from fixed texts.
 * The codes are encoded by ZXing and drawn with PdfSharpCore, and the saved bytes are returned in
 * a completed task.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Scan.Domain.Shared.Contracts.TestPage;
using ZXing;
using ZXing.Common;

namespace Scan.Domain.Services;

public class TestPageSource : ITestPageSource
{
    private const string Barcode = "090010100000";
    private const string Qr = "0;test-page";

    public Task<byte[]> GetTestPage()
    {
        using var document = new PdfDocument();
        var page = document.AddPage();
        // The using block ends the drawing before document.Save runs.
        using (var g = XGraphics.FromPdfPage(page))
        {
            g.DrawString("Тестовая страница", new XFont("DejaVu Sans", 20), XBrushes.Black, 60, 80);
            Draw(g, BarcodeFormat.EAN_13, Barcode, 60, 120, 1.5, 60);
            Draw(g, BarcodeFormat.QR_CODE, Qr, 60, 240, 5, 5);
        }

        using var ms = new MemoryStream();
        document.Save(ms);
        return Task.FromResult(ms.ToArray());
    }

    private static void Draw(XGraphics g, BarcodeFormat format, string text, double x, double y, double width, double height)
    {
        // With zero width and height, ZXing returns its minimal matrix of one cell per module, so
        // Draw's width and height set each cell's size. The EAN-13 has a single row, giving bars
        // 1.5 wide and 60 tall, and QR modules are 5×5.
        var matrix = new MultiFormatWriter().encode(text, format, 0, 0);
        for (var row = 0; row < matrix.Height; row++)
        {
            for (var col = 0; col < matrix.Width; col++)
            {
                // BitMatrix is indexed [x, y], so the column comes first.
                if (matrix[col, row])
                {
                    g.DrawRectangle(XBrushes.Black, x + col * width, y + row * height, width, height);
                }
            }
        }
    }
}

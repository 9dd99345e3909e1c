/*
 * Opens PDF bytes for editing, draws QR codes as black squares on page one and saves the result
 * back to bytes. Load must run first, because only it assigns _document.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using QRCoder;
using Shared.Domain.Contracts.Pdf;

namespace Shared.Domain.Pdf;

public class PdfBuilder : IPdfBuilder
{
    private PdfDocument _document;

    public IPdfBuilder Load(byte[] report)
    {
        _document = PdfReader.Open(new MemoryStream(report), PdfDocumentOpenMode.Modify);
        return this;
    }

    public IPdfBuilder AddQr(string data, int size, int left, int top)
    {
        using var generator = new QRCodeGenerator();
        var matrix = generator.CreateQrCode(data, QRCodeGenerator.ECCLevel.M).ModuleMatrix;
        // Append draws on top of the page's existing content rather than replacing it.
        using var gfx = XGraphics.FromPdfPage(_document.Pages[0], XGraphicsPdfPageOptions.Append);
        for (var row = 0; row < matrix.Count; row++)
        {
            for (var col = 0; col < matrix[row].Count; col++)
            {
                if (matrix[row][col])
                {
                    // Each dark module is one size-by-size square; with size 3 and left 10, column
                    // 4 starts at x = 22.
                    gfx.DrawRectangle(XBrushes.Black, left + col * size, top + row * size, size, size);
                }
            }
        }

        return this;
    }

    public byte[] ToByteArray()
    {
        using var stream = new MemoryStream();
        _document.Save(stream);
        return stream.ToArray();
    }
}

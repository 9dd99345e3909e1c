/*
 * Fluent contract: load PDF bytes, stamp QR codes on them, then take the resulting bytes.
 */
namespace Shared.Domain.Contracts.Pdf;

public interface IPdfBuilder
{
    IPdfBuilder Load(byte[] report);
    IPdfBuilder AddQr(string data, int size, int left, int top);
    byte[] ToByteArray();
}

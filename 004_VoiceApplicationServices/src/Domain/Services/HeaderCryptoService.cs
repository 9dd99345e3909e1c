using Voice.Domain.Shared.Models.Export;
using Voice.Domain.Shared.Services;

namespace Voice.Domain.Services;

internal class HeaderCryptoService : IHeaderCryptoService
{
    public Task EncryptAsync(Exam exam, Stream output) => throw new NotImplementedException();

    public Task<Exam> DecryptAsync(string path) => throw new NotImplementedException();
}

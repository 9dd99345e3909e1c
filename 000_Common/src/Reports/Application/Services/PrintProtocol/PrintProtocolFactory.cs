using AutoMapper;
using Kim.ProtocolEntities.Items;

namespace Reports.Application.Services.PrintProtocol;

public class PrintProtocolFactory : IPrintProtocolFactory
{
    private readonly IMapper _mapper;

    public PrintProtocolFactory(IMapper mapper)
    {
        _mapper = mapper;
    }

    public Task<IPrintProtocolModel<T>> CreateModel<T>() where T : ProtocolDocument, new() => throw new NotImplementedException();
}

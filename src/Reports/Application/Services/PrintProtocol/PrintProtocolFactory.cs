/*
 * Builds ProtocolDocument subclasses and saves them as XML files. CreateModel hands out a fresh
 * builder holding a new T; each Set maps one source object onto it through AutoMapper, so a later
 * source overwrites members an earlier one set, and SaveToFileAsync serializes the result as
 * indented UTF-8 XML under a name made from the header fields.
 */
using System.Text;
using System.Xml;
using AutoMapper;
using Kim.ProtocolEntities.Items;
using Kim.Serializer;

namespace Reports.Application.Services.PrintProtocol;

public class PrintProtocolFactory : IPrintProtocolFactory
{
    private readonly IMapper _mapper;

    public PrintProtocolFactory(IMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// Returns an already completed task holding a new builder on each call, so builders never
    /// share a model.
    /// </summary>
    public Task<IPrintProtocolModel<T>> CreateModel<T>() where T : ProtocolDocument, new()
        => Task.FromResult<IPrintProtocolModel<T>>(new PrintProtocolModel<T>(_mapper));

    private class PrintProtocolModel<T> : IPrintProtocolModel<T> where T : ProtocolDocument, new()
    {
        private readonly IMapper _mapper;
        private readonly T _model = new();

        public PrintProtocolModel(IMapper mapper)
        {
            _mapper = mapper;
        }

        public IPrintProtocolModel<T> Set<TValue>(TValue value)
        {
            // Null sources are skipped, so an optional input such as a missing certificate leaves
            // the model as it was.
            if (value != null)
            {
                // Needs a map from TValue to T in the mapper configuration; without one AutoMapper
                // throws.
                _mapper.Map(value, _model);
            }

            return this;
        }

        public async Task SaveToFileAsync(string path)
        {
            // Creates the folder when absent and leaves an existing one as it is.
            Directory.CreateDirectory(path);
            // E.g. a PrintProtocol with region 7, station 12 and subject 3 is saved as
            // PrintProtocol_07_0012_yyyyMMdd_03.xml with the exam date filled in; saving the same
            // type and header again overwrites that file.
            var name = $"{typeof(T).Name}_{_model.RegionCode:00}_{_model.StationCode:0000}_{_model.ExamDate:yyyyMMdd}_{_model.SubjectCode:00}.xml";
            using var stream = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark.
            Serializer.XSerializer.Serialize(_model, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }, stream);
            await File.WriteAllBytesAsync(Path.Combine(path, name), stream.ToArray());
        }
    }
}

/*
 * Builds template view models: each builder starts with a new T, maps every non-null Set value
 * onto it with AutoMapper, and GetModel returns that same instance, so Set calls made after
 * GetModel still change the model already handed out.
 */
using AutoMapper;

namespace Reports.Application.Services.ReportModel;

public class ReportModelFactory : IReportModelFactory
{
    private readonly IMapper _mapper;

    public ReportModelFactory(IMapper mapper)
    {
        _mapper = mapper;
    }

    public IReportModel<T> CreateModel<T>() where T : new() => new ReportModel<T>(_mapper);

    private class ReportModel<T> : IReportModel<T> where T : new()
    {
        private readonly IMapper _mapper;
        private readonly T _model = new();

        public ReportModel(IMapper mapper)
        {
            _mapper = mapper;
            // Runs after the property initializer has set CreateDate, so every model first
            // receives its creation time through a DateTime map; a T with no such map makes the
            // constructor throw.
            Set(CreateDate);
        }

        /// <summary>
        /// Taken once, as local time, when the builder is constructed.
        /// </summary>
        public DateTime CreateDate { get; } = DateTime.Now;

        public IReportModel<T> Set<TValue>(TValue value)
        {
            if (value != null)
            {
                _mapper.Map(value, _model);
            }

            return this;
        }

        public T GetModel() => _model;
    }
}

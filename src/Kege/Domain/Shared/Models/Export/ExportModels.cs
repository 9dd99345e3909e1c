using Kege.Domain.Shared.Entities;

namespace Kege.Domain.Shared.Models.Export;

public class ExamInfo
{
    public int RegionCode { get; set; }
    public int SubjectCode { get; set; }
    public DateTime ExamDate { get; set; }
    public int StationCode { get; set; }
    public int AuditoriumCode { get; set; }
    public int ComputerNumber { get; set; }
}

public class WorkstationExam
{
    public WorkstationExam()
    {
    }

    public WorkstationExam(ExamInfo examInfo, KegeKim kim, string computerHash, string version)
    {
        ExamInfo = examInfo;
        Kim = kim;
        ComputerHash = computerHash;
        Version = version;
    }

    public ExamInfo ExamInfo { get; set; }
    public KegeKim Kim { get; set; }
    public string ComputerHash { get; set; }
    public string Version { get; set; }
}

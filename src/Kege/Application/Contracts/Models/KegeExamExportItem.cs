namespace Kege.Application.Contracts.Models;

public class KegeExamExportItem
{
    public string BrNumber { get; set; }
    public string KimNumber { get; set; }
    public DateTime? EndExamDateTime { get; set; }
    public string HashSum { get; set; }
    public int AnswerCount { get; set; }
    public DateTime? SaveDateTime { get; set; }
}

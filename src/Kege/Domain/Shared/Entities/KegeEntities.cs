namespace Kege.Domain.Shared.Entities;

public class KegeKim
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public string BrNumber { get; set; }
    public string KimNumber { get; set; }
    public DateTime? StartExamDate { get; set; }
    public DateTime? FinishExamDate { get; set; }
    public DateTime? SaveDateTime { get; set; }
    public string? SaveFileName { get; set; }
    public int SaveFileSize { get; set; }
    public List<KegeTask> KegeTasks { get; set; } = [];
}

public class KegeTask
{
    public int Id { get; set; }
    public int KegeKimId { get; set; }
    public int Number { get; set; }
    public List<KegeAnswer> KegeAnswers { get; set; } = [];
    public AnswerStructure? AnswerStructure { get; set; }
}

public class KegeAnswer
{
    public int Id { get; set; }
    public int KegeTaskId { get; set; }
    public int Row { get; set; }
    public int Column { get; set; }
    public string? Value { get; set; }
}

public class AnswerStructure
{
    public int Id { get; set; }
    public int KegeTaskId { get; set; }
    public int Rows { get; set; }
    public int Columns { get; set; }
}

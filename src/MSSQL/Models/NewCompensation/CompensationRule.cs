/*
 * Models per-staff compensation rules, each with a sum, an optional time-of-day window, a start
 * date and an optional end date. The catering points a rule covers are linked through a join row
 * keyed by both ids, as configured in CoreDbContext.
 */
namespace telmeRex.MSSQL.Models.NewCompensation;

public class CompensationRule
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public short ProductId { get; set; }
    public decimal Sum { get; set; }
    public TimeSpan? TimeFrom { get; set; }
    public TimeSpan? TimeTo { get; set; }
    public DateTime DateFromUtc { get; set; }
    public DateTime? DateToUtc { get; set; }
    public ICollection<CompensationRule_CateringPoint> CateringPoints { get; set; } = new List<CompensationRule_CateringPoint>();
}

public class CompensationRule_CateringPoint
{
    public int CompensationRuleId { get; set; }
    public int CateringPointId { get; set; }
}

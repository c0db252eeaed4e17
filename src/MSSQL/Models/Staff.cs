/*
 * Staff member entity for Entity Framework Core, with its client, users and bound cards as
 * navigations, helpers excluded from mapping, and two time-zone conversions that use the server's
 * local zone.
 */
using System.ComponentModel.DataAnnotations.Schema;
using telmeRex.Shared.Enums;

namespace telmeRex.MSSQL.Models;

public class Staff
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public Client Client { get; set; }
    public Guid? NewUserId { get; set; }
    public string FirstName { get; set; }
    public string SecondName { get; set; }
    public string ThirdName { get; set; }
    public string HomeAddress { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string CityName { get; set; }
    public bool IsDeleted { get; set; }
    public int ChargeRuleId { get; set; }
    public decimal Compensation { get; set; }
    public decimal MaxBalance { get; set; }
    public decimal? DailyCompensation { get; set; }
    public int CompensationType { get; set; }
    public int? WorkDaysCount { get; set; }
    public decimal AccumulatedCompensationSum { get; set; }
    public bool IsCompensationAccumulated { get; set; }
    public bool CompensationOnWeekends { get; set; }
    public bool СhargeOnWeekends { get; set; }
    public TimeSpan? CompensationTimeStart { get; set; }
    public TimeSpan? CompensationTimeEnd { get; set; }
    public int TimeLimitFrom { get; set; }
    public int TimeLimitTo { get; set; }
    public bool IsFizik { get; set; }
    public bool IsFizikBlocked { get; set; }
    public decimal? FizikLimit { get; set; }
    public bool? IsNewFizikLimit { get; set; }
    public bool AllowToBindCard { get; set; }
    public bool IsMultiCompensation { get; set; }
    public int? UpdatedBy { get; set; }
    public DateTime? DateUpdatedUtc { get; set; }
    /// <summary>
    /// Both collections start as empty lists, so a newly constructed Staff has no null navigations
    /// before they are loaded.
    /// </summary>
    public ICollection<User> Users { get; set; } = new List<User>();
    public ICollection<BindingCard> BindingCards { get; set; } = new List<BindingCard>();

    /// <summary>
    /// Joins SecondName, FirstName and ThirdName with spaces and skips null or blank parts;
    /// SecondName "B", FirstName "A" and a blank ThirdName give "B A".
    /// </summary>
    [NotMapped]
    public string FullName => string.Join(" ", new[] { SecondName, FirstName, ThirdName }.Where(n => !string.IsNullOrWhiteSpace(n)));

    /// <summary>
    /// Plain cast with no range check, so an id with no matching ChargeRule member still yields an
    /// enum value.
    /// </summary>
    [NotMapped]
    public ChargeRule ChargeRuleEnum => (ChargeRule)ChargeRuleId;

    /// <summary>
    /// First card in collection order whose IsDeleted is false, or null when there is none or
    /// BindingCards is null.
    /// </summary>
    [NotMapped]
    public BindingCard BindingStaffCard => BindingCards?.FirstOrDefault(bc => !bc.IsDeleted);

    public DateTime ToLocal(DateTime dateTimeUtc)
    {
        // SpecifyKind relabels the value as UTC whatever its current kind, so ToLocalTime then
        // always shifts it into the server's time zone.
        return DateTime.SpecifyKind(dateTimeUtc, DateTimeKind.Utc).ToLocalTime();
    }

    public DateTime ToUtc(DateTime dateTimeLocal)
    {
        return DateTime.SpecifyKind(dateTimeLocal, DateTimeKind.Local).ToUniversalTime();
    }
}

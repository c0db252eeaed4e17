/*
 * Data shapes for customer account, billing, balance, profile and product-availability responses,
 * with no behaviour of their own. CustomerAccountModel gathers the fields of several smaller
 * models into one response.
 */
using Microsoft.AspNetCore.Http;
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.Services.Models.Customer;

namespace telmeRex.Services.Models;

/// <summary>
/// Holds every BillingSettingsModel property and both BalanceModel fields. It also holds every
/// BankSettingsModel field except DebtOrders, which it replaces with a single DebtSum.
/// </summary>
public class CustomerAccountModel
{
    public string Username { get; set; }
    public decimal CurrentLimit { get; set; }
    public long? CardId { get; set; }
    public decimal ActualBalance { get; set; }
    /// <summary>
    /// Time points in these models are strings, so they must be formatted wherever the model is
    /// filled.
    /// </summary>
    public string ActualDateUtc { get; set; }
    public decimal PeriodBalance { get; set; }
    public string PeriodStartUtc { get; set; }
    public string PeriodEndUtc { get; set; }
    public int PeriodType { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal MaxBalanceSum { get; set; }
    public decimal ActualCompensationSum { get; set; }
    public decimal? ActualLimitSum { get; set; }
    public decimal? DailyCompensation { get; set; }
    public int CompensationType { get; set; }
    public int? WorkDays { get; set; }
    public int CompensationResetType { get; set; }
    public decimal AccumulatedCompensationSum { get; set; }
    public bool IsCompensationAccumulated { get; set; }
    public decimal SpentSum { get; set; }
    public bool CompensationOnWeekendsAllowed { get; set; }
    public string CompensationTimeLimitFrom { get; set; }
    public string CompensationTimeLimitTo { get; set; }
    public string BankCard { get; set; }
    public int LimitScheme { get; set; }
    public decimal? LimitSum { get; set; }
    public bool IsAllowedToBindCard { get; set; }
    public bool BankCardHasExpired { get; set; }
    public decimal DebtSum { get; set; }
    public string VacationDateStart { get; set; }
    public string VacationDateEnd { get; set; }
    public decimal? OrganisationLimit { get; set; }
    public bool MaxBalanceOnWeekendsAllowed { get; set; }
    public string MaxBalanceTimeLimitFrom { get; set; }
    public string MaxBalanceTimeLimitTo { get; set; }
    public bool IsMultiCompensation { get; set; }
    /// <summary>
    /// Each entry is a CompensationModel built from one rule, with its own spent and remaining
    /// sums.
    /// </summary>
    public CompensationModel[] MultiCompensation { get; set; }
    public bool IsFizikBlocked { get; set; }
}

public class BillingSettingsModel
{
    public decimal CurrentLimit { get; set; }
    public long? CardId { get; set; }
    public decimal PeriodBalance { get; set; }
    public string PeriodStartUtc { get; set; }
    public string PeriodEndUtc { get; set; }
    public int PeriodType { get; set; }
    public decimal CompensationSum { get; set; }
    public int CompensationType { get; set; }
    public int? WorkDays { get; set; }
    public int CompensationResetType { get; set; }
    public decimal AccumulatedCompensationSum { get; set; }
    public bool IsCompensationAccumulated { get; set; }
    public bool CompensationOnWeekendsAllowed { get; set; }
    public string CompensationTimeLimitFrom { get; set; }
    public string CompensationTimeLimitTo { get; set; }
    public bool IsAllowedToBindCard { get; set; }
}

public class BankSettingsModel
{
    public string BankCard { get; set; }
    public int LimitScheme { get; set; }
    public decimal? LimitSum { get; set; }
    /// <summary>
    /// Debt orders listed one by one, each with a sum, a date string and a restaurant name.
    /// </summary>
    public IEnumerable<DebtOrder> DebtOrders { get; set; }
}

public class DebtOrder
{
    public decimal Sum { get; set; }
    public string Date { get; set; }
    public string RestaurantName { get; set; }
}

public class BalanceModel
{
    public decimal ActualBalance { get; set; }
    public string ActualDateUtc { get; set; }
}

/// <summary>
/// Unlike BalanceModel, this keeps the time of the sum as a DateTime.
/// </summary>
public class CardBalance
{
    public decimal Sum { get; set; }
    public DateTime ActualityDateUtc { get; set; }
}

public class BillingModel
{
    public decimal? BankCardLimit { get; set; }
}

public class ProfileModel
{
    public string Username { get; set; }
    public string FirstName { get; set; }
    public string SecondName { get; set; }
    public string ThirdName { get; set; }
    public string OfficeAddress { get; set; }
    public string HomeAddress { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string CurrentRole { get; set; }
    /// <summary>
    /// CurrentRole is held separately from the Roles list.
    /// </summary>
    public IEnumerable<string> Roles { get; set; }
    public bool IsDalromexStaff { get; set; }
    public bool IsCylenoStaff { get; set; }
    public bool IsVkStaff { get; set; }
    public bool HasSeenOnBoarding { get; set; }
    public bool IsUserAgreementAccepted { get; set; }
    public bool IsNewUser { get; set; }
    public bool HasSeenMobileOnBoarding { get; set; }
    public string Avatar { get; set; }
    public string CityName { get; set; }
    public bool LogEnable { get; set; }
    public string CityOffice { get; set; }
}

public class AvatarModel
{
    /// <summary>
    /// ASP.NET Core binds IFormFile from a multipart form upload.
    /// </summary>
    public IFormFile File { get; set; }
}

public class AvailableProductsModel
{
    public bool IsDeliveryAllowed { get; set; }
    public bool IsJoinDeliveryAllowed { get; set; }
    public bool IsDeliveryWithoutDeviceAllowed { get; set; }
    public bool IsSnackBarAllowed { get; set; }
    public bool IsLineCookAllowed { get; set; }
    public bool IsRationDeliveryAllowed { get; set; }
    public bool IsPersonalCabinetsAllowed { get; set; }
    public bool IsQRPaymentAllowed { get; set; }
    public bool IsCardTelmeRexAllowed { get; set; }
    public bool IsVendingAllowed { get; set; }
    public bool IsTakeAwayAllowed { get; set; }
    public bool IsBankCardAllowed { get; set; }
}

public class AddressModel
{
    /// <summary>
    /// Latitude and longitude are named fields here, unlike NTS points, where X holds the
    /// longitude.
    /// </summary>
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string Address { get; set; }
}

public class VacationDaysModel
{
    /// <summary>
    /// Reuses PeriodModel, the same From and To shape used for compensation windows.
    /// </summary>
    public IEnumerable<PeriodModel> Vacations { get; set; }
}

public class CustomerAppConfig
{
}

/*
 * A payment opportunity answer filled only through its constructor, whose parameter names differ
 * from the properties: actualBalance fills CompensationSum, isNotfizikNotAllowedSum fills
 * PurseSum, isPersonalCardHolder fills HasBindingCard, isFizik fills IsAllowToBindCard, haveDebt
 * fills HasBankDebt and noBalanceMessage fills Message.
 */
namespace telmeRex.API.Shared.Models.Payments;

public class PaymentOpportunityModel
{
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal PurseSum { get; set; }
    public DateTime PaymentOpportunityDate { get; set; }
    public bool HasBindingCard { get; set; }
    public bool IsAllowToBindCard { get; set; }
    public bool HasBankDebt { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// Stores every value as given, without checks.
    /// </summary>
    public PaymentOpportunityModel(
        decimal sum,
        decimal actualBalance,
        decimal isNotfizikNotAllowedSum,
        DateTime paymentOpportunityDate,
        bool isPersonalCardHolder,
        bool isFizik,
        bool haveDebt,
        string noBalanceMessage)
    {
        Sum = sum;
        CompensationSum = actualBalance;
        PurseSum = isNotfizikNotAllowedSum;
        PaymentOpportunityDate = paymentOpportunityDate;
        HasBindingCard = isPersonalCardHolder;
        IsAllowToBindCard = isFizik;
        HasBankDebt = haveDebt;
        Message = noBalanceMessage;
    }
}

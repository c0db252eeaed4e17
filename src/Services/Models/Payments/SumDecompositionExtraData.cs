/*
 * Result of PaymentOpportunityService's decomposition of one sum at one moment: how much the
 * balance covers, the surcharge left over, and the card, debt, limit and time-window flags that
 * decide whether payment is possible.
 */
namespace telmeRex.Services.Models.Payments;

public class SumDecompositionExtraData
{
    public DateTime Date { get; set; }
    public decimal Sum { get; set; }
    public decimal Surcharge { get; set; }
    public decimal StartedBalance { get; set; }
    public decimal StartedBalanceCompensation { get; set; }
    public bool HaveCurrentBindingCard { get; set; }
    public bool StaffAllowToBeFizik { get; set; }
    public bool HaveAlfaDebt { get; set; }
    public bool ExceedingLimit { get; set; }
    public bool RestrictionCompensation { get; set; }
    public bool RestrictionMaxBalance { get; set; }
}

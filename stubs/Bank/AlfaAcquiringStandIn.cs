// A stand-in for the Alfa acquiring bank, for tests: it is not the bank and charges nothing. Every charge is
// answered "unpaid", unless the test itself has called SetPaid for that order; it keeps the charges asked for.
using telmeRex.Services;

namespace BankStandIn;

public class AlfaAcquiringStandIn : IAlfaAcquiringClient
{
    private readonly HashSet<int> _paidOrderIds = [];

    public List<(int AlfaOrderId, long AmountKop, string CardPan)> Charges { get; } = [];

    public void SetPaid(int alfaOrderId) => _paidOrderIds.Add(alfaOrderId);

    public bool Charge(int alfaOrderId, long amountKop, string cardPan)
    {
        Charges.Add((alfaOrderId, amountKop, cardPan));
        return _paidOrderIds.Contains(alfaOrderId);
    }
}

/*
 * Contract for charging amountKop to cardPan for a given order id, with success reported as a
 * bool.
 */
namespace telmeRex.Services;

public interface IAlfaAcquiringClient
{
    bool Charge(int alfaOrderId, long amountKop, string cardPan);
}

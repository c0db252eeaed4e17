/*
 * Holds two shared constants for Alfa orders: a seconds count and a minimum amount.
 */
namespace telmeRex.MSSQL;

public static class AlfaSettings
{
    public const int SecondsDebitProceed = 300;
    public const long MinAlfaOrderAmountKop = 100;
}

/*
 * Plain data shapes for reporting: a transaction row, an operation-report row that
 * ReportRepository builds from either a transaction or a charge with its order and catering point,
 * and a wrapper holding one transaction id from AlfaRepository.GetAlfaOrderDebts.
 */
using telmeRex.MSSQL.Dtos.Operations;

namespace telmeRex.MSSQL.Models;

public class TransactionBase
{
    public long Id { get; set; }
    public string DeviceId { get; set; }
    public int? DeviceTransactionId { get; set; }
    public int CateringPointId { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public int StaffId { get; set; }
    public long? CardId { get; set; }
    public decimal Sum { get; set; }
    public DateTime DateCreatedUtc { get; set; }
    public byte Type { get; set; }
    public int CreatedBy { get; set; }
    public string ExternalId { get; set; }
    public string ExternalDeviceId { get; set; }
}

public class OperationsReport
{
    /// <summary>
    /// ReportRepository stores the transaction id here for transactions and the negated charge id
    /// for charges.
    /// </summary>
    public int Id { get; set; }
    public long? TransactionId { get; set; }
    public int OperationType { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public decimal Sum { get; set; }
    public OrderStaffDto OrderStaff { get; set; }
    public CateringPoint CateringPoint { get; set; }
}

public class GetAlfaOrderDebtsResult
{
    public long TransactionId { get; set; }
}

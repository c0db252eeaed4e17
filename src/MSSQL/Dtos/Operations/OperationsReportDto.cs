/*
 * Holds two read shapes for operations reports. OperationsReportDto pairs an operation's staff,
 * time and sum with its order, catering point and transaction entities. OrderStaffDto carries an
 * order's status, type and timing fields.
 */
using telmeRex.MSSQL.Models;
using telmeRex.Utils;

namespace telmeRex.MSSQL.Dtos.Operations;

public class OperationsReportDto
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public decimal Sum { get; set; }
    public OrderStaff OrderStaff { get; set; }
    public CateringPoint CateringPoint { get; set; }
    public Transaction Transaction { get; set; }
}

public class OrderStaffDto
{
    public int Id { get; set; }
    public byte StatusId { get; set; }
    public DicOrderStaffStatus Status { get; set; }
    public DicOrderType Type { get; set; }
    /// <summary>
    /// Type is the lookup row and OrderType the delivery enum, the same pair that OrderStaff keeps.
    /// </summary>
    public OrderDeliveryType OrderType { get; set; }
    public DateTime? CommittedUtc { get; set; }
    public DateTime OrderTimeUtc { get; set; }
    public DateTime? EstimatedDeliveryOrderDateTimeUtc { get; set; }
}

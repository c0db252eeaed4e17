/*
 * Models staff cards, stored bank card details, card masks, uncommitted transactions and
 * transactions.
 */
namespace telmeRex.MSSQL.Models;

public class Card
{
    /// <summary>
    /// Code assigns this id; CoreDbContext tells the database never to generate it.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// Null when the card is linked to no staff member.
    /// </summary>
    public int? StaffId { get; set; }
    public bool IsDeleted { get; set; }
}

public class BindingCard
{
    public int Id { get; set; }
    /// <summary>
    /// CoreDbContext links this StaffId to Staff.BindingCards.
    /// </summary>
    public int StaffId { get; set; }
    public string PAN { get; set; }
    public string Expiration { get; set; }
    public bool IsDeleted { get; set; }
}

public class CardMask
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public long MaxBalanceKop { get; set; }
    public long SumKop { get; set; }
    public DateTime DateTimeUtc { get; set; }
    /// <summary>
    /// A mask may point at a committed transaction, an uncommitted one, or neither, since both ids
    /// are nullable.
    /// </summary>
    public long? TransactionId { get; set; }
    public Transaction Transaction { get; set; }
    public long? UncommitedTransactionId { get; set; }
    public UncommitedTransaction UncommitedTransaction { get; set; }
}

public class UncommitedTransaction
{
    public long Id { get; set; }
    public int Error { get; set; }
    public DateTime DateTimeUtc { get; set; }
}

public class Transaction
{
    public long Id { get; set; }
    public int StaffId { get; set; }
    public int? CateringPointId { get; set; }
    public CateringPoint CateringPoint { get; set; }
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal AccumulatedCompensationSum { get; set; }
    public decimal PurseSum { get; set; }
    public decimal SurchargeSum { get; set; }
    /// <summary>
    /// A raw byte, the same type as TransactionListItem.Type.
    /// </summary>
    public byte Type { get; set; }
    public long? CardId { get; set; }
    public string DeviceId { get; set; }
    public int? DeviceTransactionId { get; set; }
    public int CreatedBy { get; set; }
    public string ExternalId { get; set; }
    public string ExternalDeviceId { get; set; }
    /// <summary>
    /// Refers to another Transaction by id only; there is no navigation property for it.
    /// </summary>
    public long? ParentTransactionId { get; set; }
    public bool IsOffline { get; set; }
    public bool IsFilled { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public DateTime DateCreatedUtc { get; set; }
}

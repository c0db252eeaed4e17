/*
 * Form data from prospective partners. The call-back request carries only a name, email and phone.
 * The join application adds restaurant details, a contact person, NDS settings, and legal-entity
 * and bank fields named as the code names them.
 */
namespace telmeRex.Services.Models;

public class CallMeBackPartnersModel
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
}

public class JoinPartnersModel
{
    public string RestaurantName { get; set; }
    public string Address { get; set; }
    public string Site { get; set; }
    public string Comment { get; set; }
    public bool WithNds { get; set; }
    /// <summary>
    /// A plain int with no range check, set independently of WithNds; nothing in this model keeps
    /// the two consistent.
    /// </summary>
    public int NdsRate { get; set; }
    public string ContactName { get; set; }
    public string ContactPosition { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Inn { get; set; }
    public string Kpp { get; set; }
    public string Ogrn { get; set; }
    public string LegalName { get; set; }
    public string LegalAddress { get; set; }
    public string HeadName { get; set; }
    public string HeadPosition { get; set; }
    public string Bik { get; set; }
    public string BankName { get; set; }
    public string CorrespondentAccount { get; set; }
    public string SettlementAccount { get; set; }
}

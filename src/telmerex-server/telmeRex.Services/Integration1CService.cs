/*
 * Exposes accounting data to a 1C integration and accepts updates back from it. Most methods call
 * the free-schema repository and copy each returned row field by field into a matching 1C model.
 * Paged reads return a ListModel1C: Page echoes the request, Count is the number of rows on this
 * page, and Total comes from the repository's out parameter. Writes follow the same pattern: the
 * repository call returns the stored row, and that row is mapped back to the caller. Client
 * updates also use the user and client repositories.
 */
using telmeRex.API.Shared.Models;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Integration1C;
using telmeRex.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Client1C = telmeRex.Services.Models.Integration1C.Client1CModel;

namespace telmeRex.Services
{
    public class Integration1CService : Service
    {
        /// <summary>
        /// Serves every read and write in this class except UpdateClient.
        /// </summary>
        private readonly IFreeSchemaRepository _iFreeSchemaRepository;
        /// <summary>
        /// Used only by UpdateClient, after the user lookup succeeds.
        /// </summary>
        private readonly ClientRepository _clientRepository;
        private readonly UserRepository _userRepository;

        public Integration1CService(IServiceSettings serviceSettings, IFreeSchemaRepository iFreeSchemaRepository,
            ClientRepository clientRepository, UserRepository userRepository) : base(serviceSettings)
        {
            _iFreeSchemaRepository = iFreeSchemaRepository;
            _clientRepository = clientRepository;
            _userRepository = userRepository;
        }

        public ListModel<Transaction1CModel> GetTransactions(int page, int limit, int? clientId, int? cateringPointId,
            DateTime? fromUtc,
            DateTime? toUtc)
        {
            // The result is materialised with ToList so that Count can be read from it. Items,
            // unlike in the other list methods, stays a deferred Select that is projected when the
            // caller enumerates it.
            var transactions = _iFreeSchemaRepository.GetTransactions(page, limit, clientId, cateringPointId, fromUtc, toUtc,
                out var total).ToList();
            var result = new ListModel1C<Transaction1CModel>
            {
                Page = page,
                Count = transactions.Count,
                Total = total,
                Items = transactions.Select(t => new Transaction1CModel
                {
                    Date = t.Date,
                    DateCreated = t.DateCreated,
                    ClientId = t.ClientId,
                    OrganisationReportId = t.OrganisationReportId,
                    OrganisationPeriodEnd = t.OrganisationPeriodEnd,
                    CateringPointId = t.CateringPointId,
                    RestaurantReportId = t.RestaurantReportId,
                    RestaurantPeriodEnd = t.RestaurantPeriodEnd,
                    Type = (Int32)t.Type,
                    Quantity = t.Quantity,
                    Sum = t.Sum,
                    PurseSum = t.PurseSum,
                    Commission = t.Commission
                })
            };
            return result;
        }

        public ListModel<Report1CModel> GetReports(int page, int limit, IEnumerable<int> clientIds, DateTime? dateFrom,
            DateTime? dateTo, bool? isProcessed, bool? isAccepted)
        {
            var reports = _iFreeSchemaRepository.GetReports(page, limit, clientIds, dateFrom, dateTo, isProcessed,
                isAccepted, out var total);
            var result = new ListModel1C<Report1CModel>
            {
                Page = page,
                Count = reports.Count,
                Total = total,
                Items = reports.Select(r => new Report1CModel
                    {
                        Id = r.Id,
                        ClientId = r.ClientId,
                        PeriodStart = r.PeriodStart,
                        PeriodEnd = r.PeriodEnd,
                        CloseDate = r.CloseDate,
                        CloseDateUtc = r.CloseDate,
                        ProcessedDateUtc = r.ProcessedDateUtc,
                        PaidDateUtc = r.PaidDateUtc,
                        AcceptedDateUtc = r.AcceptedDateUtc,
                        PaidSum = r.PaidSum
                    })
                    .ToList()
            };
            return result;
        }

        /// <summary>
        /// Processes every update independently and returns exactly one result per input, in input
        /// order. An empty collection gives an empty result list. A failure on one report is
        /// recorded in its result and does not stop the remaining reports.
        /// </summary>
        public async Task<IEnumerable<Report1AccountUpdateResult>> SaveReportAccountsInfo(
            IReadOnlyCollection<Report1AccountUpdateModel> model)
        {
            var results = new List<Report1AccountUpdateResult>(model.Count);
            foreach (var reportUpdate in model)
            {
                var result = new Report1AccountUpdateResult
                {
                    ReportId = reportUpdate.ReportId
                };
                try
                {
                    // The change check runs before the save. An act file is queued only when the
                    // check returns true for this report's act and bill numbers.
                    if (_iFreeSchemaRepository.CheckReportOnChangeForActBillNumber(reportUpdate.ReportId,
                            reportUpdate.ActNumber, reportUpdate.BillNumber))
                    {
                        await _iFreeSchemaRepository.SaveReportActFileQueue(reportUpdate.ReportId);
                    }

                    await _iFreeSchemaRepository.SaveReportAccountsInfo(reportUpdate.ReportId,
                        reportUpdate.ActNumber, reportUpdate.BillNumber, reportUpdate.ProcessedDateUtc,
                        reportUpdate.PaidDateUtc, reportUpdate.PaidSum);
                }
                catch (Exception ex)
                {
                    // On failure Result is set to 0 and Message carries the exception text. On
                    // success neither field is set here, so both keep their default values.
                    result.Result = 0;
                    result.Message = ex.Message;
                }

                results.Add(result);
            }

            return results;
        }

        public ListModel<CateringPoint1CModel> GetCateringPoints(int page, int limit, int? cateringPointId)
        {
            var cateringPoints = _iFreeSchemaRepository.GetCateringPoints(page, limit, cateringPointId, out var total);
            var result = new ListModel1C<CateringPoint1CModel>
            {
                Page = page,
                Count = cateringPoints.Count,
                Total = total,
                Items = cateringPoints.Select(cp => new CateringPoint1CModel
                        {
                            Id = cp.Id,
                            ClientId = cp.ClientId,
                            Name = cp.Name,
                            Address = cp.Address,
                            Status = (Int32)cp.Status,
                            Description = cp.Description,
                            WebSite = cp.WebSite
                        })
                        .ToList()
            };
            return result;
        }

        public ListModel<Client1CModel> GetClients(int page, int limit, int? clientTypeId, string сontractor)
        {
            var clients = _iFreeSchemaRepository.GetClients(page, limit, clientTypeId, сontractor, out var total);
            var result = new ListModel1C<Client1CModel>
            {
                Page = page,
                Count = clients.Count,
                Total = total,
                Items = clients.Select(FillClientModel)
                    .ToList()
            };
            return result;
        }

        /// <summary>
        /// A ClinetTypeId of 0 produces an EmployerClient1CModel, and any other value produces a
        /// plain Client1CModel. Both are built from the same row. For example, type id 0 gives the
        /// employer model and type id 2 gives the base model.
        /// </summary>
        private Client1C FillClientModel(Client1 client)
        {
            return client.ClinetTypeId != 0
                ? new Client1CModel(client)
                : new EmployerClient1CModel(client);
        }

        /// <summary>
        /// Unlike the Client1 overload, this one always builds the base Client1C model, whatever
        /// the type id. It copies ClinetTypeId into ClientTypeId.
        /// </summary>
        private Client1C FillClientModel(Client client)
        {
            return new Client1C
            {
                Id = client.Id,
                OrganizationName = client.OrganizationName,
                Address = client.Address,
                Phone = client.Phone,
                KPP = client.KPP,
                INN = client.INN,
                OGRN = client.OGRN,
                ShortName = client.ShortName,
                LegalEntity = client.LegalEntity,
                SettlementAccount = client.SettlementAccount,
                BankBIK = client.BankBIK,
                CorrespondentAccount = client.CorrespondentAccount,
                BankName = client.BankName,
                Fax = client.Fax,
                CommissionLunch = client.CommissionLunch,
                CommissionMenu = client.CommissionMenu,
                ClientTypeId = client.ClinetTypeId,
                WithVAT = client.WithVAT,
            };
        }

        private Payment1CModel FillPaymentModel(Payment payment)
        {
            return new Payment1CModel
            {
                ClientId = payment.ClientId,
                ContractId1C = payment.ContractId_1C,
                DateTime = payment.DateTime,
                Id1C = payment.Id1C,
                IsIncome = payment.Income ?? false,
                SumInKop = payment.SumInKop
            };
        }

        public Payment1CModel GetPayment(string id1C)
        {
            var sqlModel = _iFreeSchemaRepository.GetPayment(id1C);
            // Returns null when the repository has no payment for the 1C id.
            if (sqlModel == null)
                return null;

            return FillPaymentModel(sqlModel);
        }

        public Payment1CModel SavePayment(Payment1CModel model)
        {
            var result = _iFreeSchemaRepository.SavePayment(
                model.ClientId,
                model.SumInKop,
                model.DateTime,
                model.Id1C,
                model.ContractId1C,
                model.IsIncome);

            // The row returned by the repository is mapped back, so the caller sees the stored
            // values rather than its own input.
            return FillPaymentModel(result);
        }

        private Contract1CModel FillContractModel(Contract contract)
        {
            return new Contract1CModel
            {
                Id1C = contract.Guid_1C,
                ContractorName = contract.ContragentName,
                Date = contract.Date,
                Name = contract.Name,
                Type = contract.Type
            };
        }

        public Contract1CModel GetContract(string id1C)
        {
            var sqlModel = _iFreeSchemaRepository.GetContract(id1C);
            if (sqlModel == null)
                return null;

            return FillContractModel(sqlModel);
        }

        /// <summary>
        /// Reads all contracts without paging, so the page metadata is fixed. With 37 contracts,
        /// for example, Page is 1 and both Count and Total are 37.
        /// </summary>
        public ListModel<Contract1CModel> GetAllContracts()
        {
            var contracts = _iFreeSchemaRepository.GetAllContracts()
                .Select(FillContractModel)
                .ToList();

            var result = new ListModel1C<Contract1CModel>()
            {
                Page = 1,
                Count = contracts.Count,
                Total = contracts.Count,
                Items = contracts,
            };

            return result;
        }

        /// <summary>
        /// CreateContract, UpdateContract and SaveContract pass the same fields in the same order.
        /// They differ only in which repository method handles the row.
        /// </summary>
        public Contract1CModel CreateContract(Contract1CModel model)
        {
            var result = _iFreeSchemaRepository.CreateContract(
                model.Id1C,
                model.Date,
                model.Type,
                model.Name,
                model.ContractorName);

            return FillContractModel(result);
        }

        public Contract1CModel UpdateContract(Contract1CModel model)
        {
            var result = _iFreeSchemaRepository.UpdateContract(
                model.Id1C,
                model.Date,
                model.Type,
                model.Name,
                model.ContractorName);

            return FillContractModel(result);
        }

        public Contract1CModel SaveContract(Contract1CModel model)
        {
            var result = _iFreeSchemaRepository.SaveContract(
                model.Id1C,
                model.Date,
                model.Type,
                model.Name,
                model.ContractorName);

            return FillContractModel(result);
        }

        public Client1CModel UpdateClientShortName(Client1CModel model)
        {
            // The client is identified by INN and KPP here, not by model.Id. Only ShortName is
            // sent as the new value.
            var result = _iFreeSchemaRepository.UpdateClientShortName(
                model.ShortName,
                model.INN,
                model.KPP);

            return FillClientModel(result);
        }

        public Client1CModel UpdateClient(string username, Client1CModel model)
        {
            var user = _userRepository.GetUserByName(username);

            // An unknown user name throws before any client data is written.
            if (user == null)
            {
                throw new UserNullParameterException("No user found", "0");
            }
            
            // Only the legal entity, tax ids, bank details and VAT flag are passed on, keyed by
            // the user's id and model.Id. Other model fields, such as ShortName, Address or Phone,
            // are ignored.
            var sqlModel = _clientRepository.UpdateClient(user.Id, model.Id, model.LegalEntity, model.INN,
                model.KPP, model.OGRN, model.BankBIK, model.BankName, model.CorrespondentAccount, model.SettlementAccount, model.WithVAT );

            return FillClientModel(sqlModel);
        }

        /// <summary>
        /// Unlike the other list methods, both dates are required here.
        /// </summary>
        public ListModel<CabinetPayment1CModel> GetCabinetPayments(int page, int limit, DateTime dateFrom,
            DateTime dateTo)
        {
            var payments = _iFreeSchemaRepository.GetCabinetPayments(page, limit, dateFrom, dateTo, out int totalCount);

            var result = new ListModel1C<CabinetPayment1CModel>()
            {
                Page = page,
                Count = payments.Count,
                Total = totalCount,
                Items = payments.Select(FillCabinetPaymentModel).ToList()
            };

            return result;
        }

        private CabinetPayment1CModel FillCabinetPaymentModel(CabinetPayments cabinetPayment)
        {
            return new CabinetPayment1CModel()
            {
                ClientId = cabinetPayment.ClientId,
                PeriodStart = cabinetPayment.PeriodStart,
                PeriodEnd = cabinetPayment.PeriodEnd,
                CabinetPrice = cabinetPayment.CabinetPrice,
                CabinetCount = cabinetPayment.CabinetCount,
                TotalSum = cabinetPayment.TotalSum,
                DateTimeUtc = cabinetPayment.DateTimeUtc,
                ClientGroupId = cabinetPayment.ClientGroupId
            };
        }
    }
}

/*
 * Declares two asynchronous partner requests, call-me-back and join, each taking its own model.
 */
using telmeRex.Services.Models;

namespace telmeRex.Services.Contracts;

public interface IPartnerService
{
    Task CallMeBackAsync(CallMeBackPartnersModel model);
    Task JoinAsync(JoinPartnersModel model);
}

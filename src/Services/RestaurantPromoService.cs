/*
 * Manages restaurant promotions: it lists them filtered by the caller, creates one promo across
 * several restaurants, and updates or deletes a single promo. Callers in role "A" skip the
 * restaurant-manager check when listing, creating and deleting, but updating always requires the
 * caller to manage the promo's restaurant. Creation checks every restaurant first and saves
 * nothing if any fails. After a successful save it posts a Slack message assembled by the three
 * private formatters at the end, using the channel and user from the common settings.
 */
using telmeRex.Models.Promo.Common;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.ServicePlatform.Notifications.Slack.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using telmeRex.PostgreSQL.Restaurant.Models;
using Microsoft.Extensions.Options;
using telmeRex.Services.Helpers;
using telmeRex.Shared.Enums;
using System.Text;
using System.Linq;
using telmeRex.Utils;

namespace telmeRex.Services;

public class RestaurantPromoService : IRestaurantPromoService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPromoRepository _repo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IUserAccessor _userAccessor;
    private readonly ISlackNotificartionSender _slackNotificartionSender;
    /// <summary>
    /// Supplies the Slack channel and user that creation notices are sent to.
    /// </summary>
    private readonly IOptions<CommonSetting> _commonSetting;

    public RestaurantPromoService(
        IUnitOfWork unitOfWork, 
        IPromoRepository repo, 
        IRestaurantRepository restaurantRepo, 
        IUserAccessor userAccessor,
        ISlackNotificartionSender slackNotificartionSender,
        IOptions<CommonSetting> commonSetting)
    {
        _unitOfWork = unitOfWork;
        _repo = repo;
        _restaurantRepo = restaurantRepo;
        _userAccessor = userAccessor;
        _slackNotificartionSender = slackNotificartionSender;
        _commonSetting = commonSetting;
    }

    /// <summary>
    /// Получить постраничный список акций с поддержкой фильтрации
    /// </summary>
    ///<exception cref="ResultNullParameterException"/>
    public async Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter)
    {
        // для не админов только по менеджеру, по ресторанам кроме тех которыми он управляет не посылать 
        // для админов по всем ресторанам или по ресторану с айди присланным 
        filter.UserId = !_userAccessor.IsInRole("A") ? _userAccessor.GetUserGuid() : null;
        
        // UserId has just been overwritten, so any value sent by the client never reaches the
        // repository.
        return await _repo.GetPromosAsync(filter);
    }

    /// <summary>
    /// Создать акцию(и) для выбранных ресторанов
    /// </summary>
    /// <exception cref="ResultNullParameterException"/>
    /// <exception cref="AccessDeniedException"/>
    public async Task<List<PromoException>> CreatePromosAsync(RestaurantPromoCreateModel model)
    {
        //Searching restaurant for which requested promo creatind is exist, if not show error
        //Searching restaurant for which requested promo creatind is accessed, if not show error
        //Searching restaurant for which requested promo creatind has not intersection, if so show error
        List<PromoException> exceptionList = new List<PromoException>();
        // Collects the titles of restaurants that pass every check, separated by commas, for the
        // Slack message only.
        StringBuilder restaurantsName = new StringBuilder();
        
        // Checks run in order: existence, then access, then intersections. The first failure
        // records one error and skips the rest, so each restaurant adds at most one entry. An
        // empty RestaurantIds skips the loop and goes straight to saving.
        foreach (var restaurantId in model.RestaurantIds)
        {
            if (!await _restaurantRepo.IsRestaurantExistAsync(restaurantId))
            {
                exceptionList.Add(new PromoException{RestaurantId = restaurantId, ErrorCode = "0008"});
                continue;
            }
            
            // Loaded only after existence is confirmed, because its title and address fill the
            // later error entries.
            var restaurant = await _restaurantRepo.GetRestaurantAsync(restaurantId, false);
            
            // Role "A" skips the manager check here.
            if (!_userAccessor.IsInRole("A") && !await _restaurantRepo.IsRestaurantManagerAsync(restaurantId, _userAccessor.GetUserGuid()))
            {
                exceptionList.Add(new PromoException{RestaurantId = restaurantId, RestaurantTitle = restaurant.Title + ", " + restaurant.Address, ErrorCode = "0002"});
                continue;
            }
            
            // Null is passed as the promo to exclude because the promo doesn't exist yet, and the
            // period mode is passed along, unlike in the update path.
            if (await _repo.HasManyIntersections(restaurantId, model.DateFrom, model.DateTo, null, model.PeriodMode))
            {
                exceptionList.Add(new PromoException{RestaurantId = restaurantId, RestaurantTitle = restaurant.Title + ", " + restaurant.Address, ErrorCode = "0148" });
                continue;
            }
            // No separator is added when the id is the last of RestaurantIds. For ids [a, b] that
            // both pass, this gives "TitleA, TitleB". If b fails, "TitleA, " would remain, but the
            // early return below means that text is never sent.
            restaurantsName.Append(restaurant.Title + (model.RestaurantIds.Last() == restaurantId ? "" : ", "));
        }
        
        // All-or-nothing: one failing restaurant blocks the save for all of them.
        if (exceptionList.Count > 0)
            return exceptionList;
        
        //Save promo and sending message in slack
        var result = await _repo.CreatePromoAsync(model);
        // Slack is notified only when the repository reports a successful save.
        if (result)
        {
            await _slackNotificartionSender.SendMessageAsync(
                $"*Новая акция для заведения(й):* {restaurantsName.ToString()}" +
                $"\n*Тип акции:* {GetTextForMessageTypePromo(model)}" +
                $"\n*Тип получения:* {string.Join(", ", model.ProductTypes.Select(x => x.GetEnumDescription()))}" +
                $"\n*Условие применения:* {GetTextForMessageApplicationCondition(model)}" +
                $"\n*Срок действия:* {GetTextForMessagePeriodMode(model)}"
                , _commonSetting.Value.SlackChanellPromoCreate
                , _commonSetting.Value.SlackUserPromoCreate);     
        }
        // Success returns null rather than an empty list. A failed save returns the still-empty
        // list. So callers get null when the promo was created, entries for validation errors, or
        // an empty list when the save itself failed.
        return result ? null : exceptionList;
    }

    /// <summary>
    /// Обновить акцию
    /// </summary>
    /// <exception cref="ResultNullParameterException"/>
    /// <exception cref="AccessDeniedException"/>
    /// <exception cref="ValidationParameterException"/>
    public async Task<RestaurantPromoDto> UpdatePromoAsync(Guid id, RestaurantPromoUpdateModel model)
    {
        var existedPromo = await _repo.GetPromoAsync(id, true);
        if (existedPromo is null)
        {
            // result null 
            throw new ResultNullParameterException("Promo not found", "0017");
        }

        // There is no role "A" bypass here, so even those callers must manage the promo's
        // restaurant to edit it.
        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedPromo.RestaurantId, _userAccessor.GetUserGuid()))
        {
            // Access Denied
            var restaurant = await _restaurantRepo.GetRestaurantAsync(existedPromo.RestaurantId, false);
            // Falls back to the restaurant id in the message if the restaurant can't be loaded.
            throw new AccessDeniedException($"Ресторан {restaurant?.Title ?? existedPromo.RestaurantId.ToString()} недоступен для создания акции. Проверьте данные и попробуйте снова.", "0002");
        }
            
        // Compared against UTC now, so a promo whose start has passed can no longer be edited.
        if (existedPromo.DateFrom < DateTime.UtcNow)
        {
            // Promo has already run and cannot be edited
            throw new ValidationParameterException("Promo has already started", "0082");
        }

        // Проверка на пересечение с другими акциями ресторана, только если поменялись значения даты
        if ((existedPromo.DateFrom != model.DateFrom 
             || existedPromo.DateTo != model.DateTo)
            && await _repo.HasManyIntersections(existedPromo.RestaurantId, model.DateFrom, model.DateTo, existedPromo.Id))
        {
            // Restaurant has another promo during this period
            throw new ValidationParameterException("Restaurant has many promo intersection", "0081");
        }


        // Reached when the dates are unchanged, so the intersection check was skipped, or when the
        // check found no clash. That check passes the promo's own id so it isn't counted against
        // itself.
        var updatedPromo = await _repo.UpdatePromoAsync(existedPromo, model);
        // The updated entity is converted to a DTO by an extension method.
        return updatedPromo.ConvertPromoDto();
    }

    /// <summary>
    /// Удалить акцию
    /// </summary>
    /// <returns>bool</returns>
    /// <exception cref="ResultNullParameterException"/>
    /// <exception cref="AccessDeniedException"/>
    public async Task<bool> DeletePromoAsync(Guid id)
    {
        var promo = await _repo.GetPromoAsync(id, true);
        if (promo is null)
        {
            // A missing promo yields false instead of an exception.
            return false;
        }
        if (!_userAccessor.IsInRole("A") && !await _restaurantRepo.IsRestaurantManagerAsync(promo.RestaurantId, _userAccessor.GetUserGuid()))
        {
            // Access Denied
            var restaurant = await _restaurantRepo.GetRestaurantAsync(promo.RestaurantId, false);
            // The exception message holds only the restaurant's title and address.
            throw new AccessDeniedException($"{restaurant.Title}, {restaurant.Address}", "0002");
        }
        return await _repo.DeletePromoAsync(promo);
    }

    private string GetTextForMessageTypePromo(RestaurantPromoCreateModel model)
    {
        // Gift and Coupon both list TypeData.Gifts as "Name PortionSize unit", joined by commas.
        // For example, Discount with 15 gives "<description> - 15 %". Other types give an empty
        // string.
        return model.Type switch
        {
            PromoType.Discount => model.Type.GetEnumDescription() + " - " + model.TypeData.Discount + " %",
            PromoType.Gift => model.Type.GetEnumDescription() + " - " + string.Join(", ", model.TypeData.Gifts.Select(x => $"{x.Name} {x.PortionSize} {x.PortionSizeType.GetEnumDescription()}")),
            PromoType.Coupon => model.Type.GetEnumDescription() + " - " + string.Join(", ", model.TypeData.Gifts.Select(x => $"{x.Name} {x.PortionSize} {x.PortionSizeType.GetEnumDescription()}")),
            _ => ""
        };
    }

    private string GetTextForMessageApplicationCondition(RestaurantPromoCreateModel model)
    {
        // For example, MinSum with MinOrderSum 500 gives "При заказе от 500 рублей". Unlisted
        // condition types give an empty string.
        return model.ConditionType switch
        {
            PromoConditionType.Everytime => model.ConditionType.GetEnumDescription(),
            PromoConditionType.MinSum => $"При заказе от {model.ConditionData.MinOrderSum} рублей",
            _ => ""
        };
    }

    private string GetTextForMessagePeriodMode(RestaurantPromoCreateModel model)
    {
        // Period reads DateFrom.Value and DateTo.Value, so both must be set. ToLongDateString
        // formats the dates with the current culture.
        return model.PeriodMode switch
        {
            PeriodMode.Always => model.PeriodMode.GetEnumDescription(),
            PeriodMode.Period => "с " + model.DateFrom.Value.ToLongDateString() + " до " + model.DateTo.Value.ToLongDateString(),
            _ => ""
        };
    }
}

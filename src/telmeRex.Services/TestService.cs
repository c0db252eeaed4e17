/*
 * Answers delivery calls with canned models: each method builds a fresh DummyModelsBuilder and
 * returns its output, so no state is shared between calls. All arguments are ignored except the
 * order sum, which the create and edit methods pass on.
 */
using System.Collections.Generic;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Test.Delivery;
using telmeRex.Services.Models.Transactions;
using telmeRex.Utils;
using Newtonsoft.Json;

namespace telmeRex.Services;

public class TestService(IServiceSettings serviceSettings)
    : Service(serviceSettings)
{
    /// <summary>
    /// Paging, type and coordinates have no effect; the same restaurant list comes back for any
    /// input.
    /// </summary>
    public IEnumerable<IDeliveryRestaurantModel> DeliveryGetRestaurants(short type, int page, int limit,
        double? latitude, double? longitude)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        return dummyModelsBuilder.GetDeliveryRestaurantModels();
    }

    public IDeliveryOrderResult DeliveryCreateOrder(DeliveryOrderModel model)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        // Only Sum reaches the builder; a null model throws NullReferenceException here.
        return dummyModelsBuilder.GetEditingOrderResult(model.Sum);
    }

    public IDeliveryOrderResult DeliveryEditOrder(DeliveryOrderModel model)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        return dummyModelsBuilder.GetEditingOrderResult(model.Sum);
    }

    public IDeliveryOrderResult DeliveryDeleteOrder(long id)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        return dummyModelsBuilder.GetDeletingOrderResult();
    }

    public IDeliveryOrderStatusModel DeliveryGetOrderStatus(long id)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        return dummyModelsBuilder.GetOrderStatus();
    }

    /// <summary>
    /// T can be any type; neither the selection value nor the order id is read.
    /// </summary>
    public DeliveryMenuModel DeliveryGetMenu<T>(T selectionParameter, long? initOrderId)
    {
        var dummyModelsBuilder = new DummyModelsBuilder();
        return dummyModelsBuilder.GetDeliveryMenuModel();
    }
}

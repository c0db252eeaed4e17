/*
 * Synchronous contract that turns a menu file stream into a list of import items.
 */
using telmeRex.Models.Menu.Restaurant;

namespace telmeRex.Services.Contracts;

public interface IMenuFileParserService
{
    List<RestaurantMenuImportItem> ParseFile(Stream file);
}

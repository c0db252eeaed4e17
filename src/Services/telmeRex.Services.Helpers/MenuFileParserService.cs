/*
 * Turns the first worksheet of an Excel workbook into menu import items, one for each row from row
 * 2 onward. ParseFile reads one start date from the first column of row 2 and stamps it, converted
 * to UTC, on every item. It then maps fixed columns to dish fields, using GetPrice for the price
 * and GetDishParams for the optional nutrition values. The first row that fails stops the whole
 * parse with an error naming that row.
 */
using Microsoft.Extensions.Logging;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.Services.Contracts;
using telmeRex.Utils;
using OfficeOpenXml;

namespace telmeRex.Services.Helpers
{
    /// <summary>
    /// Сервис для парсинга меню из файла
    /// </summary>
    public class MenuFileParserService : IMenuFileParserService
    {
        private readonly ILogger<MenuFileParserService> _logger;

        public MenuFileParserService(ILogger<MenuFileParserService> logger)
        {
            _logger = logger;
        }

        public List<RestaurantMenuImportItem> ParseFile(Stream file)
        {
            using var package = new ExcelPackage(file);
            var worksheet = package.Workbook.Worksheets.FirstOrDefault();
            // At least two rows are needed, since row 1 is skipped as a header and row 2 carries
            // both the date and the first dish.
            if (worksheet?.Dimension == null || worksheet.Dimension.End.Row < 2)
                throw new ValidationParameterException("File is empty");

            var result = new List<RestaurantMenuImportItem>(worksheet.Dimension.End.Row - 1);

            var dateFromStr = worksheet.Cells[2, 1]?.Value?.ToString();
            if (string.IsNullOrEmpty(dateFromStr))
                throw new ValidationParameterException("Invalid date from");

            // DateTime.Parse uses the current culture, and ToUniversalTime treats the
            // unspecified-kind result as local time, so the stored UTC value depends on the
            // server's culture and time zone.
            var dateFrom = DateTime.Parse(dateFromStr);
            var dateFromUtc = dateFrom.ToUniversalTime();

            for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
            {
                try
                {
                    // Columns 2 to 5 and 7 are read without null checks, so an empty cell in any
                    // of them throws and lands in the catch below; column 12 and the parameter
                    // columns may be empty.
                    var item = new RestaurantMenuImportItem
                    {
                        DateFrom = dateFromUtc,
                        DishCode = worksheet.Cells[i, 2].Value.ToString()?.Trim(),
                        DishTitle = worksheet.Cells[i, 3].Value.ToString()?.Trim(),
                        Category = worksheet.Cells[i, 4].Value.ToString()?.Trim(),
                        DishStructure = worksheet.Cells[i, 5].Value.ToString()?.Trim(),
                        DishPrice = GetPrice(worksheet.Cells[i, 7].Value.ToString()),
                        DishImage = worksheet.Cells[i, 12]?.Value?.ToString()?.Trim(),
                        DishParams = GetDishParams(worksheet, i)
                    };

                    result.Add(item);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unexpected error while parsing file");
                    throw new ValidationParameterException($"Data error on line {i}");
                }
            }

            return result;
        }

        /// <summary>
        /// Получить стоимость в копейках из строки
        /// </summary>
        private static int GetPrice(string value)
        {
            const decimal kopecksInRuble = 100M;
            // Dots become commas before ParseCurrency, which yields a nullable decimal; a null
            // result throws on Value, and the cast to int truncates, so an amount read as 12.345
            // gives 1234 kopecks.
            return (int)(value.Replace(".", ",").ParseCurrency() * kopecksInRuble)!.Value;
        }

        private static List<Tuple<string, string>> GetDishParams(ExcelWorksheet worksheet, int row)
        {
            // Capacity 5 matches the five optional columns; each trimmed non-empty cell adds a
            // labelled pair in the order 6, 8, 9, 10, 11, so a row with only calories filled gives
            // a single entry.
            var result = new List<Tuple<string, string>>(5);

            var volume = worksheet.Cells[row, 6]?.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(volume))
                result.Add(new Tuple<string, string>("Вес/Объем", volume));

            var proteins = worksheet.Cells[row, 8]?.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(proteins))
                result.Add(new Tuple<string, string>("Белки", proteins));

            var fat = worksheet.Cells[row, 9]?.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(fat))
                result.Add(new Tuple<string, string>("Жиры", fat));

            var carbohydrates = worksheet.Cells[row, 10]?.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(carbohydrates))
                result.Add(new Tuple<string, string>("Углеводы", carbohydrates));

            var kkal = worksheet.Cells[row, 11]?.Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(kkal))
                result.Add(new Tuple<string, string>("Ккал", kkal));

            return result;
        }
    }
}

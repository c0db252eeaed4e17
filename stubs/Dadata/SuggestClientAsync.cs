// A stand-in for the DaData suggestions client: the national address database can't be had here.
// It carries only the members that DaDataService calls, written from those calls. It matches the
// query's words against the small address list in addresses.json, shipped in this assembly, and
// Geolocate keeps the addresses within the radius, nearest first.
using System.Globalization;
using System.Text.Json;
using Dadata.Model;

namespace Dadata;

public class SuggestClientAsync
{
    private static readonly List<Suggestion<Address>> _addresses = Load();

    public SuggestClientAsync(string token)
    {
        Token = token;
    }

    public string Token { get; }

    public Task<SuggestResponse<Address>> SuggestAddress(string query, int count = 10)
    {
        return SuggestAddress(new SuggestAddressRequest(query, count));
    }

    /// <summary>
    /// Unlike the library client, which sends the query with the token to the DaData suggestions
    /// API, this searches the embedded list and never uses Token. An address matches only if its
    /// text contains every query word, so an empty query finds nothing.
    /// </summary>
    public Task<SuggestResponse<Address>> SuggestAddress(SuggestAddressRequest request)
    {
        var words = (request.query ?? "")
            .Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant())
            .ToList();
        var boost = request.locations_boost?.Select(b => b.kladr_id).Where(k => !string.IsNullOrEmpty(k)).ToList() ?? new();

        var found = _addresses
            .Where(a => words.Count > 0 && words.All(w => a.value.ToLowerInvariant().Contains(w)))
            .OrderByDescending(a => boost.Any(k => a.data.kladr_id.StartsWith(k)))
            .Take(request.count)
            .ToList();
        return Task.FromResult(new SuggestResponse<Address> { suggestions = found });
    }

    public Task<SuggestResponse<Address>> Geolocate(double lat, double lon, int radius_meters = 100, int count = 10)
    {
        var found = _addresses
            .Where(a => a.data.geo_lat != null && a.data.geo_lon != null)
            .Select(a => (Address: a, Distance: Distance(lat, lon, Parse(a.data.geo_lat), Parse(a.data.geo_lon))))
            .Where(a => a.Distance <= radius_meters)
            .OrderBy(a => a.Distance)
            .Take(count)
            .Select(a => a.Address)
            .ToList();
        return Task.FromResult(new SuggestResponse<Address> { suggestions = found });
    }

    private static double Parse(string value) => double.Parse(value, CultureInfo.InvariantCulture);

    private static double Distance(double lat1, double lon1, double lat2, double lon2)
    {
        const double earthRadius = 6371000;
        var dLat = (lat2 - lat1) * Math.PI / 180;
        var dLon = (lon2 - lon1) * Math.PI / 180;
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
            + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * earthRadius * Math.Asin(Math.Sqrt(a));
    }

    private static List<Suggestion<Address>> Load()
    {
        using var stream = typeof(SuggestClientAsync).Assembly.GetManifestResourceStream("Dadata.addresses.json");
        return JsonSerializer.Deserialize<List<Suggestion<Address>>>(stream);
    }
}

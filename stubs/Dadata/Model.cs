/*
 * Minimal request and response shapes for Dadata address suggestions.
 */
namespace Dadata.Model;

public class Address
{
    public string kladr_id { get; set; }
    public string region_iso_code { get; set; }
    public string geo_lat { get; set; }
    public string geo_lon { get; set; }
}

public class Suggestion<T>
{
    public string value { get; set; }
    public T data { get; set; }
}

public class SuggestResponse<T>
{
    public List<Suggestion<T>> suggestions { get; set; } = new();
}

public class SuggestAddressRequest
{
    public SuggestAddressRequest(string query, int count = 10)
    {
        this.query = query;
        this.count = count;
    }

    public string query { get; set; }
    public int count { get; set; }
    public Address[] locations_boost { get; set; }
}

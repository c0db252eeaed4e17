/*
 * Holds the S3 bucket name as a settable string.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public class S3Settings
{
    public string Bucket { get; set; }
}

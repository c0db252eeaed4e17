namespace telmeRex.API.Shared.Enums;

public enum OrderStatus
{
    New = 0,
    Cancel = 2
}

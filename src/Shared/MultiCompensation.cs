/*
 * Declares an empty MultiCompensation class with no members or behaviour.
 */
namespace telmeRex.API.Shared.Models.Payments;

public class MultiCompensation;

/*
 * Gives GetStaffWithClientByUserNameAsync its own return type: a Staff that adds no members.
 */
namespace telmeRex.MSSQL.Dtos.Staff;

public class StaffWithClient : Models.Staff;

namespace telmeRex.Services;

public partial interface IService;

namespace telmeRex.Services;

public interface IService;

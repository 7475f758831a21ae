namespace MiteZo.Interfaces
{
    /// <summary>
    /// The box-scanning window. Its view model asks nothing of it, so it declares no member.
    /// </summary>
    public interface IBipagemDeCaixasView
    {
    }
}

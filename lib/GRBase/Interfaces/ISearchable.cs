namespace GRBase.Interfaces
{
    /// <summary>A list view model filtered by the text typed in its search box.</summary>
    public interface ISearchable
    {
        string TextToSearch { get; set; }
    }
}

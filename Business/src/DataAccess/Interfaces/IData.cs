namespace Business.DataAccess.Interfaces
{
    /// <summary>
    /// Machine-family checks every data-access object answers.
    /// </summary>
    public interface IData
    {
        bool IsThinkPad();
        bool IsIdea();
        bool IsNotebook();
        bool IsEdge();
        bool IsEvritra();
    }
}

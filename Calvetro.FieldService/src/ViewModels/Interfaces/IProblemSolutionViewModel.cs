namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The problem and solution of a work order; sends "ProblemSolutionSaved".
    /// </summary>
    public interface IProblemSolutionViewModel
    {
    }
}

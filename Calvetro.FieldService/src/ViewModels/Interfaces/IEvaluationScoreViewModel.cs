namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that asks the customer for an evaluation score.
    /// </summary>
    public interface IEvaluationScoreViewModel
    {
    }
}

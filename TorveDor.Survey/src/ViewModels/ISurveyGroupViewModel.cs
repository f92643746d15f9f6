/*
 * Contract for moving from a survey group to the next or previous group parameter.
 */
using TorveDor.Survey.Models;

namespace TorveDor.Survey.ViewModels
{
    public interface ISurveyGroupViewModel
    {
        GroupParameter GetNextGroup(SurveyGroup currentGroup);

        GroupParameter GetPreviousGroup(SurveyGroup currentGroup);
    }
}

namespace TorveDor.Survey.ViewModels
{
    /// <summary>The survey list: the surveys of the user per day or week.</summary>
    public interface ISurveyListViewModel
    {
    }

    /// <summary>A survey's header: its request, dates, remarks and progress.</summary>
    public interface ISurveyHeaderViewModel
    {
    }

    /// <summary>The questions of a survey with their answer cells.</summary>
    public interface ISurveyQAViewModel
    {
    }

    /// <summary>All questions and answers of a survey, from which it is signed.</summary>
    public interface ISurveyAllQAViewModel
    {
    }

    /// <summary>The hours entered on the request of a survey.</summary>
    public interface ISurveyHourEntryViewModel
    {
    }

    /// <summary>The popup in which an item question picks its item.</summary>
    public interface IItemBrowserViewModel
    {
    }

    /// <summary>The signing of a survey; sends "Signed" when it is done.</summary>
    public interface ISignCardViewModel
    {
    }

    /// <summary>The signature drawn full screen.</summary>
    public interface ISignFullScreenViewModel
    {
    }
}

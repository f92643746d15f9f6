using System.Collections.Generic;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.ViewModels;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// The popup that tells why a job could not be sent: the errors stored with it in the conflict
/// database.
/// </summary>
public class ConflictErrorsTests
{
    [Fact]
    public void AJobsErrorsAreListedEachLineErrorUnderItsLineNumber()
    {
        var viewModel = new ConflictErrorsViewModel
        {
            Parameter = new ErrorDetailsParameter
            {
                ServiceOrderDescription = "Boiler service",
                Errors = new List<DBError>
                {
                    new DBError { Description = "The service activity has already been realized." },
                    new DBError { Description = "Quantity too high", LineNumber = 3 },
                }
            }
        };

        viewModel.Attach(null);

        Assert.Equal("Boiler service", viewModel.PageTitle);
        Assert.Equal("\nThe service activity has already been realized.\n Line 3\nQuantity too high", viewModel.ErrorText);
    }
}

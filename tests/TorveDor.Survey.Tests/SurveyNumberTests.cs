/*
 * Runs the number cell's plus and minus commands on a question with no answer, inside a Forms host
 * that is disposed after the test.
 */
using System;
using CyveTix.App;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using DryIoc;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.Models;
using Xunit;

namespace TorveDor.Survey.Tests;

[Collection("IoC")]
public class SurveyNumberTests : IDisposable
{
    private readonly FormsHost _host = new FormsHost();

    public void Dispose() => _host.Dispose();

    /// <summary>Plus counts an empty number answer from zero; minus stops at zero.</summary>
    [Fact]
    public void PlusOnAnEmptyNumberAnswerGivesOne()
    {
        // The cell reads application info from the shared IoC container, which is why the class
        // joins the "IoC" collection, whose tests xUnit never runs in parallel.
        IoC.Container.RegisterInstance<IApplicationInfo>(new TestApplicationInfo(502.2));
        var number = new NumberQuestionCellModel(new SurveyQuestion(), null, null, null);

        number.PlusCommand.Execute(null);
        Assert.Equal("1", number.Text);
        number.MinusCommand.Execute(null);
        // From 1 the first minus gives 0, and the second leaves it at 0.
        number.MinusCommand.Execute(null);
        Assert.Equal("0", number.Text);
    }
}

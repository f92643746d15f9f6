/*
 * Declares a sealed entity type whose entity name is the fixed string "Survey".
 */
using CyveTix.App.Models;

namespace TorveDor.Survey
{
    public sealed class SurveyEntity : CalvetroEntity
    {
        public override string EntityName => "Survey";
    }
}

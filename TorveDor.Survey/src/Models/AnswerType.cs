/*
 * Answer kinds are numbered from 1, so the default value 0 names no member.
 */
namespace TorveDor.Survey.Models {
    public enum AnswerType {
        Text = 1,
        Number = 2,
        Amount = 3,
        CheckBox = 4,
        SingleChoice = 5,
        MultipleChoice = 6,
        Item = 7
    }
}

/*
 * Names four kinds of synced data: work, problem solutions, materials and hours.
 */
namespace Calvetro.FieldService.Controls.CellModels
{
    public enum SyncItemType
    {
        Work,
        ProblemSolutions,
        Materials,
        Hours
    }
}

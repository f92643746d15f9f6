/*
 * Receives upload progress as a percentage plus a text.
 */
namespace Calvetro.FieldService.Repositories
{
    public interface IUploadImagesProgress
    {
        void UpdateProgress(double percentage, string text);
    }
}

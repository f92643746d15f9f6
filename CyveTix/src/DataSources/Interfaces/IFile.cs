/*
 * Launches a file given its name and its contents as a byte array.
 */
namespace CyveTix.DataSources.Interfaces;

public interface IFile
{
    void LaunchFile(string fileName, byte[] data);
}

/*
 * Tests FileHelper's extension-based image check, and its hand-off of bytes to the platform IFile.
 * In the container, IFile is replaced by a recorder. Tests in the "IoC" collection don't run in
 * parallel with each other, which matters because each one replaces the static IoC.Container.
 */
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using Xunit;

namespace CyveTix.App.Tests;

[Collection("IoC")]
public class FileHelperTests
{
    private sealed class RecordingFile : IFile
    {
        public string FileName;
        public byte[] Data;

        public void LaunchFile(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }
    }

    [Theory]
    [InlineData("IMG.JPEG", true)]
    [InlineData("photo.png", true)]
    [InlineData("x.heic", false)]
    [InlineData("report.pdf", false)]
    [InlineData(null, false)]
    public void IsImage_GoesByTheExtension(string fileName, bool expected)
    {
        Assert.Equal(expected, FileHelper.IsImage(fileName));
    }

    [Fact]
    public void LaunchFile_HandsTheBytesToThePlatformUnderASafeName()
    {
        var file = new RecordingFile();
        var container = new Container();
        container.RegisterInstance<IFile>(file);
        IoC.Container = container;

        FileHelper.LaunchFile(new byte[] { 1, 2 }, "a/b:c.pdf");

        Assert.Equal(new byte[] { 1, 2 }, file.Data);
        // The given name holds a slash and a colon. The test requires only that the slash is gone
        // and that the ".pdf" ending is kept.
        Assert.DoesNotContain('/', file.FileName);
        Assert.EndsWith(".pdf", file.FileName);
    }
}

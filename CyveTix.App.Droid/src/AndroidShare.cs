/*
 * Shares a file through the Android chooser and reports the outcome through optional commands.
 * Share picks a MIME type from the extension, exposes the file through a FileProvider content URI
 * with read permission, and starts the chooser for a result. The result arrives on BaseActivity's
 * ShareActivityResult event, whose handler unsubscribes itself and runs the ok or cancel command.
 */
using CyveTix.App.Interfaces;
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Java.IO;
using Android.Media;
using Android.Provider;
using Xamarin.Forms;
using File = Java.IO.File;
using static Android.Content.ClipData;
using CyveTix.App;
using AndroidX.Core.Content;

namespace CyveTix.App.Droid
{
  public class AndroidShare : IShare
  {
    /// <summary>
    /// These hold the commands from the latest Share call, so a second call made before a result
    /// arrives replaces them.
    /// </summary>
    Command _okCommand;
    Command _cancelCommand;
    BaseActivity _activity;

    public AndroidShare()
    {
      _activity = BaseActivity.Instance;
    }

    public Task Share(string title, string message, string filePath, Command okCommand = null, Command cancelCommand = null)
    {
      _okCommand = okCommand;
      _cancelCommand = cancelCommand;
      var fileExtension = AndroidFile.GetFileExtension(filePath);
      string mimeType = String.Empty;

      // Only the exact strings "pdf" and "png" get specific types, and every other extension falls
      // to the generic default.
      switch (fileExtension)
      {
        case "pdf":
          mimeType = "application/pdf";
          break;
        case "png":
          mimeType = "image/png";
          break;
        default:
          mimeType = "application/octetstream";
          break;
      }

      Intent shareIntent = new Intent(Intent.ActionSend);
      shareIntent.SetType(mimeType);

      Java.IO.File file = new Java.IO.File(filePath);
      var uri = FileProvider.GetUriForFile(_activity, _activity.PackageName + ".fileprovider", file);
      shareIntent.PutExtra(Intent.ExtraStream, uri);
      shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

      shareIntent.PutExtra(Intent.ExtraText, string.Empty);
      shareIntent.PutExtra(Intent.ExtraSubject, message ?? string.Empty);
      Intent chooserIntent = Intent.CreateChooser(shareIntent, title ?? string.Empty);
      chooserIntent.SetFlags(ActivityFlags.ClearTop);
      // Removing the handler before adding it keeps a single subscription, so repeated Share calls
      // do not run a command more than once per result.
      _activity.ShareActivityResult -= Activity_ActivityResult;
      _activity.ShareActivityResult += Activity_ActivityResult;
      _activity.StartActivityForResult(chooserIntent, BaseActivity.ShareId);
      // The task completes at once, before the user picks a target, so the outcome is known only
      // through the commands.
      return Task.FromResult(true);
    }

    private void Activity_ActivityResult(int request, Result result, Intent intent)
    {
      _activity.ShareActivityResult -= Activity_ActivityResult;
      if (result == Result.Ok)
      {
        _okCommand?.Execute(null);
      }
      else
      {
        _cancelCommand?.Execute(null);
      }
    }
  }
}

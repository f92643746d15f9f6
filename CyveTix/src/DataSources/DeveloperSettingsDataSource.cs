/*
 * Keeps developer settings in an ISettings store under two fixed keys: a show-tips flag and a list
 * of URLs. StoredURLs gives an empty list when nothing is stored.
 */
using System;
using System.Collections.Generic;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.DataSources
{
  public class DeveloperSettingsDataSource : IDeveloperSettingsDataSource
  {

    #region key names
    const string storedURLsKeyName = "storedURLs";
    const string ShowTipsAnywayKeyName = "ShowTipsAnyway";
    #endregion

    readonly ISettings _provider;

    public DeveloperSettingsDataSource(ISettings provider)
    {
      _provider = provider;
    }

    public bool ShowTipsAnyway
    {
      get { return _provider.GetBoolValue(ShowTipsAnywayKeyName); }
      set { _provider.SetBoolValue(ShowTipsAnywayKeyName, value); }
    }
    public List<string> StoredURLs
    {
      get
      {
        List<string> urls = _provider.GetObject<List<string>>(storedURLsKeyName);

        // A missing entry reads as a new empty list, so callers can add to it without a null
        // check.
        if (urls == null)
          return new List<string>();

        return urls;
      }
      set
      {
        _provider.SetObject<List<string>>(storedURLsKeyName, value);
      }
    }

    //-------------------------------------------------------------------------------------
    public void AddURL(string url)
    {
      // Reads the whole list, adds the URL only if it is not already present (exact,
      // case-sensitive match), and writes the list back.
      List<string> urljes = StoredURLs;
      if (!urljes.Contains(url))
        urljes.Add(url);
      StoredURLs = urljes;
    }
  }
}

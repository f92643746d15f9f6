/*
 * Developer options: a list of stored URLs, AddURL to extend it, and a ShowTipsAnyway flag.
 */
using System.Collections.Generic;

namespace CyveTix.DataSources.Interfaces;

public interface IDeveloperSettingsDataSource
{
    List<string> StoredURLs { get; set; }

    bool ShowTipsAnyway { get; set; }

    void AddURL(string url);
}

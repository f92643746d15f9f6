/*
 * Contract for a page handing out its ExtendedMap; declared without a modifier, so internal to
 * this assembly.
 */
using CyveTix.App.Controls;

namespace TorveDor.Account.Views
{
    interface IMapsPage
    {
        ExtendedMap GetMap();
    }
}

/*
 * Seven card states from None to New, including mandatory action and mandatory reject variants.
 */
namespace TorveDor.Request.ViewModels {
    public enum CardMode { None, View, Edit, MandatoryAction, MandatoryReject, Copy, New }
}

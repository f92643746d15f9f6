#pragma warning disable 1591

namespace Calvetro.FieldService.Droid {
	
	
	/// <summary>
	///  Helper class that wraps access to the set of resources associated with a .NET for Android
	/// application.
	/// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}

#pragma warning disable 1591

namespace quaveTix.Droid {
	
	
	/// <summary>
	/// Auto-generated class. DO NOT ADD MANUALLY.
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
#pragma warning restore 1591
